/*
 * Contract for editing output recipes on top of IRecipeCollection, with property-change
 * notifications. It covers adding, deleting and duplicating the selected recipe, turning
 * destination settings on or off by name, and selecting, moving or renaming the selected
 * destination.
 */
using System.ComponentModel;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.OutputMultipleRecipes
{
    public interface IOutputRecipeEditor : IRecipeCollection, INotifyPropertyChanged
    {
        OutputRecipeEditor.OnSelectedDestinationChanged DestinationChanged { get; set; }

        bool IsRecipeActive(string argRecipeName);

        bool IsRecipeVisible(string argRecipeName);

        bool CanRemoveRecipe { get; }

        void AddNewRecipe();

        void AddDefaultRecipe(string argName);

        void DeleteSelectedRecipe();

        void DuplicateSelectedRecipe();

        void ActivateDestinationSetting(string argDestinationSettingName);

        void DeactivateDestinationSetting(string argDestinationSettingName);

        void SetSelectedDestination(string argNewDestination);

        void MoveSelectedDestination(int argNewIndex);

        bool RenameSelectedDestination(string argNewName, bool argUpdateSelection);
    }
}
