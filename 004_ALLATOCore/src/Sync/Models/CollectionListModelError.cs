/*
 * Error kinds a collection list model can report, stored as long values 0 to 3.
 */
namespace ALLATO.Core.Sync.Models
{
	public enum CollectionListModelError : long
	{
		authentication,
		server,
		responseFormat,
		undefined
	}
}
