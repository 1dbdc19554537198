/*
 * Change kinds passed to the native listener callback: 0 for items, 1 for state.
 */
namespace ALLATO.Core.Sync.Models
{
	public enum CollectionListModelEvent : long
	{
		itemsDidChange,
		stateDidChange
	}
}
