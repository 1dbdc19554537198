/*
 * Creates SessionFileLocationsProvider instances for images. Images whose path is resolved get a
 * provider for their full path, package flag and session document, using the newest settings
 * folder version.
 */
using System;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals;
using GARTARO.ResharperAnnotations;
using Session = ALLATO.Core.ModelEntities.Internals.Document.Session;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core;

// THIS IS THE CORE LIBRARY FLAVOR

public class SessionFileLocationsProviderFactory : IFileLocationProvider
{
    /// <summary>
    /// Shared stateless instance; every call builds a new provider.
    /// </summary>
    [NotNull]
    public static readonly SessionFileLocationsProviderFactory DefaultInstance = new();
        
    public bool CanGetLocations(IImage argImage)
    {
        return argImage != null && ((IPathProvider)argImage).IsPathResolved;
    }

    /// <summary>
    /// Throws InvalidOperationException unless CanGetLocations holds, so callers should test that
    /// first.
    /// </summary>
    public IFileLocationInfo LocationsFromRawFile(IImage argImage)
    {
        if (!CanGetLocations(argImage))
        {
            throw new InvalidOperationException();
        }

        // A document that is not an ISessionDocument becomes null, and the provider then works
        // without a session.
        return SessionFilesLocationsFromRawFilePath(((ICoreImage)argImage).FullpathFilename, ((ICoreImage)argImage).IsPackageFile, ((IDocumentProvider)argImage).Document as ISessionDocument, SessionFileLocationsProvider.NewestSettingsLocationVersion);
    }

    [NotNull]
    public SessionFileLocationsProvider SessionFilesLocationsFromRawFilePath(string argRawFilePath, bool argIsPackage, ISessionDocument argSession, SessionFileLocationsProvider.SettingsLocationVersion argVersion)
    {
        // A document that is not the concrete Session also becomes null here.
        return new SessionFileLocationsProvider(argRawFilePath, argIsPackage, argSession as Session, argVersion);
    }
}
