using System.Collections.Generic;
using ALLATO.Core.Interfaces;
using ALLATO.ModelEntities.FeatureSpecific;

namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// A project: a container of albums, smart albums and groups that carries its own standard
    /// locations, naming counters and output recipes.
    /// </summary>
    public interface IProjectCollection :
        ICollection,
        ICollectionsCollection,
        IStandardLocationsProvider
    {
        int CaptureNamingCounter { get; set; }

        string CaptureNamingName { get; set; }

        string CaptureNamingFormat { get; set; }

        string CaptureNamingTokenBasedFormat { get; set; }

        int CaptureNamingCounterIncrement { get; set; }

        int ImportNamingCounter { get; set; }

        int ImportNamingCounterIncrement { get; set; }

        IReadOnlyList<RecipeIdentifier> OutputRecipes { get; }

        bool IsOutputRecipesDirty { get; set; }

        void ResetOutputRecipes(IEnumerable<RecipeIdentifier> argRecipes);

        void RemoveOutputRecipe(RecipeIdentifier argRecipe);

        void AddOutputRecipe(RecipeIdentifier argRecipe);
    }
}
