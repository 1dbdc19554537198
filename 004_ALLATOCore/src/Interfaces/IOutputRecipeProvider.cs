using ALLATO.Core.ModelEntities;
using ALLATO.ModelEntities.FeatureSpecific;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ALLATO.Core.Interfaces {
   /// <summary>
   /// Recipe names come in a fixed order that must match the recipe data order.
   /// </summary>
   public interface IOutputRecipeProvider : INotifyPropertyChanged {
      /// <summary>
      ///     Set of Output Recipe Names in a strict order (e.g. equal to the Recipe.OutputRecipeData order)
      /// </summary>
      /// <value>
      ///     The output recipes.
      /// </value>
      IReadOnlyList<RecipeIdentifier> OutputRecipes { get; }
      /// <summary>
      ///     Gets a value indicating whether this <see cref="IOutputRecipeProvider" /> is dirty value.
      /// </summary>
      /// <value>
      ///     <c>true</c> if dirty; otherwise, <c>false</c>.
      /// </value>
      bool IsOutputRecipesDirty { get; set; }

      /// <summary>
      ///     Resets this set of Output Recipes to just a single Output Recipe and it's presets.
      /// </summary>
      /// <param name="argRecipeNames">The arg recipe names.</param>
      void ResetOutputRecipes(IEnumerable<RecipeIdentifier> argRecipeNames);
      /// <summary>
      ///     Removes the given Output Recipe and it's presets from this collection.
      /// </summary>
      /// <param name="argRecipeName">Name of the arg recipe.</param>
      void RemoveOutputRecipe(RecipeIdentifier argRecipeName);
      /// <summary>
      ///     Adds new Output Recipe and it's presets to this collections.
      /// </summary>
      /// <param name="argRecipeName">Name of the arg recipe.</param>
      void AddOutputRecipe(RecipeIdentifier argRecipeName);
   }
}
