/*
 * Groups the default sort settings provider and the prioritized categories provider behind
 * getter-only properties.
 */
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.ModelEntities
{
	public interface IAppSettingsProvider
	{
		IDefaultSortSettingsProvider DefaultSortSettingsProvider { get; }

		IPrioritizedCategoriesProvider PrioritizedCategoriesProvider { get; }
	}
}
