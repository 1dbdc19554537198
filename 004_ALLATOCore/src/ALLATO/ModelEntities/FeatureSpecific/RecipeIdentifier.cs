using System;

namespace ALLATO.ModelEntities.FeatureSpecific
{
    /// <summary>
    /// Names a process recipe by its name and the name of the recipe folder it is in; either may
    /// be null (a recipe outside folders, or a folder itself). Two identifiers are equal when both
    /// names are.
    /// </summary>
    public sealed class RecipeIdentifier : IEquatable<RecipeIdentifier>
    {
        public RecipeIdentifier(string argRecipeName, string argFolderName)
        {
            RecipeName = argRecipeName;
            FolderName = argFolderName;
        }

        public string RecipeName { get; }

        public string FolderName { get; }

        public bool Equals(RecipeIdentifier argOther)
        {
            return argOther != null
                   && string.Equals(RecipeName, argOther.RecipeName, StringComparison.Ordinal)
                   && string.Equals(FolderName, argOther.FolderName, StringComparison.Ordinal);
        }

        public override bool Equals(object argObj)
        {
            return Equals(argObj as RecipeIdentifier);
        }

        public override int GetHashCode()
        {
            return ((RecipeName?.GetHashCode() ?? 0) * 397) ^ (FolderName?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return FolderName == null ? RecipeName : FolderName + "/" + RecipeName;
        }
    }
}
