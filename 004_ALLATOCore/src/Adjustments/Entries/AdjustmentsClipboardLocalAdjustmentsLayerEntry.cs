/*
 * Copies one local adjustments layer from a source variant and pastes it as a new or replacing
 * layer into a destination variant. Copy builds a nested clipboard entry list, captures each
 * non-default setting of the layer and requires a mask entry; Paste rebuilds a layer from those
 * entries and records where it landed in m_insertionIndices. NormalizeVariantStatusAfterApply,
 * called after a paste, reads those indices and recomputes AI-generated and luma masks against the
 * destination image, either at once or once the image proxy is ready. Other members report engine
 * support, mask warnings and mask kind for clipboard check boxes, or describe the layer for
 * styles.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using ALLATO.Core.Dehaze;
using ALLATO.Framework.UserAnalytics;
using ALLATO.Core.StylesSupport;
using ALLATO.Framework;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Wrapper;
using ALLATO.Core.LocalAdjustments.Wrapper.Types;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;
using ILayerCollection = ALLATO.Core.LocalAdjustments.ILocalAdjustmentsLayerCollection;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Adjustments.Entries
{
    public class AdjustmentsClipboardLocalAdjustmentsLayerEntry : AdjustmentsClipboardEntryWithPostProcessing
    {
        /// <summary>
        /// Signature shared by RecalculateLumaMask and any replacement set through
        /// LumaRecalculationFunction; it returns a new mask handle, or null when no luma mask can
        /// be built.
        /// </summary>
        public delegate ImgCore.LocalAdjustmentsMaskHandle LumaMaskRecalculationFunction(ICoreVariant argVariantToApplyTo, LocalAdjustmentsMask argMask, ImgCore.IC_MaskRangeParametersLuma? argLumaParameters);
        /// <summary>
        /// Generated mask kinds that IsSupportedMask accepts; any other generator makes
        /// GetMaskWarningTypeToDisplay report CustomMaskNotSupported unless another condition there
        /// matches.
        /// </summary>
        private static readonly ImmutableArray<LocalAdjustmentsMask.GeneratedMaskContentsType> StyleSupportedGeneratedMaskTypes = ImmutableArray.Create(new[] { LocalAdjustmentsMask.GeneratedMaskContentsType.Subject, LocalAdjustmentsMask.GeneratedMaskContentsType.Background, LocalAdjustmentsMask.GeneratedMaskContentsType.Skin });
        /// <summary>
        /// Parametric shapes that IsSupportedMask accepts alongside the generated kinds above.
        /// </summary>
        private static readonly ImmutableArray<CoreParametricMaskType> StyleSupportedParametricMaskTypes = ImmutableArray.Create(new[] { CoreParametricMaskType.LinearGradient, CoreParametricMaskType.RadialGradient });
        /// <summary>
        /// Weak reference so the clipboard does not keep the source variant alive; methods that
        /// read it return early or log when the target has been collected.
        /// </summary>
        private WeakReference<ICoreVariant> m_sourceVariant;
        /// <summary>
        /// Position of the copied layer in the source variant's layer list, fixed at construction
        /// and reused by Copy, the display queries and the replace path of Paste.
        /// </summary>
        private readonly int m_layerIndex;
        /// <summary>
        /// Returns the entry name given at construction, not LayerName, which Copy overwrites with
        /// the source layer's name.
        /// </summary>
        public string Property
        {
            get { return Name; }
        }
        public override EntryType EntryType { get { return EntryType.Layer; } }
        public bool LayerEnabled { get; private set; }
        public bool MatchLook { get; private set; }
        public string LayerName { get; private set; }
        private readonly bool m_preventLocalFilesManipulation;
        private readonly ALLATO.Common.ColorProfiles.IColorProfileLibrary m_colorProfileLibrary;
        private readonly IDehazeAutoPropertiesCalculator m_dehazeAutoCalculator;
        private readonly MaskRegenerationManagers m_aiSelectMaskingManager;
        /// <summary>
        /// Set by Copy when the copied layer was the selected one, so Paste can select the pasted
        /// layer too.
        /// </summary>
        private bool m_wasSelectedLayer;
        /// <summary>
        /// Null until Copy succeeds; Paste, the duplicate checks and the descriptor builder treat
        /// null as nothing copied.
        /// </summary>
        private IEnumerable<AdjustmentsClipboardEntry> m_copiedLayerEntries;

        /// <summary>
        /// Shared by every instance because RecalculateGeneratedMasks is static.
        /// </summary>
        private static readonly CombineMasksAnalyticsReporter m_combineMasksAnalyticsReporter = new CombineMasksAnalyticsReporter(new UserAnalyticsMonitorInstance());

        /// <summary>
        /// Filled by Copy from the AffectedProperties of every copied entry; checked per engine by
        /// AreAllPropertiesSupportedByEngine.
        /// </summary>
        private List<string> m_usedPropertiesOnLayer = new List<string>();
        /// <summary>
        /// Memoizes AreAllPropertiesSupportedByEngine per engine, so the answer for an engine is
        /// computed at most once for this entry.
        /// </summary>
        private Dictionary<CoProcessingEngine, bool> m_supportedByEngineCache = new Dictionary<CoProcessingEngine, bool>();

        /// <summary>
        /// Used by NormalizeVariantStatusAfterApply when recomputing luma masks; it defaults to
        /// RecalculateLumaMask.
        /// </summary>
        internal LumaMaskRecalculationFunction LumaRecalculationFunction { get; set; } = (LumaMaskRecalculationFunction)RecalculateLumaMask;
        /// <summary>
        /// Indices of the layers added or replaced by the last Paste; empty until then, and an
        /// index of -1 is skipped by NormalizeVariantStatusAfterApply.
        /// </summary>
        private IEnumerable<int> m_insertionIndices = Array.Empty<int>();
        public bool HideMaskSubjectLabel { get; set; } = true;

        public AdjustmentsClipboardLocalAdjustmentsLayerEntry(string argName, int argLayerIndex, bool argPreventLocalFilesManipulation, ALLATO.Common.ColorProfiles.IColorProfileLibrary argColorProfileLibrary, [NotNull] IDehazeAutoPropertiesCalculator argDehazeAutoCalculator, MaskRegenerationManagers argAiSelectMaskingManager)
            : base(argName)
        {
            m_layerIndex = argLayerIndex;
            LayerName = argName;
            m_preventLocalFilesManipulation = argPreventLocalFilesManipulation;
            m_colorProfileLibrary = argColorProfileLibrary;
            m_dehazeAutoCalculator = argDehazeAutoCalculator;
            m_aiSelectMaskingManager = argAiSelectMaskingManager;
        }

        /// <summary>
        /// Checks every property used on the layer against the engine, stopping at the first
        /// unsupported one; with no used properties the answer is true, and either answer is cached
        /// for that engine.
        /// </summary>
        public bool AreAllPropertiesSupportedByEngine(CoProcessingEngine argProcessingEngine)
        {
            if (m_supportedByEngineCache.TryGetValue(argProcessingEngine, out bool propertiesSupported))
            {
                return propertiesSupported;
            }
            foreach (string property in m_usedPropertiesOnLayer)
            {
                if (!LocalAdjustmentsSupportVerification.IsPropertySupported(property, CoreCloneMethod.Clone, argProcessingEngine))
                {
                    m_supportedByEngineCache.Add(argProcessingEngine, false);
                    return false;
                }
            }
            m_supportedByEngineCache.Add(argProcessingEngine, true);
            return true;
        }

        public override IEnumerable<string> AffectedProperties
        {
            get { return new[] { Property }; }
        }

        /// <summary>
        /// Captures the layer at m_layerIndex together with its non-default settings; an
        /// out-of-range index or missing source only marks the entry inactive, while a layer
        /// without a mask throws.
        /// </summary>
        public override void Copy(ICoreVariant argSourceVariant)
        {
            m_sourceVariant = new WeakReference<ICoreVariant>(argSourceVariant);
            m_sourceVariant.TryGetTarget(out ICoreVariant target);
            if (target == null)
            {
                IsActive = false;
                return;
            }
            // Index 0 needs at least one layer, so for a variant with 3 layers any index above 2
            // deactivates the entry.
            if (m_layerIndex > target.LocalAdjustmentsLayers.ToList().Count - 1)
            {
                IsActive = false;
                return;
            }

            if (target.LocalAdjustmentsLayers.SelectedLayerIndex == m_layerIndex)
            {
                m_wasSelectedLayer = true;
            }
            CoreLocalAdjustmentsLayer coreLocalAdjustmentsLayer = target.LocalAdjustmentsLayers.ToList().ElementAt(m_layerIndex);
            LayerName = coreLocalAdjustmentsLayer.Name;
            LayerEnabled = coreLocalAdjustmentsLayer.LayerEnabled;
            MatchLook = coreLocalAdjustmentsLayer.MatchLook;
            // The nested list is built for the source variant's engine, falling back to the
            // current engine version when no source was passed.
            AdjustmentsClipboardEntryList copiedLayerEntryList = new AdjustmentsClipboardEntryList(argSourceVariant == null ? ProcessingEngineHelper.CurrentVersionEngine : argSourceVariant.ProcessingEngine);
            AdjustmentsClipboard.MakeListOfClipboardEntries(copiedLayerEntryList, false, m_preventLocalFilesManipulation, false, m_colorProfileLibrary, m_dehazeAutoCalculator, m_aiSelectMaskingManager, false, true);

            // Nested layer entries are excluded, so a layer entry never holds another layer entry,
            // and default-valued settings are dropped.
            IEnumerable<AdjustmentsClipboardEntry> copiedLayerEntries =
                copiedLayerEntryList.Where(e => !(e is AdjustmentsClipboardLocalAdjustmentsLayerEntry) && !e.IsDefaultValue);
            foreach (AdjustmentsClipboardEntry entry in copiedLayerEntries)
            {
                // Each nested entry reads its value from this layer rather than from the variant
                // as a whole.
                entry.Copy(argSourceVariant, coreLocalAdjustmentsLayer);
            }

            // The stored sequence is the lazy Where query; each later enumeration re-filters
            // copiedLayerEntryList and yields the same entry objects copied above.
            m_copiedLayerEntries = copiedLayerEntries;
            m_usedPropertiesOnLayer = m_copiedLayerEntries.SelectMany(e => e.AffectedProperties).Select(p => p).ToList();

            // A layer without a mask entry, or with a mask entry that holds no mask, cannot be
            // copied.
            AdjustmentsClipboardLocalAdjustmentsMaskEntry maskEntry = GetMaskEntryForPastingFromEntries(m_copiedLayerEntries);
            if (maskEntry == null || !maskEntry.HasMask)
            {
                throw new InvalidOperationException("ERROR: Layer missing mask. Layer has to have a mask to be copied");
            }
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {

        }

        public override void GetVariantStatusBeforeApply(ICoreVariant argDestVar)
        {
            
        }

        /// <summary>
        /// Runs after a paste and recomputes the masks of each layer recorded in m_insertionIndices
        /// so they match the destination image.
        /// </summary>
        public override void NormalizeVariantStatusAfterApply(ICoreVariant destVar, AdjustmentsClipboard.PasteOperation argOperationType)
        {
            if (!IsActive)
            {
                return;
            }
            // Clone pastes and pastes back into the source variant keep the copied masks
            // unchanged.
            if (argOperationType == AdjustmentsClipboard.PasteOperation.Clone)
            {
                return;
            }
            ICoreVariant sourceVar = null;
            m_sourceVariant?.TryGetTarget(out sourceVar);
            if (ReferenceEquals(sourceVar, destVar))
            {
                return;
            }

            foreach (var insertionIndex in m_insertionIndices)
            {
                // An index is used only if it is not -1 and still lies inside the destination's
                // layer list, e.g. index 4 needs at least 5 layers.
                if (insertionIndex != -1 && destVar.LocalAdjustmentsLayers.ToList().Count - 1 >= insertionIndex)
                {
                    var insertedLayer = destVar.LocalAdjustmentsLayers.ToList()[insertionIndex];
                    // AI masks are regenerated only when the destination uses a different core
                    // image; a collected source counts as different.
                    bool regenerateAiMasks = NeedToRegenerateAiMasks(sourceVar, destVar);

                    var scheduledForMasksRegeneration = false;
                    // While the destination proxy is not valid (IsProxyValid differs from resOK),
                    // the AI select masking manager is asked to recompute later; if it does not
                    // schedule, or there is no manager, masks are recomputed at once.
                    if (m_aiSelectMaskingManager?.AISelectMaskingManager != null && destVar.CoreImage.IsProxyValid() != ImgCore.IC_Result.resOK)
                    {
                        scheduledForMasksRegeneration = m_aiSelectMaskingManager.AISelectMaskingManager.ScheduleMaskRecalculationWhenProxyIsReady(destVar, regenerateAiMasks, insertedLayer);
                    }
                    if (!scheduledForMasksRegeneration)
                    {
                        RecalculateGeneratedMasks(m_aiSelectMaskingManager?.AISelectMaskingManager, destVar, regenerateAiMasks, insertedLayer, LumaRecalculationFunction);
                    }
                }
            }
        }

        /// <summary>
        /// Compares core images by reference equality unless the type overloads !=; a null source
        /// variant gives null, which differs from any non-null destination image.
        /// </summary>
        public static bool NeedToRegenerateAiMasks(ICoreVariant argSourceVariant, ICoreVariant argDestinationVariant)
        {
            return argSourceVariant?.CoreImage != argDestinationVariant.CoreImage;
        }

        /// <summary>
        /// Rebuilds the inserted layer's mask for the destination variant in one of three ways:
        /// submask by submask for composite masks, whole-mask AI regeneration, or whole-mask luma
        /// recomputation. When no branch applies, or the mask has no handle, the layer keeps its
        /// mask.
        /// </summary>
        public static void RecalculateGeneratedMasks(IAISelectMaskingManager argAiMaskManager, ICoreVariant argDestVar, bool argRegenerateAiMasks, CoreLocalAdjustmentsLayer argInsertedLayer, LumaMaskRecalculationFunction argCustomLumaRecalculationFunctionForUnitTests)
        {
            var mask = argInsertedLayer.Mask;
            ImgCore.LocalAdjustmentsMaskHandle handle = mask.GetHandle();
            if (handle is null) return;
            if (mask.Submasks.Count() > 0)
            {
                // Works on a clone with its metadata, so the layer's current mask stays intact
                // until the new one is assigned at the end.
                var multipleMasks = LocalAdjustmentsMask.CloneHandleAndCreateMaskWithMetadata(handle);
                multipleMasks.Name = mask.Name;
                var multipleMaskHandle = multipleMasks?.GetHandle();
                if (multipleMasks is null || multipleMaskHandle is null) { return; }
                var subMasksList = multipleMasks.Submasks.ToList();

                for (int i = 0; i < subMasksList.Count; i++)
                {
                    // The composition operation is read from the original submask before it may be
                    // replaced, and is reapplied to the replacement further down.
                    ImgCore.IC_Result _ = ImgCore.ImgCoreDll.IC_MaskCompositionGet(subMasksList[i], out var operation);

                    if (LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(subMasksList[i], "MaskGenerator", out LocalAdjustmentsMask.GeneratedMaskContentsType generator))
                    {
                        // A submask is regenerated only when its "MaskGenerator" metadata names a
                        // real generator, regeneration was requested and a manager exists; the
                        // "SkinOptions" value passes on to the manager.
                        if (argRegenerateAiMasks && argAiMaskManager is not null && generator != LocalAdjustmentsMask.GeneratedMaskContentsType.None)
                        {
                            LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(subMasksList[i], "SkinOptions", out LocalAdjustmentsMask.SkinMaskType skinOption);
                            ImgCore.LocalAdjustmentsMaskHandle generatedMask = argAiMaskManager.CreateAIMaskHandle(argDestVar, generator, skinOption);
                            LocalAdjustmentsMask.CopyMaskMetadata(subMasksList[i], generatedMask);
                            // Falls back to the copied submask when generation returned null,
                            // keeping the mask count and order unchanged.
                            subMasksList[i] = generatedMask ?? subMasksList[i]; // if generated mask is null behave as if mask generation failed
                        }
                    }

                    // Luma submasks are recomputed against the destination image using the luma
                    // range stored for that submask on the original mask.
                    if (subMasksList[i].GetImageCoreMaskType() == ImgCore.IC_MaskType.Luma)
                    {
                        ImgCore.IC_MaskRangeParametersLuma? lumaRange = mask.TryGetLumaRange(subMasksList[i]);
                        // When argCustomLumaRecalculationFunctionForUnitTests is null,
                        // RecalculateLumaMask is used.
                        LumaMaskRecalculationFunction luamaskRecalc = argCustomLumaRecalculationFunctionForUnitTests ?? (LumaMaskRecalculationFunction)RecalculateLumaMask;
                        ImgCore.LocalAdjustmentsMaskHandle lumaMask = luamaskRecalc(argDestVar, mask, lumaRange);
                        LocalAdjustmentsMask.CopyMaskMetadata(subMasksList[i], lumaMask);
                        subMasksList[i] = lumaMask ?? subMasksList[i]; // if generated mask is null behave as if mask generation failed
                    }

                    subMasksList[i] = subMasksList[i].SetCompositionForNewMask(operation);
                    // The first submask starts the composition, so only later ones count as a
                    // combination; with three submasks, two are reported.
                    if (i > 0)
                    {
                        m_combineMasksAnalyticsReporter.TrackMasksCombinationFromHandle(subMasksList[i]);
                    }
                }
                // The rebuilt list replaces the clone's submasks and the clone becomes the layer's
                // mask, so the layer ends up with a new mask object.
                multipleMasks.ReplaceSubMasks(subMasksList);
                argInsertedLayer.Mask = multipleMasks;
            }
            else if (argRegenerateAiMasks && argAiMaskManager is not null && mask.GeneratedMaskContents != LocalAdjustmentsMask.GeneratedMaskContentsType.None)
            {
                // Blocks on each manager task through Result; mask kinds outside Subject,
                // Background and Skin give null.
                ImgCore.LocalAdjustmentsMaskHandle generatedMask = mask.GeneratedMaskContents switch
                {
                    LocalAdjustmentsMask.GeneratedMaskContentsType.Subject => argAiMaskManager.CreateSubjectMask(argDestVar).Result,
                    LocalAdjustmentsMask.GeneratedMaskContentsType.Background => argAiMaskManager.CreateBackgroundMask(argDestVar).Result,
                    LocalAdjustmentsMask.GeneratedMaskContentsType.Skin=> argAiMaskManager.CreateSkinMask(argDestVar, argInsertedLayer.Mask.SkinMaskOptions).Result,
                    _ => null,
                };
                // Without a generated mask the layer keeps its copied mask.
                if (generatedMask is null)
                {
                    Log.LogLineAndDebugFail($"Warning: Missing support for generating an AI mask of type: {argInsertedLayer.Mask.GeneratedMaskContents}");
                    return;
                }
                // The new mask keeps the generator kind, skin options and layer name of the layer
                // it replaces.
                LocalAdjustmentsMask maskWithNewHandle = LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(generatedMask, argInsertedLayer.Mask.GeneratedMaskContents, argInsertedLayer.Mask.SkinMaskOptions, argInsertedLayer.Name);
                argInsertedLayer.Mask = maskWithNewHandle;
            }
            else if (handle.GetImageCoreMaskType() == ImgCore.IC_MaskType.Luma)
            {
                // Passing null asks for the luma range of the whole mask rather than of a submask.
                ImgCore.IC_MaskRangeParametersLuma? lumaRange = mask.TryGetLumaRange(null);
                LumaMaskRecalculationFunction luamaskRecalc = argCustomLumaRecalculationFunctionForUnitTests ?? (LumaMaskRecalculationFunction)RecalculateLumaMask;
                ImgCore.LocalAdjustmentsMaskHandle lumaMask = luamaskRecalc(argDestVar, mask, lumaRange);
                // A null result leaves the copied luma mask on the layer.
                if (lumaMask is not null)
                {
                    LocalAdjustmentsMask maskWithNewHandle = LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(lumaMask, argInsertedLayer.Mask.GeneratedMaskContents, argInsertedLayer.Mask.SkinMaskOptions, argInsertedLayer.Name);
                    argInsertedLayer.Mask = maskWithNewHandle;
                }
            }
        }

        /// <summary>
        /// Matches by layer name only; false when Copy never completed.
        /// </summary>
        public bool HasLayerDuplicateInVariant(ICoreVariant argDestinationVariant)
        {
            if (m_copiedLayerEntries == null)
            {
                return false;
            }
            return argDestinationVariant.LocalAdjustmentsLayers.Select(l => l.Name).Contains(LayerName);
        }

        /// <summary>
        /// Counts destination layers whose name equals LayerName, so a destination with two layers
        /// named like the copied one gives 2; 0 when Copy never completed.
        /// </summary>
        public int CountDuplicateLayersInVariant(ICoreVariant argDestinationVariant)
        {
            if (m_copiedLayerEntries == null)
            {
                return 0;
            }
            return argDestinationVariant.LocalAdjustmentsLayers.Count(l => l.Name == LayerName);
        }

        /// <summary>
        /// Builds a layer from the copied entries and adds it, or, when a duplicate-name preference
        /// is set and a duplicate exists, skips or replaces per that preference; each path records
        /// the affected indices for NormalizeVariantStatusAfterApply.
        /// </summary>
        public override void Paste(ICoreVariant argDestinationVariant, AdjustmentsClipboard.PasteOperation argOperation)
        {
            if (m_copiedLayerEntries == null)
            {
                return;
            }

            // The mask is extracted before any branch, so a paste without a mask throws even when
            // duplicates would be skipped.
            LocalAdjustmentsMask mask = GetMaskForPastingFromEntries(argDestinationVariant, m_copiedLayerEntries);

            //in new image, if the new variant has a layer with the same name as the copied layer, skip or add setting not specified
            if (LayerCopyState.LayersCopyBehaviour != null && HasLayerDuplicateInVariant(argDestinationVariant))
            {
                if (LayerCopyState.LayersCopyBehaviour == LayersCopyBehaviourUserPreference.SkipDuplicates)
                {
                    // The skip preference drops the paste silently, and m_insertionIndices is
                    // cleared so no layer is treated as inserted.
                    m_insertionIndices = Array.Empty<int>();
                    return;
                }
                else if (LayerCopyState.LayersCopyBehaviour == LayersCopyBehaviourUserPreference.ReplaceDuplicates)
                {
                    ILayerCollection allLayers = argDestinationVariant.LocalAdjustmentsLayers;
                    // Collects (index, layer) pairs for destination layers named like the mask,
                    // dropping those IndexOf cannot locate and ordering them by position.
                    List<(int, CoreLocalAdjustmentsLayer)> duplicateLayersInDestinationVariant = allLayers.Where(l => l.Name == mask.Name)
                        .Select(l => (allLayers.IndexOf(l, true), l)).Where(x => x.Item1 >= 0).OrderBy(x => x.Item1).ToList();
                    // A per-name counter in LayerCopyState picks which duplicates this entry
                    // replaces: with same-named layers at 1, 4 and 6, copy index 0 replaces all
                    // three and copy index 1 replaces those at 4 and 6.
                    int layerCopyIndex = LayerCopyState.GetLayerNameCopyIndex(mask.Name);
                    LayerCopyState.IncrementLayerNameCopyIndex(mask.Name);
                    if (layerCopyIndex < duplicateLayersInDestinationVariant.Count)
                    {
                        var layersToReplace = duplicateLayersInDestinationVariant.Skip(layerCopyIndex).ToList();
                        List<int> insertionIndices = new List<int>();
                        // Uses the source layer index when the copied layer was selected,
                        // otherwise keeps the destination's current selection.
                        int selectedLayerIndex = m_wasSelectedLayer ? m_layerIndex : allLayers.SelectedLayerIndex;
                        foreach (var dupLayerInfo in layersToReplace)
                        {
                            int index = dupLayerInfo.Item1;
                            CoreLocalAdjustmentsLayer dupLayer = dupLayerInfo.Item2;
                            // A fresh layer is built for each replaced duplicate, so replaced
                            // positions never share one layer object.
                            CoreLocalAdjustmentsLayer createdLayer = CreateLayerFromCopiedEntries(argDestinationVariant, mask, argOperation);
                            // Variants below Engine8 accept only layers whose method is Clone; the
                            // throw leaves earlier replacements of this loop in place.
                            if (argDestinationVariant.ProcessingEngine < CoProcessingEngine.Engine8 && createdLayer.Method != CoreCloneMethod.Clone)
                            {
                                throw new ApplicationException("Could not apply local mask", new ApplicationException("Processing engine must be version 8 or later to copy Clone or Heal layers"));
                            }
                            // Add appends at the end, so the new layer is moved back to the
                            // removed duplicate's position to keep the layer order.
                            allLayers.Remove(dupLayer, argDestinationVariant.CoreImage);
                            allLayers.Add(createdLayer, argDestinationVariant.CoreImage);
                            int layerIndex = allLayers.ToList().IndexOf(createdLayer);
                            if (layerIndex != index) { allLayers.Move(layerIndex, index, argDestinationVariant.CoreImage); }
                            insertionIndices.Add(index);
                        }

                        // The selection is restored only if it lies between -1 and the last layer
                        // index.
                        if (selectedLayerIndex >= -1 && selectedLayerIndex < allLayers.Count())
                        {
                            allLayers.SelectedLayerIndex = selectedLayerIndex;
                        }
                        m_insertionIndices = insertionIndices;
                        return;
                    }

                    // When the counter has passed every duplicate, the layer is appended like a
                    // normal paste and only its index is recorded.
                    CoreLocalAdjustmentsLayer addedLayer = CreateLayerFromCopiedEntries(argDestinationVariant, mask, argOperation);
                    if (argDestinationVariant.ProcessingEngine < CoProcessingEngine.Engine8 && addedLayer.Method != CoreCloneMethod.Clone)
                    {
                        throw new ApplicationException("Could not apply local mask", new ApplicationException("Processing engine must be version 8 or later to copy Clone or Heal layers"));
                    }
                    allLayers.Add(addedLayer, argDestinationVariant.CoreImage);
                    m_insertionIndices = new[] { allLayers.ToList().IndexOf(addedLayer) };
                    return;
                }
            }

            CoreLocalAdjustmentsLayer layer = CreateLayerFromCopiedEntries(argDestinationVariant, mask, argOperation);
            // The normal path appends the layer, records its index and selects it when the copied
            // layer was the selected one.
            if (argDestinationVariant != null)
            {
                if (argDestinationVariant.ProcessingEngine < CoProcessingEngine.Engine8 && layer.Method != CoreCloneMethod.Clone)
                {
                    throw new ApplicationException("Could not apply local mask", new ApplicationException("Processing engine must be version 8 or later to copy Clone or Heal layers"));
                }
                ILayerCollection layerCollection = argDestinationVariant.LocalAdjustmentsLayers;
                layerCollection.Add(layer, argDestinationVariant.CoreImage);
                int layerIndex = layerCollection.ToList().IndexOf(layer);
                m_insertionIndices = new[] { layerIndex };
                if (m_wasSelectedLayer)
                {
                    layerCollection.SelectedLayerIndex = layerIndex;
                }
            }
        }

        /// <summary>
        /// Starts from a layer built around the given mask and applies each copied entry to it;
        /// mask entries only contribute their select point because the mask is already in place.
        /// </summary>
        private CoreLocalAdjustmentsLayer CreateLayerFromCopiedEntries(ICoreVariant argDestinationVariant, LocalAdjustmentsMask argMask, AdjustmentsClipboard.PasteOperation argOperation)
        {
            var layer = CoreLocalAdjustmentsLayerFactory.CreateByMask(argMask, argDestinationVariant.UndoManager);
            if (m_copiedLayerEntries == null)
            {
                return layer;
            }
            foreach (var entry in m_copiedLayerEntries)
            {
                if (entry is AdjustmentsClipboardLocalAdjustmentsMaskEntry maskEntry)
                {
                    layer.SetLayerSelectPointNoUndo(maskEntry.SelectPoint);
                }
                else entry.PasteToStyleLayer(argDestinationVariant, layer, argOperation);
            }
            // Set after the entries are applied, so the copied enabled and match-look states are
            // what the layer ends with.
            layer.LayerEnabled = LayerEnabled;
            layer.MatchLook = MatchLook;
            return layer;
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer,
            AdjustmentsClipboard.PasteOperation argOperation)
        {

        }

        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {

        }

        /// <summary>
        /// A mask is supported if any one test passes: a listed generator, a listed parametric
        /// shape, a luma mask, or a constant mask.
        /// </summary>
        private static bool IsSupportedMask(ImgCore.LocalAdjustmentsMaskHandle argHandle, LocalAdjustmentsMask.GeneratedMaskContentsType argGenerator, CoreParametricMaskType argParametricType, ImgCore.IC_MaskType? argMaskType)
        {
            return StyleSupportedGeneratedMaskTypes.Contains(argGenerator) || StyleSupportedParametricMaskTypes.Contains(argParametricType) || argMaskType == ImgCore.IC_MaskType.Luma || MaskBasicOperations.IsMaskConstant(argHandle);
        }

        /// <summary>
        /// Gives the warning shown for this layer, reading the source layer at m_layerIndex; it
        /// needs Copy first and falls back to None when the source is gone, the handle is null or a
        /// mask exception occurs.
        /// </summary>
        public ClipboardCheckBoxWarningType GetMaskWarningTypeToDisplay()
        {
            ICoreVariant sourceVariant = null;
            m_sourceVariant?.TryGetTarget(out sourceVariant);
            if (sourceVariant is null)
            {
                Log.LogLineAndDebugFail("sourceVariant was null in  GetMaskWarningTypeToDisplay Maybe Copy was not called first");
                return ClipboardCheckBoxWarningType.None;
            }
            var coreMask = sourceVariant.LocalAdjustmentsLayers[m_layerIndex].Mask;
            // Repair masks are reported before any other test.
            if (coreMask.IsRepairMask())
            {
                return ClipboardCheckBoxWarningType.RepairLayerNotSupported;
            }
            try
            {
                var mask = coreMask.GetHandle();
                if (mask == null)
                {
                    Log.LogLineAndDebugFail("Mask handle was null when getting warning to display. Mask: " + coreMask.GUID);
                    return ClipboardCheckBoxWarningType.None;
                }
                // With two or more submasks, the first unsupported submask yields
                // CustomMaskNotSupported; a mask with at most one submask is judged as a whole
                // from the layer's own generator and parametric type.
                if (coreMask.Submasks.Count() > 1)
                {
                    foreach (var subMask in coreMask.Submasks)
                    {
                        LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(subMask, "MaskGenerator", out LocalAdjustmentsMask.GeneratedMaskContentsType gen);
                        var parametricType = subMask.GetParametricMaskType();
                        var imageCoreMaskType = subMask.GetImageCoreMaskType();
                        if (!IsSupportedMask(subMask, gen, parametricType, imageCoreMaskType))
                        {
                            return ClipboardCheckBoxWarningType.CustomMaskNotSupported;
                        }
                    }
                }
                else
                {
                    CoreParametricMaskType parametricMaskType = coreMask.GetParametricMaskType();
                    var imageCoreMaskType = mask.GetImageCoreMaskType();
                    if (!IsSupportedMask(mask, coreMask.GeneratedMaskContents, parametricMaskType, imageCoreMaskType))
                    {
                        return ClipboardCheckBoxWarningType.CustomMaskNotSupported;
                    }
                }
            }
            catch (LocalAdjustmentsMaskException e)
            {
                Log.LogExceptionAndDebugFailApplication(e, "Error when trying to get mask info");
                return ClipboardCheckBoxWarningType.None;
            }

            return ClipboardCheckBoxWarningType.None;
        }

        /// <summary>
        /// Reports the generated mask kind of the source layer, and through argHasLuma whether it
        /// holds a luma mask; needs Copy first.
        /// </summary>
        public ClipboardCheckBoxMaskInLayerInfo GetMaskInLayerInfoToDisplay(out bool argHasLuma)
        {
            argHasLuma = false;
            ICoreVariant sourceVariant = null;
            m_sourceVariant?.TryGetTarget(out sourceVariant);
            if (sourceVariant is null)
            {
                Log.LogLineAndDebugFail("sourceVariant was null in  GetMaskInLayerInfoToDisplay Maybe Copy was not called first");
                return ClipboardCheckBoxMaskInLayerInfo.None;
            }
            var coreMask = sourceVariant.LocalAdjustmentsLayers[m_layerIndex].Mask;

            try
            {
                var mask = coreMask.GetHandle();
                if (mask == null)
                {
                    Log.LogLineAndDebugFail("Mask handle was null when getting layer info to display. Mask: " + coreMask.GUID);
                    return ClipboardCheckBoxMaskInLayerInfo.None;
                }
                // argHasLuma is set before the kind is checked, so it can be true while the result
                // is None.
                if (coreMask.HasLumaMask)
                {
                    argHasLuma = true;
                }
                switch (coreMask.GeneratedMaskContents)
                {
                    case LocalAdjustmentsMask.GeneratedMaskContentsType.Subject:
                        return ClipboardCheckBoxMaskInLayerInfo.Subject;
                    case LocalAdjustmentsMask.GeneratedMaskContentsType.Background:
                        return ClipboardCheckBoxMaskInLayerInfo.Background;
                    case LocalAdjustmentsMask.GeneratedMaskContentsType.Skin:
                        return ClipboardCheckBoxMaskInLayerInfo.Skin;
                    default: break;
                }
            }
            catch (LocalAdjustmentsMaskException e)
            {
                Log.LogExceptionAndDebugFailApplication(e, "Error when trying to get mask info");
            }
            return ClipboardCheckBoxMaskInLayerInfo.None;
        }

        /// <summary>
        /// Describes the copied layer for a style: mask descriptors from the mask entry, plus the
        /// checked settings, opacity, name and enabled state in a property set. Returns null when
        /// nothing was copied, no source is given, or no layer sits at m_layerIndex.
        /// </summary>
        public LocalAdjLayerInStyleDescriptor GetAdjustedValuesNoCustomMaskAsLayerDescriptor(ICoreVariant argSourceVariant)
        {
            if (m_copiedLayerEntries == null)
            {
                return null;
            }
            if (argSourceVariant == null)
            {
                Log.LogLineAndDebugFail("Cannot find adjusted layerproperties when no source variant provided");
                return null;
            }

            foreach (CoreLocalAdjustmentsLayer adjustmentsLayer in argSourceVariant.LocalAdjustmentsLayers)
            {
                // The layer is found by its position among the source layers, matching the index
                // captured by Copy.
                if (argSourceVariant.LocalAdjustmentsLayers.IndexOf(adjustmentsLayer, true) != m_layerIndex) continue;

                LocalAdjLayerInStyleDescriptor layerDescriptor = new LocalAdjLayerInStyleDescriptor();
                AdjustmentsClipboardEntryList copiedLayerEntryList =
                    new AdjustmentsClipboardEntryList(argSourceVariant.ProcessingEngine);

                foreach (AdjustmentsClipboardEntry entry in m_copiedLayerEntries)
                {
                    if (entry is AdjustmentsClipboardLocalAdjustmentsMaskEntry maskEntry)
                    {
                        if (maskEntry.HasMask)
                        {
                            layerDescriptor.CoreMaskDescriptors.AddRange(maskEntry.GetMaskDescriptorInfo);
                        }
                        else
                        {
                            Log.LogLineAndDebugFail("Error: copied mask entry somehow does not have a mask! setting Default empty mask descriptor");
                        }
                    }
                    else
                    {
                        copiedLayerEntryList.Add(entry);
                    }
                }
                // Marks entries whose values differ from default for this layer; the filter below
                // then always adds LayerOpacity and Name, checked or not.
                AdjustmentsClipboardEntryListFactory.AssignIsCheckedOnEntriesIfNonDefault(argSourceVariant, adjustmentsLayer, copiedLayerEntryList);
                foreach (AdjustmentsClipboardEntry entry in copiedLayerEntryList.Where(e => e.IsChecked || e.Name == "LayerOpacity" || e.Name == "Name"))
                {
                    entry.PasteToStylePropertySet(layerDescriptor.LocalAdjLayerPropertySet, false);
                }
                // Written directly because the enabled state is a field of this entry, not one of
                // the copied entries.
                layerDescriptor.LocalAdjLayerPropertySet.SetValue("LayerEnabled", adjustmentsLayer.LayerEnabled);
                return layerDescriptor;
            }
            return null;

        }

        /// <summary>
        /// Turns the copied mask entry into a LocalAdjustmentsMask by pasting it into a temporary
        /// property set and reading back its "Mask" value; throws if either step yields no mask.
        /// </summary>
        [NotNull]
        private static LocalAdjustmentsMask GetMaskForPastingFromEntries([NotNull]ICoreVariant argVariant, [NotNull] IEnumerable<AdjustmentsClipboardEntry> argCopiedLayerEntries)
        {
            AdjustmentsClipboardLocalAdjustmentsMaskEntry maskEntry =
                GetMaskEntryForPastingFromEntries(argCopiedLayerEntries);
            if (maskEntry == null || !maskEntry.HasMask)
            {
                throw new InvalidOperationException(
                    "ERROR: Layer missing mask. Cannot paste layer with out a mask");
            }
            PropertySet maskPropertySet = new PropertySet();
            // Always pastes with CopyApply, whatever operation the caller uses.
            maskEntry.PasteToStyleLayer(argVariant, maskPropertySet, AdjustmentsClipboard.PasteOperation.CopyApply);
            if (!maskPropertySet.TryGetValue("Mask", out LocalAdjustmentsMask mask))
            {
                throw new InvalidOperationException(
                    "ERROR: Cannot paste layer with out a mask");
            }
            return mask;
        }

        /// <summary>
        /// Takes the first entry named "Mask"; the result is null if there is none or if that entry
        /// is not a mask entry.
        /// </summary>
        [CanBeNull]
        private static AdjustmentsClipboardLocalAdjustmentsMaskEntry GetMaskEntryForPastingFromEntries([NotNull] IEnumerable<AdjustmentsClipboardEntry> argLayerEntries)
        {
            return argLayerEntries.FirstOrDefault(e => e.Name == "Mask") as
                        AdjustmentsClipboardLocalAdjustmentsMaskEntry;
        }

        /// <summary>
        /// Builds a new luma mask from the mask's handle on the variant's image, at the position of
        /// the layer holding the mask; returns null without a handle, image handle or luma
        /// parameters.
        /// </summary>
        internal static ImgCore.LocalAdjustmentsMaskHandle RecalculateLumaMask(ICoreVariant argVariantToApplyTo, LocalAdjustmentsMask argMask, ImgCore.IC_MaskRangeParametersLuma? argLumaParameters)
        {
            ImgCore.LocalAdjustmentsMaskHandle handle = argMask.GetHandle();
            ImgCore.ImageCoreImageHandle imageCoreImageHandle = argVariantToApplyTo.CoreImage?.Handle?.Handle;
            if (handle is null || imageCoreImageHandle is null) { return null; }
            var layerInsertionIndex = argVariantToApplyTo.LocalAdjustmentsLayers.IndexOf(argMask, false);
            var processSettings = argVariantToApplyTo.GetICProcessSettings();
            if (argVariantToApplyTo != null && argLumaParameters.HasValue)
            {
                // The process settings are passed by reference, so CreateLumaMask receives the
                // variant's current settings.
                ImgCore.LocalAdjustmentsMaskHandle mask = handle.CreateLumaMask(imageCoreImageHandle, argLumaParameters.Value, layerInsertionIndex, ref processSettings);
                // A new GUID gives the recomputed mask its own identity, separate from the mask it
                // was built from.
                LocalAdjustmentsMaskHandleMetadataHelper.SetGuidInfo(mask, Guid.NewGuid());
                return mask;
            }
            return null;
        }

        /// <summary>
        /// Splits a composite mask into its parts and returns true at the first parametric part
        /// that is constant, with argDensity holding that part's density.
        /// </summary>
        private bool HasFilledMask(ImgCore.LocalAdjustmentsMaskHandle argLocalAdjustmentsMaskHandle, out float argDensity)
        {
            argDensity = 0;
            ImgCore.LocalAdjustmentsMaskHandle[] handles;
            ImgCore.ImgCoreDll.IC_MaskCompositeExtract(argLocalAdjustmentsMaskHandle, out handles);
            foreach (var handle in handles)
            {
                ImgCore.IC_MaskType pmctype;
                ImgCore.ImgCoreDll.IC_MaskGetType(handle, out pmctype);
                if (pmctype == ImgCore.IC_MaskType.Parametric)
                {
                    if (MaskBasicOperations.IsMaskConstant(handle, out argDensity))
                    {
                        return true;
                    }
                }
            }
            // Reached when no parametric part is constant; argDensity then holds what the last
            // IsMaskConstant call wrote, or 0 if no part was parametric.
            return false;
            
        }
    }
}
