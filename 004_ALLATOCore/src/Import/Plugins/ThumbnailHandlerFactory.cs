/*
 * Creates handlers that move a thumbnail from a temporary file into the catalog's thumbnail cache
 * for images whose file is not available. A variant that already has a positive database id gets
 * its thumbnail moved at once. Otherwise the handler remembers the path and subscribes to
 * DatabaseIdChanged, and the first event with a positive id unsubscribes and performs the move.
 * Each Create call returns a separate handler with its own pending map.
 */
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.IO;
using System;
using System.Collections.Generic;

namespace ALLATO.Core.Import.Plugins
{
    public sealed class ThumbnailHandlerFactory : IThumbnailHandlerFactory
    {
        private readonly IFileServices m_fileServices;

        public ThumbnailHandlerFactory(IFileServices argFileServices)
        {
            m_fileServices = argFileServices;
        }

        public IThumbnailHandler Create() => new ThumbnailHandler(m_fileServices);

        /// <summary>
        /// Simple class that handles some communication before a variant has a database id and then uses a non-direct way of movine the thumb
        /// </summary>
        private class ThumbnailHandler : IThumbnailHandler
        {
            private readonly IFileServices m_fileServices;
            private readonly Dictionary<IPersistencyVariant, string> m_pendingThumbnails;

            internal ThumbnailHandler(IFileServices argFileServices)
            {
                m_fileServices = argFileServices;
                m_pendingThumbnails = new Dictionary<IPersistencyVariant, string>();
            }

            /// <summary>
            /// Nothing is done when the image file itself is available.
            /// </summary>
            public void SetThumbnail(IVariant argVariant, string argTempPath)
            {
                if (argVariant.Image.IsFileAvailable)
                {
                    return;
                }

                if (!argTempPath.IsNullOrWhiteSpace() &&
                    m_fileServices.Exists(argTempPath))
                {
                    if (argVariant is IPersistencyVariant persistencyVariant)
                    {
                        // Ids of zero or below mean the variant has no database row yet, and the
                        // cache file name cannot be built.
                        if (persistencyVariant.DatabaseId > 0)
                        {
                            SetThumbnail(persistencyVariant, argTempPath);
                        }
                        else
                        {
                            lock (m_pendingThumbnails)
                            {
                                // A second call for the same variant replaces the earlier path
                                // before any id arrives.
                                m_pendingThumbnails[persistencyVariant] = argTempPath;
                            }
                            persistencyVariant.DatabaseIdChanged += OnVariantDatabaseIdChanged;
                        }

                        return;
                    }
                }

                // Reached when the path is blank or missing, or when the variant is not an
                // IPersistencyVariant.
                Log.LogLineAndDebugFail("Invalid thumb source path or variant type!");
            }

            /// <summary>
            /// The target name comes from the document and the database id; on success it bumps the
            /// low-res counter and posts VariantsThumbChangedMessage. A failed move is logged and
            /// returns false.
            /// </summary>
            private bool SetThumbnail(IPersistencyVariant argVariant, string argTempPath)
            {
                try
                {
                    m_fileServices.Move(argTempPath, ThumbnailCacheOnDisk.IdToFilename(argVariant.Document, argVariant.DatabaseId));
                    argVariant.Settings.IncrementLowResCounter();
                    argVariant.Document.MessageBus.Post(new VariantsThumbChangedMessage(new[] { argVariant }));
                    return true;
                }
                catch (Exception e)
                {
                    Log.LogException(Log.TraceLevel.Error, 0, e, "Failed to move thumbnail from temporary storage to catalog.");
                }

                return false;
            }

            private void OnVariantDatabaseIdChanged(object argSender, EventArgs argEventArgs)
            {
                IPersistencyVariant variant = (IPersistencyVariant) argSender;
                // Events that still carry no positive id keep the subscription, so a later change
                // can still trigger the move.
                if (variant.DatabaseId <= 0)
                {
                    return;
                }

                // Unsubscribes before moving, so a failed move leaves the path in the map but is
                // not retried by this handler.
                variant.DatabaseIdChanged -= OnVariantDatabaseIdChanged;

                // Uses the same lock as SetThumbnail so that changes to the pending map do not
                // overlap.
                lock (m_pendingThumbnails)
                {
                    if (m_pendingThumbnails.TryGetValue(variant, out string path))
                    {
                        if (SetThumbnail(variant, path))
                        {
                            m_pendingThumbnails.Remove(variant);
                        }
                    }
                }
            }
        }
    }
}
