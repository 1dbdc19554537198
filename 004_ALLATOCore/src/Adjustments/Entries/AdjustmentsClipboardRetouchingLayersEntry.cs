/*
 * Captures retouching settings from a source variant and pastes them onto another variant, either
 * directly or by rebuilding face layers and masks. Copy walks the source's face layers and stores,
 * for each face, one LayerValues per CopyDetails group, plus the variant-level retouching values
 * and two "nothing copied" flags. PasteToPropertySet then takes one of three routes. It clones
 * values and masks directly when there is no retouching manager, the operation is Clone, or the
 * destination shows the source's image. Otherwise it either applies values at once and
 * recalculates masks with a mask creator, or applies provisional values and schedules the full
 * apply for later. A static lock and a per-variant flag coordinate layer changes between the
 * synchronous steps and the scheduled callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.Retouching;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper;
using GARTARO.ModelCoreWrapper;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Adjustments.Entries
{
    public class AdjustmentsClipboardRetouchingLayersEntry : AdjustmentsClipboardEntry
    {
        /// <summary>
        /// One group of properties to copy. A null MaskType means the group carries no mask, so
        /// Copy stores no mask or crop for it, and paste may build a stray-hair map for it instead
        /// of recalculating masks.
        /// </summary>
        public readonly record struct CopyDetails(ImgCore.IC_RetouchingMaskType? MaskType, string[] PropertyNames)
        {
            public ImgCore.IC_RetouchingMaskType? MaskType { get; init; } = MaskType;

            public string[] PropertyNames { get; init; } = PropertyNames;
        }

        /// <summary>
        /// Snapshot of one face layer for one CopyDetails group. Mask and MaskCrop are null when
        /// the group has no MaskType or when the source layer returns none for that type.
        /// </summary>
        public readonly record struct LayerValues(
            IReadOnlyPropertySet Values,
            ImmutableLocalAdjustmentsMask? Mask,
            RectangleF? MaskCrop,
            McRetouchingFace Face,
            ImgCore.IC_RetouchingMaskType? MaskType)
        {
            public IReadOnlyPropertySet Values { get; init; } = Values;

            public ImmutableLocalAdjustmentsMask? Mask { get; init; } = Mask;

            public RectangleF? MaskCrop { get; init; } = MaskCrop;

            public McRetouchingFace Face { get; init; } = Face;

            public ImgCore.IC_RetouchingMaskType? MaskType { get; init; } = MaskType;
        }

        /// <summary>
        /// Bundles the inputs RecalculateFaceMasks needs, so the deferred and immediate paste paths
        /// can pass them in one value.
        /// </summary>
        public readonly record struct MaskRecalculationInfo(
            ICoreVariant Variant,
            RetouchingMaskCreator MaskCreator,
            RetouchingManager RetouchingManager,
            ImgCore.IC_RetouchingMaskType MaskType);

        /// <summary>
        /// Static per-variant flag shared by all entries. The table holds its keys weakly, so an
        /// entry disappears with its variant. The first deferred callback for a variant sets the
        /// flag, clears that variant's layers and takes a fresh mask creator. Later callbacks for
        /// the same variant keep the layers and reuse the existing creator.
        /// </summary>
        private static readonly ConditionalWeakTable<ICoreVariant, StrongBox<bool>>
            s_deferredLayerReplacementDone = new();

        /// <summary>
        /// Serializes adding, removing and setting retouching layers between the synchronous part
        /// of a deferred paste and the scheduled callbacks.
        /// </summary>
        private static readonly object s_retouchingLayerModificationLock = new();

        /// <summary>
        /// Not readonly because RemoveEyeBrighteningLeftRightAmounts replaces it with narrowed
        /// groups.
        /// </summary>
        private CopyDetails[] m_whatToCopy;

        private readonly MaskRegenerationManagers m_maskRegenerationManagers;

        /// <summary>
        /// Held weakly so the clipboard does not keep the source variant alive. Once the target has
        /// been collected, IsSameImageAsSource compares the destination image against null.
        /// </summary>
        private WeakReference<ICoreVariant>? m_sourceVariant;

        /// <summary>
        /// Only consulted on the regenerating route, and only when the destination is also an
        /// IVariant.
        /// </summary>
        public bool DeferRetouchingPaste { get; set; }

        /// <summary>
        /// Flattens every group's names, so a property listed in two groups appears twice.
        /// </summary>
        public override IEnumerable<string> AffectedProperties =>
            m_whatToCopy.SelectMany(c => c.PropertyNames);

        /// <summary>
        /// Variant-level values. Every assignment creates a new PropertySet, and
        /// RemoveEyeBrighteningLeftRightAmounts relies on that when it casts this field.
        /// </summary>
        private IReadOnlyPropertySet m_variantRetouchValues =
            new PropertySet();

        /// <summary>
        /// The outer index is the face, in the order GetFaceLayers yields the source layers. The
        /// inner index follows m_whatToCopy. ApplyLayers pairs the outer index with the mask
        /// creator's face order.
        /// </summary>
        private ImmutableArray<ImmutableArray<LayerValues>> m_layerValuesOrderedByFaceX =
            [];

        public AdjustmentsClipboardRetouchingLayersEntry(
            string argName,
            CopyDetails[] argWhatToCopy,
            MaskRegenerationManagers argMaskRegenerationManagers)
            : base(argName)
        {
            m_whatToCopy = argWhatToCopy;
            m_maskRegenerationManagers = argMaskRegenerationManagers;
        }


        /// <summary>
        /// Rebuilds every stored snapshot from argV. It replaces the layer values, the variant
        /// values and both default flags.
        /// </summary>
        public override void Copy(ICoreVariant argV)
        {
            m_sourceVariant = new WeakReference<ICoreVariant>(argV);
            var layerValueLists = new List<List<LayerValues>>();
            // Only layers with a Face are visited, which is what makes the Face!.Value below safe.
            foreach (var face in GetFaceLayers(argV))
            {
                var layerValues = new List<LayerValues>();
                foreach (var copyDetails in m_whatToCopy)
                {
                    var type = copyDetails.MaskType;
                    layerValues.Add(new LayerValues(
                        face.GetValues(copyDetails.PropertyNames),
                        type.HasValue ? face.GetMaskWithType(type.Value)?.CloneAsImmutable() : null,
                        type.HasValue ? face.GetMaskCropWithType(type.Value) : null,
                        face.Face!.Value,
                        type));
                }
                layerValueLists.Add(layerValues);
            }
            m_layerValuesOrderedByFaceX = layerValueLists
                .Select(inner => inner.ToImmutableArray())
                .ToImmutableArray();

            // isDefaultValue ends true only if no variant setting and no layer value was found.
            // isVariantDefaultValue covers the variant settings alone.
            bool isDefaultValue = true;
            bool isVariantDefaultValue = true;

            var variantRetouchValues = new PropertySet();
            foreach (var copyDetails in m_whatToCopy)
            {
                // The flag is cumulative. Example: with groups A then B, if A has a property in
                // Settings the flag turns false after A, so B's properties are also read through
                // GetValueUntyped even when Settings does not contain them. Groups processed
                // before any hit copy nothing at variant level.
                isVariantDefaultValue &= !copyDetails.PropertyNames.Any(property => argV.Settings.Contains(property));

                isDefaultValue &= isVariantDefaultValue;

                foreach (var property in copyDetails.PropertyNames)
                {
                    if (!isVariantDefaultValue)
                    {
                        // Skin-tone chroma values are copied only when explicitly present in
                        // Settings.
                        if ((property == nameof(ICoreRetouchingLayer.AllSkinToneUniformityChroma) || property == nameof(ICoreRetouchingLayer.AllSkinToneUniformityChromaDefault)) &&
                            !argV.Settings.Contains(property))
                        {
                            // we do not need to copy defaults
                            continue;
                        }

                        object? value = argV.Settings.GetValueUntyped(property);
                        // Null results are left out of the set, so paste will not write them.
                        if (value != null)
                        {
                            variantRetouchValues.SetValue(property, value);
                        }
                    }

                    // Every face layer is checked for every property name. A layer that lacks the
                    // property must report NoValue or null to keep the entry default.
                    foreach (var faceLayerValues in m_layerValuesOrderedByFaceX)
                    {
                        foreach (var layerValues in faceLayerValues)
                        {
                            isDefaultValue &= IsNoValueOrNull(layerValues.Values.GetValue<object>(property));
                        }
                    }
                }
            }

            IsDefaultValue = isDefaultValue;
            IsVariantDefaultValue = isVariantDefaultValue;
            m_variantRetouchValues = variantRetouchValues;
        }

        /// <summary>
        /// Treats the PropertySet.NoValue sentinel and null alike. NoValue is compared by
        /// reference.
        /// </summary>
        private bool IsNoValueOrNull(object? argValue) => argValue == PropertySet.NoValue || argValue == null;

        /// <summary>
        /// When argV is given, only the source reference changes, and the previously copied values
        /// and flags stay as they were. When argV is null, the variant-level values and
        /// IsDefaultValue come from argPs, while face layers and IsVariantDefaultValue are left
        /// untouched.
        /// </summary>
        public override void Copy(ICoreVariant? argV, IReadOnlyPropertySet argPs)
        {
            bool isDefaultValue = true;
            if (argV != null)
            {
                m_sourceVariant = new WeakReference<ICoreVariant>(argV);
            }
            else
            {
                var variantRetouchValues = new PropertySet();
                foreach (CopyDetails copyDetails in m_whatToCopy)
                {
                    var values = argPs.GetValues(copyDetails.PropertyNames);

                    foreach (var property in copyDetails.PropertyNames)
                    {
                        object? value = null;
                        // A property counts as set only when the set contains it and its value is
                        // non-null. A missing values set counts as all-default.
                        var isNotDefaultValue = values != null && values.TryGetValue(property, out value) && value != null;
                        if (isNotDefaultValue)
                        {
                            variantRetouchValues.SetValue(property, value);
                        }
                        isDefaultValue &= !isNotDefaultValue;
                    }
                }

                m_variantRetouchValues = variantRetouchValues;
                IsDefaultValue = isDefaultValue;
            }
        }

        /// <summary>
        /// The variant itself receives the variant-level values.
        /// </summary>
        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        {
            PasteToPropertySet(argV, argV, argOperation);
        }

        /// <summary>
        /// Faces are matched by position, and extra entries on either side are ignored. Example: 3
        /// copied faces and 2 faces from the mask creator means only copied faces 0 and 1 are
        /// applied.
        /// </summary>
        private void ApplyLayers(
            RetouchingMaskCreator argMaskCreator,
            ICoreVariant argVariant,
            ImmutableArray<ImmutableArray<LayerValues>> argLayerValuesOrderedByFaceX)
        {
            var orderedFaces = CreateOrderedListOfFaces(argVariant, argMaskCreator);

            for (var faceIndex = 0; faceIndex < Math.Min(orderedFaces.Length, argLayerValuesOrderedByFaceX.Length); faceIndex++)
            {
                foreach (var layerValues in argLayerValuesOrderedByFaceX[faceIndex])
                {
                    // The layer is looked up by the destination face's bounding box, not the
                    // copied face's, so it works across images.
                    var retouchingLayer = argVariant.RetouchingLayers.GetRetouchingLayerForFace(orderedFaces[faceIndex].BoundingBox);

                    if (retouchingLayer == null)
                    {
                        Log.LogLineAndDebugFail(
                            $"ApplyLayers: could not find retouching layer for face {faceIndex} on '{argVariant.CoreImage.FileName}'. " +
                            $"Destination faces: {orderedFaces.Length}, Layers: {argVariant.RetouchingLayers.Count()}");
                        continue;
                    }

                    // On a different image the skin-tone chroma default is dropped before values
                    // are set.
                    retouchingLayer.SetValues(IsSameImageAsSource(argVariant)
                        ? layerValues.Values
                        : RemoveValuesForRecalculation(layerValues.Values));
                }
            }
        }

        /// <summary>
        /// Returns a new set and leaves argValues unchanged, so the stored snapshots can be pasted
        /// again.
        /// </summary>
        private static IReadOnlyPropertySet RemoveValuesForRecalculation(IReadOnlyPropertySet argValues)
        {
            string[] propertiesToRemove =
            [
                nameof(ICoreRetouchingLayer.AllSkinToneUniformityChromaDefault)
            ];

            var valuesToBePasted = new PropertySet();
            valuesToBePasted.SetValues(argValues);
            foreach (string property in propertiesToRemove)
            {
                valuesToBePasted.UnsetValue(property);
            }

            return valuesToBePasted;
        }

        /// <summary>
        /// For each face the mask creator reports, resolves the effective mask type against that
        /// face's layer, which may be null, and creates and assigns the mask. An error code throws,
        /// which stops the remaining faces.
        /// </summary>
        public static void RecalculateFaceMasks(MaskRecalculationInfo argRecalculationInfo)
        {
            foreach (var face in argRecalculationInfo.MaskCreator.EnumerateFaces())
            {
                var retouchingLayer = argRecalculationInfo.Variant.RetouchingLayers.GetRetouchingLayerForFace(face.BoundingBox);
                var effectiveMaskType = argRecalculationInfo.RetouchingManager.GetEffectiveMaskTypeForPropertySet(argRecalculationInfo.Variant, argRecalculationInfo.MaskType, retouchingLayer);

                IcException.ThrowOnError(
                    argRecalculationInfo.RetouchingManager.CreateMaskAndAssign(face, argRecalculationInfo.MaskCreator, effectiveMaskType),
                    "CreateMaskAndAssign",
                    "ERROR: Couldn't create mask on image " + argRecalculationInfo.Variant.CoreImage.FileName + " - assign failed");
            }
        }

        /// <summary>
        /// Set only by Copy(ICoreVariant). The property-set overload leaves it as it was.
        /// </summary>
        public bool IsVariantDefaultValue { get; private set; }

        /// <summary>
        /// Matches destination layers by the copied face's bounding box, so it only suits
        /// destinations that already have layers at the same boxes. A missing layer throws. A mask
        /// is assigned only when the mask, the crop and the mask type are all present.
        /// </summary>
        private void CloneFaceLayers(
            ICoreVariant argV,
            bool argCopyMasks = true,
            bool argReportAnalytics = true)
        {
            foreach (var layerValues in m_layerValuesOrderedByFaceX)
            {
                foreach (var retouchingLayerInfo in layerValues)
                {
                    var destinationLayer = argV.RetouchingLayers.GetRetouchingLayerForFace(retouchingLayerInfo.Face.BoundingBox);

                    if (destinationLayer == null)
                    {
                        throw new InvalidOperationException("ERROR: Couldn't create retouching layer on " + argV.CoreImage.FileName);
                    }

                    if (argCopyMasks)
                    {
                        var maskHandle = retouchingLayerInfo.Mask?.GetHandle();
                        var cropRectF = retouchingLayerInfo.MaskCrop;
                        if (maskHandle != null && cropRectF.HasValue)
                        {
                            if (retouchingLayerInfo.MaskType.HasValue)
                            {
                                destinationLayer.AssignMask(retouchingLayerInfo.MaskType.Value, maskHandle, cropRectF.Value, argReportAnalytics);
                            }
                        }
                    }

                    var valuesToBePasted = IsSameImageAsSource(argV)
                        ? retouchingLayerInfo.Values
                        : RemoveValuesForRecalculation(retouchingLayerInfo.Values);

                    destinationLayer.SetValues(valuesToBePasted);
                }
            }
        }

        /// <summary>
        /// Compares image objects with ==, which for reference types is reference equality unless
        /// the type defines its own operator.
        /// </summary>
        private bool IsSameImageAsSource(ICoreVariant argDestinationVariant)
        {
            ICoreVariant? source = null;
            m_sourceVariant?.TryGetTarget(out source);
            return source?.CoreImage == argDestinationVariant.CoreImage;
        }

        public override void PasteToStyleLayer(ICoreVariant argV, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
            PasteToPropertySet(argV, argTargetLayer, argOperation);
        }

        /// <summary>
        /// Pastes onto the source variant itself, so IsSameImageAsSource is true and the clone
        /// route is taken. Without a live source it does nothing.
        /// </summary>
        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
            ICoreVariant? source = null;
            m_sourceVariant?.TryGetTarget(out source);
            if (source == null) return;

            PasteToPropertySet(source, argTargetLayer, AdjustmentsClipboard.PasteOperation.CopyApply, argReportAnalytics: false);
        }

        /// <summary>
        /// Shared by every paste entry point. argVariantToPasteTo supplies the layers and images,
        /// while argTargetPropertySet receives the variant-level values.
        /// </summary>
        private void PasteToPropertySet(
            ICoreVariant argVariantToPasteTo,
            IPropertySet argTargetPropertySet,
            AdjustmentsClipboard.PasteOperation argPasteOperation,
            bool argReportAnalytics = true)
        {
            // Nothing is done when neither variant-level values nor any face layer values were
            // captured.
            if (m_variantRetouchValues.IsEmpty)
            {
                if (m_layerValuesOrderedByFaceX.All(l => l.All(v => v.Values.IsEmpty)))
                {
                    return;
                }
            }

            // Clone route: values and masks are copied as they are, with no mask regeneration.
            if ((m_maskRegenerationManagers?.RetouchingManager == null)
                || (argPasteOperation == AdjustmentsClipboard.PasteOperation.Clone)
                || this.IsSameImageAsSource(argVariantToPasteTo))
            {
                // Layers are created only when the destination has none at all, one per face with
                // values. Setting Face lets CloneFaceLayers find each layer by bounding box.
                if (!argVariantToPasteTo.RetouchingLayers.Any())
                {
                    foreach (var faceValues in m_layerValuesOrderedByFaceX)
                    {
                        if (faceValues.Length == 0)
                        {
                            continue;
                        }
                        var layer = argVariantToPasteTo.RetouchingLayers.AddNew(argVariantToPasteTo);
                        var eyeFace = faceValues[0].Face;
                        layer.Face = eyeFace;
                    }
                }

                argTargetPropertySet.SetValues(m_variantRetouchValues);
                CloneFaceLayers(argVariantToPasteTo, argReportAnalytics: argReportAnalytics);
            }
            else
            {
                // Deferred route: provisional values are written now, and masks and final values
                // are applied later through the retouching manager's schedule.
                if (this.DeferRetouchingPaste && argVariantToPasteTo is IVariant documentVariant)
                {
                    // Waits for pending fast tasks first, so this paste's layer changes do not
                    // interleave with them.
                    m_maskRegenerationManagers.RetouchingManager.WaitForFastTasksToComplete(argVariantToPasteTo);

                    lock (s_retouchingLayerModificationLock)
                    {
                        foreach (var faceValues in m_layerValuesOrderedByFaceX)
                        {
                            // Adds layers only for faces the destination does not already cover.
                            if (faceValues.Length == 0 ||
                                argVariantToPasteTo.RetouchingLayers.GetRetouchingLayerForFace(faceValues[0].Face.BoundingBox) != null)
                            {
                                continue;
                            }
                            var layer = argVariantToPasteTo.RetouchingLayers.AddNew(argVariantToPasteTo);
                            var eyeFace = faceValues[0].Face;
                            layer.Face = eyeFace;
                        }
                        argTargetPropertySet.SetValues(RemoveValuesForRecalculation(m_variantRetouchValues));
                        // Masks are skipped here because on another image they are recalculated in
                        // the scheduled callback.
                        CloneFaceLayers(argVariantToPasteTo, argCopyMasks: false);
                    }

                    // Locals capture the current snapshot references, so reassigning the fields
                    // later does not change what the callback applies.
                    var deferredLayerValues = m_layerValuesOrderedByFaceX;
                    var deferredCopyDetails = m_whatToCopy;
                    var retouchingManager = m_maskRegenerationManagers.RetouchingManager;

                    retouchingManager.ScheduleRetouchingPasteWhenProxyIsReady(() =>
                    {   
                        // The weak table creates the box on first access, with Value false.
                        var doneBox = s_deferredLayerReplacementDone.GetOrCreateValue(documentVariant);

                        RetouchingMaskCreator? maskCreator;
                        if (!doneBox.Value)
                        {
                            doneBox.Value = true;

                            lock (s_retouchingLayerModificationLock)
                            {
                                // Removes every existing layer without undo before a fresh mask
                                // creator rebuilds them.
                                while (documentVariant.RetouchingLayers.Any())
                                {
                                    documentVariant.RetouchingLayers.RemoveAtNoUndo(0);
                                }
                            }

                            maskCreator = retouchingManager.GetFreshMaskCreator(documentVariant);
                        }
                        else
                        {
                            maskCreator = retouchingManager.GetMaskCreator(documentVariant);
                        }
                        
                        // The deferred paste is abandoned with a log entry, leaving the
                        // provisional values from the synchronous step in place.
                        if (maskCreator == null)
                        {
                            Log.LogLineAndDebugFail(Log.TraceLevel.SERIOUS_CONTINUABLE,
                                Log.TraceTag.RETOUCH,
                                $"Deferred retouching paste skipped: {nameof(RetouchingManager.GetMaskCreator)} returned null for image '{documentVariant.CoreImage.FileName}'");
                            return;
                        }

                        lock (s_retouchingLayerModificationLock)
                        {
                            // The mask creator's layers must exist before ApplyLayers looks them
                            // up by face bounding box.
                            maskCreator.CreateLayersIfNeeded();
                            ApplyLayers(maskCreator, documentVariant, deferredLayerValues);
                        }
                        
                        // Groups without a mask type only trigger the stray-hair map check, and
                        // groups with one get their masks recalculated for every face.
                        foreach (var (maskType, properties) in deferredCopyDetails)
                        {
                            if (!maskType.HasValue)
                            {
                                if (properties.Contains(nameof(ICoreRetouchingLayer.StrayHairRemovalInnerAmount)) ||
                                    properties.Contains(nameof(ICoreRetouchingLayer.StrayHairRemovalOuterAmount)))
                                {
                                    CreateStrayHairMapIfNeeded(documentVariant);
                                }
                            }
                            else
                            {
                                RecalculateFaceMasks(new MaskRecalculationInfo(documentVariant, maskCreator, retouchingManager, maskType.Value));
                            }
                        }
                    }, argVariantToPasteTo);
                }
                else
                {
                    // Immediate route. The order matters: layers are created, values set, then
                    // masks recalculated against those layers.
                    var maskCreator = m_maskRegenerationManagers.RetouchingManager.GetMaskCreator(argVariantToPasteTo);

                    if (maskCreator == null)
                    {
                        // Unlike the deferred path, a missing mask creator throws here.
                        throw new InvalidOperationException("ERROR: Couldn't create mask on image " + argVariantToPasteTo.CoreImage.FileName + " - no mask creator");
                    }
                    
                    maskCreator.CreateLayersIfNeeded();

                    argTargetPropertySet.SetValues(RemoveValuesForRecalculation(m_variantRetouchValues));

                    ApplyLayers(maskCreator, argVariantToPasteTo, m_layerValuesOrderedByFaceX);

                    foreach (var (maskType, properties) in m_whatToCopy)
                    {
                        if (!maskType.HasValue)
                        {
                            if (properties.Contains(nameof(ICoreRetouchingLayer.StrayHairRemovalInnerAmount)) ||
                                properties.Contains(nameof(ICoreRetouchingLayer.StrayHairRemovalOuterAmount)))
                            {
                                CreateStrayHairMapIfNeeded(argVariantToPasteTo);
                            }
                        }
                        else
                        {
                            RecalculateFaceMasks(new MaskRecalculationInfo(argVariantToPasteTo, maskCreator, m_maskRegenerationManagers.RetouchingManager, maskType.Value));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requests the map only if a stray-hair amount is non-zero at variant level or on any
        /// copied face layer. Example: variant inner 0 with outer absent, and one face with outer
        /// 0.5, gives true.
        /// </summary>
        private void CreateStrayHairMapIfNeeded(ICoreVariant argVariantToPasteTo)
        {
            bool variantHasStrayHair = m_variantRetouchValues.TryGetValue(nameof(ICoreRetouchingLayer.StrayHairRemovalInnerAmount), out float variantStrayHairInnerRemovalAmount) && variantStrayHairInnerRemovalAmount != 0 ||
                                       m_variantRetouchValues.TryGetValue(nameof(ICoreRetouchingLayer.StrayHairRemovalOuterAmount), out float variantStrayHairOuterRemovalAmount) && variantStrayHairOuterRemovalAmount != 0;

            bool copyingStrayHairProperties = variantHasStrayHair;

            if (!variantHasStrayHair)
            {
                bool layersHaveStrayHair = m_layerValuesOrderedByFaceX.Any(layerList => layerList.Any(layer =>
                    (layer.Values.TryGetValue(nameof(ICoreRetouchingLayer.StrayHairRemovalInnerAmount), out float layerStrayHairInnerRemovalAmount) && layerStrayHairInnerRemovalAmount != 0) ||
                    (layer.Values.TryGetValue(nameof(ICoreRetouchingLayer.StrayHairRemovalOuterAmount), out float layerStrayHairOuterRemovalAmount) && layerStrayHairOuterRemovalAmount != 0)));

                copyingStrayHairProperties = copyingStrayHairProperties || layersHaveStrayHair;
            }

            if (copyingStrayHairProperties)
            {
                // Null-conditional calls make this a no-op when no retouching manager is
                // configured.
                m_maskRegenerationManagers?.RetouchingManager?.CreateStrayHairMapIfNeeded(argVariantToPasteTo);
            }
        }

        /// <summary>
        /// Layers without a Face are excluded, since they cannot be matched by bounding box.
        /// </summary>
        private static IEnumerable<ICoreRetouchingLayer> GetFaceLayers(ICoreVariant argV)
        {
            return argV.RetouchingLayers.Where(l => l.Face.HasValue);
        }

        /// <summary>
        /// Returns an empty array when no mask creator is given, which makes ApplyLayers apply
        /// nothing.
        /// </summary>
        private static McRetouchingFace[] CreateOrderedListOfFaces(ICoreVariant argV, RetouchingMaskCreator? argMaskCreator)
        {
            var orderedFaces = argMaskCreator?.EnumerateFaces().ToArray();
            orderedFaces ??= [];
            return orderedFaces;
        }

        /// <summary>
        /// Drops the four per-eye brightening amounts from the groups, from every stored face
        /// snapshot and from the variant-level values.
        /// </summary>
        public void RemoveEyeBrighteningLeftRightAmounts()
        {
            string[] eyeBrighteningPropertiesToRemove =
            [
                nameof(ICoreRetouchingLayer.EyeBrightLeftIrisAmount),
                nameof(ICoreRetouchingLayer.EyeBrightLeftScleraAmount),
                nameof(ICoreRetouchingLayer.EyeBrightRightIrisAmount),
                nameof(ICoreRetouchingLayer.EyeBrightRightScleraAmount),
            ];

            m_whatToCopy = m_whatToCopy
                .Select(copyDetails => new CopyDetails(
                    copyDetails.MaskType,
                    copyDetails.PropertyNames.Where(p => !eyeBrighteningPropertiesToRemove.Contains(p)).ToArray()))
                .ToArray();

            foreach (var layerValues in m_layerValuesOrderedByFaceX)
            {
                foreach (var layerValue in layerValues)
                {
                    // The cast throws InvalidCastException if a layer's Values is not a
                    // PropertySet.
                    var propertySet = (PropertySet) layerValue.Values;
                    foreach (var property in eyeBrighteningPropertiesToRemove)
                    {
                        propertySet.UnsetValue(property);
                    }
                }
            }

            var topLevelPropertySet = (PropertySet) m_variantRetouchValues;
            foreach (var property in eyeBrighteningPropertiesToRemove)
            {
                topLevelPropertySet.UnsetValue(property);
            }

            // IsChecked reflects only the variant-level values that remain, not the face layer
            // values.
            IsChecked = m_variantRetouchValues.GetSetKeys().Any();
        }
    }
}
