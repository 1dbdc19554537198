/*
 * Holds a named folder of recipes for binding. Only Name raises PropertyChanged; FilePath,
 * SortIndex and the recipe list change without notification.
 */
using System;
using System.ComponentModel;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;

namespace ALLATO.Core.DestinationProcessing
{
    public class RecipeFolder : INotifyPropertyChanged
    {
        #region BingingProperties
        private string m_name;
        public event PropertyChangedEventHandler PropertyChanged;
        public string Name
        {
            get => m_name;
            set
            {
                m_name = value;
                // The constructor sets m_name directly, so no change event is raised during
                // construction.
                OnPropertyChanged(nameof(Name));
            }
        }
        public string FilePath { get; set; }

        #endregion

        /// <summary>
        /// Public field, not a property, so replacing the list is not observable through
        /// PropertyChanged.
        /// </summary>
        public SortableCollection<IDestinationProcessingSettings> RecipeList;
        public int SortIndex { get; set; }


        public RecipeFolder(string argName, string argFilePath, SortableCollection<IDestinationProcessingSettings> argRecipeList, int argSortIndex)
        {
            m_name = argName;
            FilePath = argFilePath;
            RecipeList = argRecipeList;
            SortIndex = argSortIndex;
        }
        
        private void OnPropertyChanged(String argPropertyName)
        {
            PropertyChanged.RaiseEvent(this, new PropertyChangedEventArgs(argPropertyName));
        }
    }
}
