/*
 * Exposes processing recipes as read-only lists: the defaults, all destinations, recipe folders
 * and the last settings. It looks up one or several destinations by RecipeIdentifier, and a folder
 * by name. The multi-lookup returns a mutable Collection, not a read-only list.
 */
using System.Collections.Generic;
using System.Windows;
using ALLATO.Core.DestinationProcessing;
using System.Collections.ObjectModel;
using ALLATO.ModelEntities.FeatureSpecific;

namespace ALLATO.Core.Interfaces;

public interface IAvailableProcessingDestinations
{
    IReadOnlyList<IDestinationProcessingSettings>
        DefaultDestinations { get; }

    IReadOnlyList<IDestinationProcessingSettings>
        Destinations { get; }

    IReadOnlyList<RecipeFolder> RecipeFolders { get; }

    IReadOnlyList<IDestinationProcessingSettings>
        LastSettingsDestinations { get; }

    Collection<IDestinationProcessingSettings> GetDestinationsByIdentifiers(
        IEnumerable<RecipeIdentifier> argDestinations);

    IDestinationProcessingSettings GetDestinationByIdentifier(RecipeIdentifier argDestination);
    RecipeFolder GetDestinationFolderByName(string argFolderName);
}
