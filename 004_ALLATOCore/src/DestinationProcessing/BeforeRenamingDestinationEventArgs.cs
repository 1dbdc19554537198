/*
 * Carries the destination about to be renamed and its proposed new identifier, both set once in
 * the constructor and exposed read-only to event handlers.
 */
using ALLATO.ModelEntities.FeatureSpecific;
using System;
using System.Diagnostics.CodeAnalysis;

namespace ALLATO.Core.DestinationProcessing {
    public class BeforeRenamingDestinationEventArgs : EventArgs {
        public IDestinationProcessingSettings Destination {
            get;
        }

        public RecipeIdentifier NewDestinationIdentifier {
            get;
        }

        /// <summary>
        /// The new identifier comes first and the destination second.
        /// </summary>
        public BeforeRenamingDestinationEventArgs(RecipeIdentifier argNewDestinationIdentifier, IDestinationProcessingSettings argDestination) {
            NewDestinationIdentifier = argNewDestinationIdentifier;
            Destination = argDestination;
        }
    }
}
