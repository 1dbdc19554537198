using ALLATO.Core.Interfaces;

namespace ALLATO.Core.ModelEntities
{
    

    /// <summary>
    /// Provides accsess to persisted application values
    /// </summary>
    public interface IApplicationSettingsProvider
    {
        /// <summary>
        /// Provides access to default sorting settings
        /// </summary>
        IDefaultSortSettingsProvider DefaultSortSettingsProvider { get; }

        /// <summary>
        /// Provides access to prioritized categories from settings
        /// </summary>
        IPrioritizedCategoriesProvider PrioritizedCategoriesProvider { get; }
    }
}
