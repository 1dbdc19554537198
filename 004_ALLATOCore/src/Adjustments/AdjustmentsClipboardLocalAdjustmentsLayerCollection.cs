/*
 * Copies every local adjustments layer of a variant and rebuilds the layers on a paste target. For
 * each layer, Copy builds a full list of clipboard entries and fills it from that layer. It also
 * records the layer's enabled flag and the selected layer index. Paste checks the copied masks
 * against the target image, builds new layers from the non-default entries and replaces the
 * target's layers. After an apply, masks with a luma range are recalculated, except for a Clone
 * paste or a paste back onto the source variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core.LocalAdjustments;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Adjustments
{
    public class AdjustmentsClipboardLocalAdjustmentsLayerCollection : AdjustmentsClipboardEntryWithPostProcessing
    {
        public delegate ImgCore.IC_Result LumaMaskRecalculationFunction(ICoreVariant argVariantToApplyTo, LocalAdjustmentsMask argMask);

        /// <summary>
        /// Held weakly so the clipboard does not keep the source variant alive; it serves only to
        /// detect a paste back onto the same variant.
        /// </summary>
        private WeakReference<ICoreVariant> m_sourceVariant = null;

        /// <summary>
        /// Defaults to RecalculateLumaMask and can be swapped. A null value makes the after-apply
        /// step skip recalculation.
        /// </summary>
        public LumaMaskRecalculationFunction LumaRecalculationFunction { get; set; } = RecalculateLumaMask;

        /// <summary>
        /// One entry list per copied layer. m_mLayersEnabled runs parallel to it index for index,
        /// since Paste reads both with the same counter.
        /// </summary>
        private readonly List<AdjustmentsClipboardEntryList> m_copiedLayers = new List<AdjustmentsClipboardEntryList>();
        private readonly List<bool> m_mLayersEnabled = new List<bool>();
        private readonly bool m_preventLocalFilesManipulation;
        private readonly IColorProfileLibrary m_colorProfileLibrary;
        /// <summary>
        /// Stays -1 until a variant copy runs.
        /// </summary>
        private int m_selectedLayerIndex = -1;

        public AdjustmentsClipboardLocalAdjustmentsLayerCollection(bool argPreventLocalFilesManipulation, IColorProfileLibrary argColorProfileLibrary) : base("LocalAdjustmentsLayers")
        {
            m_preventLocalFilesManipulation = argPreventLocalFilesManipulation;
            m_colorProfileLibrary = argColorProfileLibrary;
        }

        public override IEnumerable<string> AffectedProperties
        {
            get
            {
                return new[] { "LocalAdjustmentsLayers" };
            }
        }

        public override void Copy(ICoreVariant argV)
        {
            m_sourceVariant = new WeakReference<ICoreVariant>(argV);
            LocalAdjustmentsLayerCollection localAdjustmentsLayers = argV.LocalAdjustmentsLayers;
            // A missing or empty layer collection makes the whole entry default.
            IsDefaultValue = (localAdjustmentsLayers == null || localAdjustmentsLayers.Count == 0);

            if (localAdjustmentsLayers == null)
                return;

            foreach (CoreLocalAdjustmentsLayer givenPropertySets in localAdjustmentsLayers)
            {
                // Each layer gets its own entry list built for the variant's processing engine, or
                // for the engine translated from ICPE_V12 when that is null.
                AdjustmentsClipboardEntryList adjustmentsClipboardEntryList = new AdjustmentsClipboardEntryList((argV?.ProcessingEngine) ?? VariantEnumTranslationUtils.TranslateICProcEngineToAppProcEngine(ALLATO.Common.ImageCore.ProcessingEngine.ICPE_V12));
                AdjustmentsClipboard.MakeListOfClipboardEntries(adjustmentsClipboardEntryList, false, false, m_preventLocalFilesManipulation, m_colorProfileLibrary);

                foreach (AdjustmentsClipboardEntry clipboardEntry in adjustmentsClipboardEntryList)
                {
                    // Each entry reads its value from the layer as a property set, with the
                    // variant passed as context.
                    clipboardEntry.Copy(argV, givenPropertySets);
                }
                m_copiedLayers.Add(adjustmentsClipboardEntryList);
                m_mLayersEnabled.Add(givenPropertySets.LayerEnabled);
            }
            m_selectedLayerIndex = localAdjustmentsLayers.SelectedLayerIndex;
        }

        /// <summary>
        /// Layers are copied only from a whole variant, so this overload and the two style pastes
        /// below do nothing.
        /// </summary>
        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {
        }

        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
        }

        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        {
            // Validation runs before any layer is built or cleared, so an incompatible mask throws
            // while the target's current layers are still intact.
            var variantResult = argV?.CoreImage?.Handle;
            if (variantResult != null)
            {
                foreach (AdjustmentsClipboardEntryList clipboardEntries in m_copiedLayers)
                {
                    if (clipboardEntries.Contains("LocalAdjustmentsMask"))
                    {
                        if (clipboardEntries["LocalAdjustmentsMask"] is AdjustmentsClipboardLocalAdjustmentsMaskEntry maskedEntity && maskedEntity?.CopiedMaskHandle != null &&
                            ImgCore.ImgCoreDll.IC_MaskMatch(variantResult.Handle, maskedEntity.CopiedMaskHandle) < 1)
                        {
                            var innerException = new Exception("Description: The mask is incompatible with the variant" + Environment.NewLine + "File: " + argV.CoreImage.FullpathFilename);
                            throw new Exception("Could not apply local mask", innerException);
                        }
                    }
                }
            }

            List<CoreLocalAdjustmentsLayer> coreLocalAdjustmentsLayers = new List<CoreLocalAdjustmentsLayer>();

            int layerIndex = 0;
            foreach (AdjustmentsClipboardEntryList entryList in m_copiedLayers)
            {
                CoreLocalAdjustmentsLayer singleLayer = new CoreLocalAdjustmentsLayer();
                // Default entries are skipped so only values present on the source layer are set.
                foreach (AdjustmentsClipboardEntry setting in from setting in entryList
                                                              where !setting.IsDefaultValue
                                                              select setting)
                {
                    // Without a variant, entries write their plain style data. With one, they can
                    // adapt to the target, as the film curve entry does for its product.
                    if (argV == null)
                        setting.PasteToStylePropertySet(singleLayer, false);
                    else
                        setting.PasteToStyleLayer(argV, singleLayer, argOperation);
                }

                // LayerEnabled property cannot be copied via clipboard entry
                // so do it manually
                singleLayer.LayerEnabled = m_mLayersEnabled.ElementAt(layerIndex++);

                coreLocalAdjustmentsLayers.Add(singleLayer);
            }

            if (argV != null)
            {
                var currentLayers = argV.LocalAdjustmentsLayers;
                if(currentLayers is null)
                {
                    currentLayers = new LocalAdjustmentsLayerCollection();
                    argV.LocalAdjustmentsLayers = currentLayers;
                }
                else
                    currentLayers.Clear(argV.CoreImage);

                bool wasCloningOrHealLayers = false;
                foreach (CoreLocalAdjustmentsLayer coreLocalAdjustmentsLayer in coreLocalAdjustmentsLayers)
                {
                    // On engines below 800, layers whose Method is non-zero are dropped and the
                    // rest are still added. The exception comes after the loop, so the supported
                    // layers stay on the target.
                    if ((int)argV.ProcessingEngine < 800 && coreLocalAdjustmentsLayer.Method != 0)
                        wasCloningOrHealLayers = true;
                    else
                        currentLayers.Add(coreLocalAdjustmentsLayer, argV.CoreImage);
                }
                
                // The copied selected index is restored only when no layer was dropped, since
                // dropping changes which layer each position refers to.
                if (!wasCloningOrHealLayers)
                    currentLayers.SelectedLayerIndex = m_selectedLayerIndex;

                if (wasCloningOrHealLayers)
                {
                    ApplicationException ex = new ApplicationException("Processing engine must be version 8 or later to copy Clone or Heal layers");
                    throw new ApplicationException("Could not apply local mask", ex);
                }
            }
        }

        public override void GetVariantStatusBeforeApply(ICoreVariant argDestVar) { }

        public override void NormalizeVariantStatusAfterApply(ICoreVariant argVariantToApplyTo, AdjustmentsClipboard.PasteOperation argOperation)
        {
            // Note, that we don't do that for Clone. In this case all local layers are already calculated and we don't need to change them
            if(argOperation == AdjustmentsClipboard.PasteOperation.Clone)
                return;

            // If we call paste to the same variant from which we copy, we don't want to re-new it, because it will mostly destroy previouse calculations
            ICoreVariant sourceVariant = null;
            if(m_sourceVariant != null)        
                m_sourceVariant.TryGetTarget(out sourceVariant);

            if(ReferenceEquals(sourceVariant, argVariantToApplyTo))
                return;

            // A variant without layers iterates an empty collection, so nothing is recalculated.
            LocalAdjustmentsLayerCollection layers = argVariantToApplyTo.LocalAdjustmentsLayers ?? new LocalAdjustmentsLayerCollection();
            foreach(CoreLocalAdjustmentsLayer layer in layers)
            {
                LumaRecalculationFunction?.Invoke(argVariantToApplyTo, layer?.Mask);
            }
        }

        public static ImgCore.IC_Result RecalculateLumaMask(ICoreVariant argVariantToApplyTo, [CanBeNull] LocalAdjustmentsMask argMask)
        {
            // A null mask or a mask with no luma range returns resOK without touching the image.
            var lumaMaskRange = argMask?.TryGetLumaRange();
            if (!lumaMaskRange.HasValue)
                return ImgCore.IC_Result.resOK;

            var processSettings = argVariantToApplyTo.GetICProcessSettings();

            // Passes the image handle, the luma range, the index the layer collection reports for
            // the mask, and the variant's process settings by reference.
            return argMask.CreateAndApplyLumaMask(
                argVariantToApplyTo?.CoreImage?.Handle?.Handle,
                lumaMaskRange.Value, argVariantToApplyTo.LocalAdjustmentsLayers.IndexOf(argMask),
                ref processSettings
            );
        }
    }
}
