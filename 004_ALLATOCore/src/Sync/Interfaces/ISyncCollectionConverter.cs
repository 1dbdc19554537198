namespace ALLATO.Core.Sync.Interfaces
{
	/// <summary>
	/// Turns a document's collections into cloud collections and back. The host program hands it
	/// in with the document's sync manager; nothing in the libraries calls a member of it.
	/// </summary>
	public interface ISyncCollectionConverter
	{
	}
}
