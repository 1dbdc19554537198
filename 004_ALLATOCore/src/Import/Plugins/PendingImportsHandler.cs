/*
 * Finishes the import of images that were imported while their file could not be handled.
 * Initialize builds one shared handler from a JSON parser, a file checker, the properties
 * injector, the image classification delegate and the default message bus. When a
 * PendingImportOnlineMessage is handled, FinalizeImport asks the delegate whether the file can now
 * be handled. If it can, the handler stores the classification, applies defaults and embedded
 * styles to each variant, and injects the properties the injector saved in OfflineProperties. It
 * then clears that data and posts ImageCameOnlineMessage.
 */
using ALLATO.Core.FileLocations;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Messaging;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.IO;
using ALLATO.Framework.Messaging;
using ALLATO.FileSystem;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;
using ALLATO.Localization;
using ALLATO.ModelEntities;
using System;

namespace ALLATO.Core.Import.Plugins
{
    using I18N = ALLATO.Localization.I18N;

    /// <summary>
    /// Carries the image whose pending import should be finalized; it is handled by
    /// PendingImportsHandler.
    /// </summary>
    internal sealed class PendingImportOnlineMessage
    {
        internal IImage Image { get; }

        internal PendingImportOnlineMessage(IImage argImage)
        {
            Image = argImage;
        }
    }

    public sealed partial class PendingImportsHandler : IHandleMessage<PendingImportOnlineMessage>, IIdentifiable
    {
        /// <summary>
        /// Set once by Initialize; a second call logs a debug failure and keeps the first instance.
        /// </summary>
        private static PendingImportsHandler s_instance;

        private readonly IImportParser m_importParser;
        private readonly IFileChecker m_fileChecker;
        private readonly IVariantPropertiesInjector m_propertiesInjector;
        /// <summary>
        /// Reports whether a file can be handled and gives its classification through the out
        /// parameter.
        /// </summary>
        private readonly CanHandle m_handlingEvaluator;
        private readonly IUserLog m_userLog;

        Guid IIdentifiable.Id { get; }

        public static void Initialize(IFileSystem argFileSystem, IUserLog argUserLog)
        {
            if (s_instance != null)
            {
                Log.LogLineAndDebugFail("PendingImportsHandler.Initialize called multiple times, this is not expected!");
                return;
            }

            s_instance = new PendingImportsHandler(
                new ImportJsonParser(),
                new FileSystemFileChecker(argFileSystem, System.IO.File.Exists),
                new VariantPropertiesInjector(argUserLog),
                ImageCoreImage.CanHandle,
                argUserLog,
                MessageBusProvider.DefaultInstance);
        }

        /// <summary>
        /// Will set settings/properties in image that was imported offline, thereafter will post a message that the image can be saved
        /// to the database and used in application.
        /// </summary>
        /// <param name="argImage">Image that is being handled</param>
        private void FinalizeImport(IImage argImage)
        {
            ImageSettings settings = argImage.Settings;

            if (m_handlingEvaluator(argImage.FullpathFilename, out uint imgClassification))
            {
                settings.ImageClassification = imgClassification;

                foreach (IVariant variant in argImage.Variants)
                {
                    // A failure to apply defaults is reported to the user log, but the loop goes
                    // on with the offline properties.
                    if (!argImage.ApplyDefaultsAndEmbeddedStyles(variant))
                    {
                        m_userLog.LogInfo(
                            string.Format(I18N.CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_DEFAULTS, argImage.DisplayName),
                            argImage.FullpathFilename,
                            true);
                    }

                    var offlineProps = variant.Settings.OfflineProperties;

                    // This string is written by VariantPropertiesInjector when the file was not
                    // available, so the preset and the temperature and tint are applied now.
                    if (!offlineProps.IsNullOrEmpty())
                    {
                        ImportedVariantProperties properties = m_importParser.ParseVariantProperties(offlineProps);
                        m_propertiesInjector.Inject(variant, properties, m_importParser);
                    }

                    // The product id and pending properties are cleared once they have been
                    // injected.
                    variant.Settings.ProductId = null;
                    variant.Settings.OfflineProperties = null;
                    variant.Settings.IncrementLowResCounter();
                }

                if (argImage.Document == null)
                {
                    // This throw comes after the variants were changed; Handle catches it, so the
                    // dirty flags below are not set in that case.
                    throw new ArgumentException("Image was imported but orphaned from document when finalizing the import.");
                }

                argImage.Document.MessageBus.Post(new ImageCameOnlineMessage(argImage));
            }
            else if (m_fileChecker.FileExists(argImage.FullpathFilename))
            {
                settings.ImageClassification = 0u;
            }

            // Reached on every path that does not throw, so the database, settings file and
            // metadata are marked for saving.
            settings.IsDirty |= ImageSettings.DirtyEnum.DBDirty |
                                               ImageSettings.DirtyEnum.SettingsFileDirty |
                                               ImageSettings.DirtyEnum.MetaDirty;
        }

        /// <summary>
        /// Exceptions are logged and swallowed so that one failing image does not break message
        /// delivery.
        /// </summary>
        void IHandleMessage<PendingImportOnlineMessage>.Handle(PendingImportOnlineMessage argMessage)
        {
            try
            {
                FinalizeImport(argMessage.Image);
            }
            catch (Exception e)
            {
                string errorString = "Error finalizing import of image previously imported offline.";
                Log.LogLineAndDebugFail(errorString);
                Log.LogException(Log.TraceLevel.Error, 0, e, errorString);

            }
        }
    }
}
