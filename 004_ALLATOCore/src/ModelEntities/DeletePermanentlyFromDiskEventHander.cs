/*
 * Declares the handler signature for permanent-delete-from-disk events.
 */
namespace ALLATO.Core.ModelEntities
{
	public delegate void DeletePermanentlyFromDiskEventHandler(object Sender, DeletePermanentlyFromDiskEventArgs args);
}
