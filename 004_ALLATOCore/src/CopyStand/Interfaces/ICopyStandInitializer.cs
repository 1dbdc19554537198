/*
 * Reports initialization both through a flag and through an event.
 */
using ALLATO.Core.CopyStand;

namespace ALLATO.Core.CopyStand.Interfaces
{
	public interface ICopyStandInitializer
	{
		event CopyStandDelegates.CopyStandManagerInitialized CopyStandInitializedEvent;

		bool Initialized { get; }
	}
}
