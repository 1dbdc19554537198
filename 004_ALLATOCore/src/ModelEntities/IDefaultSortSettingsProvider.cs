/*
 * Supplies a default sort order and whether that order is ascending.
 */
namespace ALLATO.Core.ModelEntities
{
	public interface IDefaultSortSettingsProvider
	{
		SortedOrder DefaultSortOrder { get; }
		bool DefaultSortOrderAscending { get; }
	}
}
