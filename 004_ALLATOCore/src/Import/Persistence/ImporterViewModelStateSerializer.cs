/*
 * Builds string ids for images from the file's modification time and full path, and saves the
 * importer's picking state plus per-image adjustments as JSON. Save takes the snapshot loaded
 * earlier and reuses its stored adjustments only while the collection is still loading and the
 * import folder is the same. It then adds or overwrites an entry for every variant whose
 * adjustments are not empty, keyed by the image id. It writes the file only if every id could be
 * built, and it returns a new snapshot that LoadedImporterViewModelStateSnapshot uses to restore
 * picks and adjustments. PathFromImageId reverses the "fileTime@path" id format.
 */
using ALLATO.Core.ModelEntities;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace ALLATO.Core.Import.Persistence
{
    /// <summary>
    /// Contains methods for serializing the ImporterViewModelState.
    /// </summary>
    public static class ImporterViewModelStateSerializer
    {
        /// <summary>
        /// When ImageFileNode is null, the date is null, so the id starts with "0@" and the
        /// try-variant reports failure; this overload discards that flag.
        /// </summary>
        public static string CreateImageIdString(ICoreImage argImage) => CreateImageIdString(argImage.ImageFileNode?.DateModified, argImage.FullpathFilename);
        public static string CreateImageIdString(DateTime? argDateModified, string argFullpathFilename)
        {
            // The success flag is ignored, so callers always get a string, possibly the fallback
            // form such as "0@" or "0@C:\a.jpg".
            TryCreateImageIdString(argDateModified, argFullpathFilename, out string result);
            return result;
        }

        public static bool TryCreateImageIdString(ICoreImage argImage, out string argId)
        {
            return TryCreateImageIdString(argImage.ImageFileNode?.DateModified, argImage.FullpathFilename, out argId);
        }

        /// <summary>
        /// The id is the UTC file time of the modification date, then '@', then the path. For
        /// example, a file time of 132000000000000000 and the path C:\a.jpg give
        /// "132000000000000000@C:\a.jpg".
        /// </summary>
        public static bool TryCreateImageIdString(DateTime? argDateModified, string argFullpathFilename, out string argId)
        {
            long? fileTime = null;
            if (argDateModified != null)
            {
                try
                {
                    // ToFileTimeUtc throws for dates earlier than file time can represent; that
                    // case is logged and fileTime stays null.
                    fileTime = argDateModified.Value.ToFileTimeUtc();
                }
                catch (Exception ex)
                {
                    Log.LogException(Log.TraceLevel.Error, Log.TraceTag.Input, ex, $"Couldn't create ID for image from the date: {argDateModified.Value}");
                }
            }

            // argId is always filled, even on failure: a missing time becomes 0 and a null path
            // becomes empty.
            argId = $"{fileTime.GetValueOrDefault()}@{argFullpathFilename ?? string.Empty}";
            // Succeeds only when both the time and a non-blank path are present.
            return fileTime != null && !string.IsNullOrWhiteSpace(argFullpathFilename);
        }

        public static string PathFromImageId(string argImageId)
        {
            int i = argImageId.IndexOf('@');
            // A missing '@' or an '@' at the end returns an empty string instead of a path.
            if (i >= 0 && i != argImageId.Length - 1)
                return argImageId[(i + 1)..];
            return string.Empty;
        }

        public static LoadedImporterViewModelStateSnapshot Save(LoadedImporterViewModelStateSnapshot argLastSavedStateForThisCollection, string argImportFromFolder, IPickedImages argPickedImages, ISimpleCollection argSimpleCollection, string argFileForSavedState)
        {
            SerializableImporterViewModelState lastSerializableState = argLastSavedStateForThisCollection?.GetSerializableState();
            // Earlier adjustments are dropped unless the collection is still loading and the
            // import folder has not changed, so a new folder starts with an empty dictionary.
            if (!argSimpleCollection.IsLoading || lastSerializableState?.ImportFromFolder != argImportFromFolder)
            {
                lastSerializableState = null;
            }

            IncludeExcludeSet<string> pickedImages = argPickedImages.DumpState();
            // The dictionary is copied so that adding entries does not change the previous
            // snapshot's state.
            Dictionary<string, SerializableVariantImporterSettings> adjustedVariants = new Dictionary<string, SerializableVariantImporterSettings>(lastSerializableState?.AdjustedVariants ?? new Dictionary<string, SerializableVariantImporterSettings>());

            bool atLeastOneSucceeded = UpdateDictionaryOfAdjustedImages(argSimpleCollection, adjustedVariants);
            
            SerializableImporterViewModelState stateToSave = new SerializableImporterViewModelState(argImportFromFolder, argPickedImages.PickAll, pickedImages, adjustedVariants);
            // prevent deleting our existing adjusted images if something failed
            if (atLeastOneSucceeded)
            {
                // The JSON is built in memory first so the target file is replaced in one atomic
                // step instead of being left half written.
                using (MemoryStream ms = new MemoryStream())
                {
                    JsonSerializer.Serialize(ms, stateToSave);
                    FileHelpers.CreateOrReplaceFileAtomically(ms, argFileForSavedState);
                }
            }

            // The returned snapshot carries the new state even when the file was not written; its
            // constructor keeps the state because the folder matches.
            return new LoadedImporterViewModelStateSnapshot(argImportFromFolder, stateToSave);
        }

        /// <summary>
        /// Returns false if any adjusted variant's id could not be built; with no adjusted variants
        /// it returns true.
        /// </summary>
        private static bool UpdateDictionaryOfAdjustedImages(ISimpleCollection argSimpleCollection, Dictionary<string, SerializableVariantImporterSettings> argAdjustedVariants)
        {
            bool atLeastOneSucceeded = true;
            foreach (IVariant variant in argSimpleCollection.GetAllVariants())
            {
                SerializableVariantImporterSettings adjustments = SerializableVariantImporterSettings.FromVariant(variant);
                // only save changed images...
                if (adjustments.IsEmpty)
                {
                    continue;
                }

                if (variant.CoreImage == null)
                {
                    // can't handle images that are not present
                    continue;
                }

                // When the id cannot be built, idString still holds the fallback form, for example
                // "0@C:\a.jpg".
                if (!TryCreateImageIdString(variant.CoreImage, out string idString))
                {
                    atLeastOneSucceeded = false;
                }

                // Runs for failed ids too, so such an entry is stored under the fallback id.
                argAdjustedVariants[idString] = adjustments;
            }

            return atLeastOneSucceeded;
        }
    }
}
