/*
 * Reads the document's selection as a never-null list, and blocks the calling thread until the
 * document reports that its collections have loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities
{
    public static class DocumentExtensions
    {
        [NotNull]
        public static IReadOnlyList<IVariant> GetSelectedVariants([CanBeNull] this IBriviVelDocument argDocument, bool argEditMultiple)
        {
            if (argEditMultiple)
            {
                var selection = argDocument?.PrimarySelectedCollectionSelection?.SelectedVariants;
                return (IReadOnlyList<IVariant>)selection?.ToList() ?? Array.Empty<IVariant>();
            }
            else
            {
                var primaryVariant = argDocument?.PrimarySelectedCollectionSelection?.PrimaryVariant;
                return primaryVariant == null 
                    ? Array.Empty<IVariant>() 
                    : new[] { primaryVariant };
            }
        }

        /// <summary>
        /// This method will wait indefinetely - use with care
        /// </summary>
        public static bool WaitForDocumentToCompleteCollectionLoading(this IBriviVelDocument argDocument)
        {
            // Returns false at once for a missing document or collections, and true only after
            // loading has been observed.
            if (argDocument == null || argDocument.Collections == null)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Plugin, "WaitForDocumentToCompleteCollectionLoading: Source document or collections is null");
                return false;
            }

            using (var waitForCollections = new ManualResetEventSlim(false))
            {
                PropertyChangedEventHandler localHandler = (o, e) =>
                {
                    if (e.PropertyName == "CollectionsLoaded" && argDocument.CollectionsLoaded)
                    {
                        waitForCollections.Set();
                    }
                };
                // The handler is attached before CollectionsLoaded is read. That way a load
                // finishing between the check and Wait still sets the event.
                argDocument.PropertyChanged += localHandler;

                if (!argDocument.CollectionsLoaded)
                {
                    waitForCollections.Wait();
                }

                // The handler is detached before the event object is disposed at the end of the
                // using block.
                argDocument.PropertyChanged -= localHandler;
            }
            return true;
        }
    }
}
