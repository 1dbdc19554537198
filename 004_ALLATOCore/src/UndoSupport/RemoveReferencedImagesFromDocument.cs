/*
 * Removes referenced images from a catalog as one undoable step and can restore them. The outer
 * action builds one action per image, and Do or Undo runs them all on a long-running task while
 * holding a lock on the action array, reporting progress through an optional activity. Each
 * per-image action records the trashed flag and the import and album collections when it is
 * created. Before deleting, it exports the original with its settings to a temporary folder. On
 * undo, it re-creates the image from its path, copies the exported settings back and re-adds the
 * image to those collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ALLATO.Core.Import.Image;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Common;
using ALLATO.Core.Resources;
using ALLATO.Core.Utilities;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.UndoSupport
{
    using I18N = ALLATO.Core.Resources.I18N;
    using ALLATO.Framework.Collections;


    /// <summary> Undoable action allowing deletion of the referenced image(s) </summary>
    public class RemoveReferencedImagesFromDocument : UndoableAction
    {
        [NotNull]
        private readonly Catalog m_catalog;
        [CanBeNull]
        private readonly Func<IActivity> m_createDoActivity;
        [CanBeNull]
        private readonly Func<IActivity> m_createUndoActivity;

        [NotNull]
        private readonly RemoveReferenceFromDocumentAction[] m_actions;

        /// <summary>
        /// Creates an instance of a reference-removal undatable operation.
        /// </summary>
        /// <param name="argImages"></param>
        /// <param name="argCatalog"></param>
        /// <param name="argCreateDoActivity"></param>
        /// <param name="argCreateUndoActivity"></param>
        public RemoveReferencedImagesFromDocument([NotNull] IImage[] argImages, [NotNull] ICatalogDocument argCatalog, [CanBeNull] Func<IActivity> argCreateDoActivity, [CanBeNull] Func<IActivity> argCreateUndoActivity)
        {
            // The catalog must be a Catalog; any other ICatalogDocument makes this cast throw.
            m_catalog = (Catalog)argCatalog;
            m_createDoActivity = argCreateDoActivity;
            m_createUndoActivity = argCreateUndoActivity;
            // Null entries are dropped, so there can be fewer actions than input images. Each
            // per-image action records its image's state now, not when Do runs.
            m_actions = argImages.NoNulls().Select(i => new RemoveReferenceFromDocumentAction(i, m_catalog)).ToArray();
        }

        /// <summary>
        /// Called asynchronously to perform the "do", "redo" operation.
        /// </summary>
        public override void Do()
        {
            // Returns at once; the removal itself runs later on a separate long-running task.
            Task.Factory.StartNew(() =>
            {
                RemoveReferencesSync(false);
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Called asynchronously to perform the "undo" operation.
        /// </summary>
        public override void Undo()
        {
            Task.Factory.StartNew(() =>
            {
                RemoveReferencesSync(true);
            }, TaskCreationOptions.LongRunning);
        }

        private void RemoveReferencesSync(bool argUndo)
        {
            // Locking the action array makes a Do and an Undo that overlap in time run one after
            // the other instead of interleaving on the same actions.
            lock (m_actions)
            {
                // The factories may be null or may return null, and then no progress is reported.
                // For three images, TotalSteps is 3 and CurrentStep goes 1, 2, 3.
                IActivity activity = argUndo ? m_createUndoActivity?.Invoke() : m_createDoActivity?.Invoke();
                if (activity != null)
                {
                    activity.TotalSteps = m_actions.Length;
                    activity.Start();
                }

                // If one action throws, the remaining actions are skipped and the exception leaves
                // the task, but the finally block still stops the activity.
                try
                {
                    foreach (RemoveReferenceFromDocumentAction action in m_actions)
                    {
                        if (argUndo)
                        {
                            action.Undo();
                        }
                        else
                        {
                            action.Do();
                        }
                        if (activity != null)
                        {
                            activity.CurrentStep++;
                        }
                    }
                }
                finally
                {
                    if (activity != null)
                    {
                        activity.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Name of the removal operation 
        /// </summary>
        public override string Name => I18N.REMOVE_IMAGE_FROM_CATALOG;
    }

    /// <summary>
    /// Stores the data for removing a reference of the image
    /// </summary>
    public class RemoveReferenceFromDocumentAction
    {
        private BriviVelImage m_imageToRemove;
        [NotNull]
        private readonly Catalog m_document;
        private string m_imagePath;
        [NotNull, ItemNotNull]
        private readonly List<IImportedCollection> m_importCollections;
        [NotNull, ItemNotNull]
        private readonly List<IAlbumCollection> m_albumCollections;
        private readonly bool m_wasTrashed;
        private string m_exportDir;

        /// <summary>
        /// Creates an instance of a reference-removal action for a referenced image.
        /// </summary>
        /// <param name="argImageToRemove"></param>
        /// <param name="argCatalog"></param>
        public RemoveReferenceFromDocumentAction([NotNull] IImage argImageToRemove, [NotNull] ICatalogDocument argCatalog)
        {
            // Both casts require the concrete types and throw otherwise.
            m_imageToRemove = (BriviVelImage)argImageToRemove;
            m_document = (Catalog)argCatalog;
            m_wasTrashed = m_imageToRemove.HasTrashedFlag;
            // Only stacks whose collection is an imported or album collection are recorded; Undo
            // adds the image back to exactly these collections.
            m_importCollections = m_imageToRemove.Stacks.Select(s => s?.Collection as IImportedCollection).NoNulls().ToList();
            m_albumCollections = m_imageToRemove.Stacks.Select(s => s?.Collection as IAlbumCollection).NoNulls().ToList();
        }

        /// <summary> Synchronously removes the reference </summary>
        public void Do()
        {
            // Each Do gets a fresh folder under the temp directory, named by a GUID in its
            // 32-digit form without hyphens, so repeated removals never share exported settings.
            m_exportDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "BriviVel", Guid.NewGuid().ToString("N"));
            try
            {
                Utilities.Export.ExportOriginal(m_imageToRemove, argIncludeSettings: true, argExportAsEip: false, argExportRawfile: false,
                    argFilePathDuplicationHandled: true, argDestinationFile: null, fs: m_document.FileSystem, finalEIPDestination: null, filePath: null,
                    argAuthorInfo: m_document.AuthorInfo.EngineeringName, argCropAspectRatios: null, argCustomSettingsRootDir: m_exportDir);
            }
            catch (Exception e)
            {
                // A failed export does not stop the removal; the image is still deleted below.
                Log.LogException(Log.TraceLevel.Error, Log.TraceTag.TaskQueue, e, "Failed exporting original for undo purposes");
            }

            // The path is kept because Undo rebuilds the image from the file on disk, and the
            // object reference is dropped once the image is deleted.
            m_imagePath = m_imageToRemove?.FullpathFilename;
            m_document.OnImageDeleted(m_imageToRemove);
            m_imageToRemove = null;
        }

        /// <summary> Synchronously undoes the removal </summary>
        public void Undo()
        {
            // The sidecar path uses the current time, and the image is first created with default
            // settings before the exported settings are copied in.
            var sidecarPath = m_document.CreateSidecarPathForFile(m_imagePath, DateTime.Now);
            BriviVelImage newImg = m_document.GetOrCreateImageForPath(m_imagePath, false, (image) => new ImageSettings(), false, DateTime.UtcNow, sidecarPath);
            // When the file cannot be loaded, nothing else is restored and the image stays
            // removed.
            if (newImg == null)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.TaskQueue, "Undoing remove of referenced image failed - the image file cannot be loaded");
                return;
            }
            newImg.LoadSettings();
            // Overwrites the new image's settings with the ones Do exported into m_exportDir.
            ImageSettingsImporter.CopyImageSettings(m_imagePath, newImg, SettingsCopyMethod.Overwrite, m_document.FileSystem, null, m_exportDir);
            newImg.HasTrashedFlag = m_wasTrashed;
            m_document.ImagesAddedToTheCatalog(new[] { newImg });
            m_importCollections.ForEach(c => c.AddImportedImage(newImg));
            m_albumCollections.ForEach(c => c.AddImages(new[] { newImg }));
            // Keeping the new instance means a later redo removes this image rather than the one
            // deleted earlier.
            m_imageToRemove = newImg;
            // Adds the DBDirty bit without clearing any other dirty bits.
            m_imageToRemove.Settings.IsDirty |= ImageSettings.DirtyEnum.DBDirty;
        }
    }
}
