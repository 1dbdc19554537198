/*
 * Event data carrying the destination processing settings that became selected and, optionally, a
 * recipe folder. The folder is null when the caller does not pass one, and both values are fixed
 * at construction.
 */
using System;
using ALLATO.Core.DestinationProcessing;

namespace ALLATO.Core.Interfaces
{
    public class SelectedDestinationChangedArgs : EventArgs
    {
        private IDestinationProcessingSettings selectedDestination;
        private RecipeFolder selectedFolder;

        public SelectedDestinationChangedArgs(IDestinationProcessingSettings selectedDestination, RecipeFolder selectedFolder = null)
        {
            this.selectedDestination = selectedDestination;
            this.selectedFolder = selectedFolder;
        }

        public IDestinationProcessingSettings SelectedDestination { get { return selectedDestination; } }

        public RecipeFolder SelectedFolder { get { return selectedFolder; } }
    }
}
