/*
 * Converts between a recipe identifier and a single stored name, in which a folder and a recipe
 * are joined by '/'.
 */
using System;
using ALLATO.Framework;
using ALLATO.ModelEntities.FeatureSpecific;

namespace ALLATO.Core.DestinationProcessing
{
    public static class RecipeIdentifierConverter
    {
        /// <summary>
        /// Splits at the first '/'. Example: "Portraits/Web/Large" gives folder "Portraits" and
        /// recipe "Web/Large"; "/x" gives folder "" and recipe "x"; a name with no '/' gives a null
        /// folder.
        /// </summary>
        public static RecipeIdentifier GetRecipeIdentifierFromCombinedName(string argDbRecipeName)
        {
            var indexOfNameSeparator = argDbRecipeName.IndexOf('/');
            if (indexOfNameSeparator >= 0)
            {
                var folderName = argDbRecipeName.Substring(0, indexOfNameSeparator);
                return new RecipeIdentifier(argDbRecipeName.Substring(indexOfNameSeparator + 1), folderName);
            }
            return new RecipeIdentifier(argDbRecipeName, null);
        }

        /// <summary>
        /// Inverse of the split: a non-null folder gives "folder/recipe". Without a folder the
        /// recipe name is returned alone, and when both are null an error is logged and an empty
        /// string is returned.
        /// </summary>
        public static string GetRecipeCombinedNameFromIdentifier(RecipeIdentifier argRecipe)
        {
            if (argRecipe.FolderName != null)
            {
                return argRecipe.FolderName + "/" + argRecipe?.RecipeName;
            }
            if (argRecipe.RecipeName == null)
            {
                Log.LogLineAndDebugFail($"Recipe identifier was expected to have either folder name or recipe name set.");
                return string.Empty;
            }
            return argRecipe.RecipeName;
        }
    }
}
