/*
 * Exposes two read-write switches, one for session folders and one for the session output
 * hierarchy.
 */
namespace ALLATO.Core.Components.Library
{
	public interface ISessionFoldersAppSettingsBridge
	{
		bool SessionFoldersEnabled { get; set; }

		bool SessionOutputHierarchyEnabled { get; set; }
	}
}
