/*
 * Holds the importer state read from the saved JSON file, but only when it was saved for the same
 * import folder; otherwise the state is null and every load call does nothing. LoadLastPickedState
 * restores the pick-all flag and the picked set. Load looks up stored adjustments by the id from
 * ImporterViewModelStateSerializer and applies them to the image's first variant. The serializer's
 * Save reads this state back to merge earlier adjustments.
 */
using ALLATO.Core.ModelEntities;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;
using System;
using System.IO;
using System.Text.Json;

namespace ALLATO.Core.Import.Persistence
{
    public class LoadedImporterViewModelStateSnapshot
    {
        private readonly SerializableImporterViewModelState m_lastRunState;

        internal SerializableImporterViewModelState GetSerializableState() => m_lastRunState;

        public LoadedImporterViewModelStateSnapshot(string argImportFromFolder, string argSavedStateFile)
            : this(argImportFromFolder, LoadStateFromFile(argSavedStateFile))
        {
        }

        /// <summary>
        /// State saved for a different folder is discarded here, so callers need not check the
        /// folder again.
        /// </summary>
        internal LoadedImporterViewModelStateSnapshot(string argImportFromFolder, SerializableImporterViewModelState argState)
        {
            m_lastRunState = argState;
            if (m_lastRunState?.ImportFromFolder != argImportFromFolder)
            {
                m_lastRunState = null;
            }
        }

        public void LoadLastPickedState(IPickedImages argPickedImages)
        {
            if (m_lastRunState is { })
            {
                argPickedImages.PickAll = m_lastRunState.PickAll;
                // A null picked set is replaced by an empty one, so the picks shown before loading
                // are cleared.
                argPickedImages.ReplaceState(m_lastRunState.PickedFiles ?? new IncludeExcludeSet<string>());
            }
        }

        public void Load(IImage argImage)
        {
            string filename = ImporterViewModelStateSerializer.CreateImageIdString(argImage);
            Load(argImage, filename);
        }

        public void Load(IImage argTargetImage, string argImageIdToLoad)
        {
            if (m_lastRunState is null)
            {
                return;
            }

            // Only the first variant receives stored adjustments; an image with no variants is
            // left unchanged.
            IVariant firstVariant = argTargetImage.Variants.FirstOrDefault();
            if (firstVariant is { })
            {
                if (m_lastRunState.AdjustedVariants?.TryGetValue(argImageIdToLoad, out var storedVariant) == true)
                {
                    storedVariant.ApplyToVariant(firstVariant);
                }
            }
        }

        /// <summary>
        /// Returns null when the file is missing, is blank, or cannot be read or parsed; the error
        /// is logged and the snapshot then holds no state.
        /// </summary>
        private static SerializableImporterViewModelState LoadStateFromFile(string argSavedStateFile)
        {
            try
            {
                if (File.Exists(argSavedStateFile))
                {
                    string importerState = File.ReadAllText(argSavedStateFile);
                    if (!string.IsNullOrWhiteSpace(importerState))
                    {
                        return JsonSerializer.Deserialize<SerializableImporterViewModelState>(importerState);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(Log.TraceLevel.Error, Log.TraceTag.Input, ex, "Warning: ImporterViewModelStateSerializer failed loading last state");
            }

            return null;
        }
    }
}
