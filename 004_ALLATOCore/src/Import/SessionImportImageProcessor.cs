/*
 * Post-processes each image brought in by a session import. It loads the image's settings and
 * copies settings from the original file, choosing the method by whether the image is new and how
 * duplicates are resolved. It then ensures at least one variant exists, sets the source filename
 * and marks the image for saving. ShouldSkipImage accepts every path. Exceptions during
 * post-processing are logged and swallowed, so one image cannot abort the rest.
 */
using System;
using System.Collections.Generic;
using ALLATO.Core.Import.Image;
using ALLATO.Core.ModelEntities;
using ALLATO.FileSystem;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import
{
    public class SessionImportImageProcessor : ISessionImportImageProcessor
    {
        private readonly IImportHelperFunctionsProvider m_functionsProvider;
        private readonly CoProcessingEngine m_processingEngine;

        /// <summary>
        /// The provider is required; the engine is only used when a default variant has to be
        /// created.
        /// </summary>
        public SessionImportImageProcessor([NotNull] IImportHelperFunctionsProvider argFunctionsProvider, CoProcessingEngine argProcessingEngineToUse)
        {
            if (argFunctionsProvider == null)
            {
                throw new ArgumentNullException("argFunctionsProvider");
            }
            m_functionsProvider = argFunctionsProvider;
            m_processingEngine = argProcessingEngineToUse;
        }

        public bool ShouldSkipImage(string imagePath)
        {
            return false;
        }

        public void PostImageImportFunction(IImage argImportedImage, string argOriginalImagePath, bool argIsNewImage, SessionImportConflictDescriptor.ConflictResolutionValue argSettingsDuplicateHandleMethod, IFileSystem argFileSystem, Dictionary<string, float> argCropAspectRatios)
        {
            if (argImportedImage == null)
            {
                return;
            }
            try
            {
                if (!((ICoreImage)argImportedImage).SettingsLoaded)
                {
                    ((ICoreImage)argImportedImage).LoadSettings();
                }
                // New images always use Join. For existing images the conflict setting picks None,
                // Join or Overwrite, and an unknown value logs and falls back to Join.
                SettingsCopyMethod argCopyMethod = SettingsCopyMethod.Join;
                if (!argIsNewImage)
                {
                    switch (argSettingsDuplicateHandleMethod)
                    {
                        case SessionImportConflictDescriptor.ConflictResolutionValue.IgnoreSettings:
                            argCopyMethod = SettingsCopyMethod.None;
                            break;
                        case SessionImportConflictDescriptor.ConflictResolutionValue.MergeSettings:
                            argCopyMethod = SettingsCopyMethod.Join;
                            break;
                        case SessionImportConflictDescriptor.ConflictResolutionValue.OverwriteSettings:
                            argCopyMethod = SettingsCopyMethod.Overwrite;
                            break;
                        default:
                            Log.LogLineAndDebugFail($"SessionImportImageProcessor : ERROR : Unknown settings resolution value for duplicate : {argSettingsDuplicateHandleMethod}");
                            break;
                    }
                }
                else if (((IReadOnlyCollection<IVariant>)argImportedImage.Variants).Count > 0)
                {
                    Log.LogLineAndDebugFail("SessionImportImageProcessor : Warning : New image has already variants on it, should not happen.");
                }
                ImageSettingsImporter.CopyImageSettings(argOriginalImagePath, argImportedImage, argCopyMethod, argFileSystem, argCropAspectRatios);
                // Checked only after settings are copied, so a default variant is created only if
                // the copy left the image with none.
                if (((IReadOnlyCollection<IVariant>)argImportedImage.Variants).Count == 0)
                {
                    argImportedImage.CreateVariant(m_processingEngine, m_functionsProvider.OverrideVariantDefaults, false, argCropAspectRatios);
                }
                // Existing images keep their source filename unless none is set. The name is the
                // original path without folder or extension, so C:\in\IMG_01.CR2 gives IMG_01.
                if (argIsNewImage || ((ICoreImage)argImportedImage).SourceFilename == null)
                {
                    ((ICoreImage)argImportedImage).SourceFilename = System.IO.Path.GetFileNameWithoutExtension(argOriginalImagePath);
                }
                // Marks the image for saving even if nothing above changed it.
                argImportedImage.SetForceSave();
            }
            catch (Exception argException)
            {
                Log.LogException(Log.TraceLevel.FatalAppShutdown, Log.TraceTag.Undefined, argException, "ERROR : Session Import : Post process of imported image failed.");
            }
        }
    }
}
