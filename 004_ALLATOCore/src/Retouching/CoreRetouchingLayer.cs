/*
 * Stores one face's retouching settings for an image variant: slider amounts, skin-tone values,
 * the face record and, for each retouching mask type, a mask object, its GUID and a crop
 * rectangle, all kept as named entries in an undo-aware property set backed by a
 * McRetouchingLayerWrapper. Once the layer has a parent variant and its face is found among that
 * variant's retouching layers, non-null writes go to the matching layer's property storage,
 * through undo actions when an undo manager is present. Storing a mask raises a change that
 * RegisterMask answers by copying the mask's GUID into the matching UUID entry and pointing the
 * mask at the variant. LoadExistingMasks runs the other way, building mask objects from stored
 * GUIDs. AssignMask, GetMaskWithType, SetMaskWithType and GetMaskCropWithType map engine mask
 * types onto these properties, and FastClone copies a layer together with its own copies of the
 * masks.
 */
using ALLATO.Common;
using ALLATO.Core.CrossPlatformWrapping;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Core.LocalAdjustments.Serialization;
using ALLATO.Core.LocalAdjustments.UndoSupport;
using ALLATO.Core.Retouching.UndoSupport;
using ALLATO.Core.UndoSupport;
using ALLATO.Framework.UserAnalytics;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using GARTARO.ModelCoreWrapper;
using ALLATO.ModelEntities;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using imageCoreDLL = ImgCore.ImgCoreDll;
using IC_Result = ImgCore.IC_Result;
using IC_RectI = ImgCore.IC_RectI;
using IC_RetouchingMaskType = ImgCore.IC_RetouchingMaskType;
using IC_SegmentationMaskHandle = ImgCore.SegmentationMaskHandle;
using JsonIgnoreAttribute = System.Text.Json.Serialization.JsonIgnoreAttribute;
using JsonSerializer = System.Text.Json.JsonSerializer;
using LocalAdjustmentsMaskHandle = ImgCore.LocalAdjustmentsMaskHandle;
using SegmentationMaskHandle = ImgCore.SegmentationMaskHandle;

namespace ALLATO.Core.Retouching
{
    /// <summary>
    /// Both constructors hand the base class a new McRetouchingLayerWrapper as its property
    /// storage, which is why the McDictionary accessors can cast the inherited properties field to
    /// that type.
    /// </summary>
    public class CoreRetouchingLayer : UndoPropertySet, ICoreRetouchingLayer
    {
        /// <summary>
        /// Instance used just for analytics monitoring
        /// </summary>
        private static readonly IUserAnalyticsMonitor s_userAnalyticsMonitor = new ALLATO.Framework.UserAnalytics.UserAnalyticsMonitorInstance();

        /// <summary>
        /// Name of DarkCirclesMask property
        /// </summary>
        public const string RetouchingDarkCircleMaskProperty = @"RetouchingDarkCircleMask";

        /// <summary>
        /// Name of FaceSculptingMask property
        /// </summary>
        public const string RetouchingFaceSculptingMaskProperty = @"RetouchingFaceSculptingMask";

        /// <summary>
        /// Name of SkinEveningMask property
        /// </summary>
        public const string RetouchingSkinEveningMaskProperty = @"RetouchingSkinEveningMask";

        /// <summary>
        /// Name of BlemishMask property
        /// </summary>
        public const string RetouchingBlemishMaskProperty = @"RetouchingBlemishMask";

        /// <summary>
        /// Name of TeethWhiteningMask property
        /// </summary>
        public const string RetouchingTeethWhiteningMaskProperty = @"RetouchingTeethWhiteningMask";

        /// <summary>
        /// Name of EyeBrightLeftIrisMask property
        /// </summary>
        public const string RetouchingEyeBrightLeftIrisMaskProperty = @"RetouchingEyeBrightLeftIrisMask";

        /// <summary>
        /// Name of EyeBrightLeftScleraMask property
        /// </summary>
        public const string RetouchingEyeBrightLeftScleraMaskProperty = @"RetouchingEyeBrightLeftScleraMask";

        /// <summary>
        /// Name of EyeBrightRightIrisMask property
        /// </summary>
        public const string RetouchingEyeBrightRightIrisMaskProperty = @"RetouchingEyeBrightRightIrisMask";

        /// <summary>
        /// Name of EyeBrightRightScleraMask property
        /// </summary>
        public const string RetouchingEyeBrightRightScleraMaskProperty = @"RetouchingEyeBrightRightScleraMask";

        /// <summary>
        /// Name of BodySkinEveningMask property
        /// </summary>
        public const string RetouchingBodySkinEveningMaskProperty = @"RetouchingBodySkinEveningMask";

        /// <summary>
        /// Name of FaceSkinToneMask property
        /// </summary>
        public const string RetouchingFaceSkinToneMaskProperty = @"RetouchingFaceSkinToneMask";

        /// <summary>
        /// Name of BodySkinToneMask property
        /// </summary>
        public const string RetouchingBodySkinToneMaskProperty = @"RetouchingBodySkinToneMask";

        /// <summary>
        /// A subset of IC_RetouchingMaskType that are implemented (and can be passed to GetMaskWithType or SetMaskWithType)
        /// </summary>
        public static readonly ImmutableArray<IC_RetouchingMaskType> ImplementedMaskTypes = new IC_RetouchingMaskType[]
        {
            IC_RetouchingMaskType.FaceSkinEvening,
            IC_RetouchingMaskType.DarkCirclesReduction,
            IC_RetouchingMaskType.FaceSculpting,
            IC_RetouchingMaskType.BlemishRemoval,
            IC_RetouchingMaskType.TeethWhitening,
            IC_RetouchingMaskType.EyeBrightLeftIris,
            IC_RetouchingMaskType.EyeBrightLeftSclra,
            IC_RetouchingMaskType.EyeBrightRightIris,
            IC_RetouchingMaskType.EyeBrightRightSclra,
            IC_RetouchingMaskType.BodySkinEvening,
            IC_RetouchingMaskType.FaceSkinTone, // IMPLEMENTED ONLY FOR WHITE BALANCE - NOT FOR SKIN TONE
            IC_RetouchingMaskType.BodySkinTone, // IMPLEMENTED ONLY FOR WHITE BALANCE - NOT FOR SKIN TONE
        }.ToImmutableArray();

        /// <summary>
        /// Names of properties that support undo
        /// </summary>
        private String[] m_undoableProperties = { 
             "BlemishRemovalAmount",
             "DarkCirclesReductionAmount",
             "FaceSculptingContouring",
             "SkinEveningAmount",
             "SkinEveningTexture",
             "IncludeNeckInBlemishRemoval",
             "IncludeNeckInSkinEvening",
             "RetouchingOpacity",
             "TeethWhiteningDesaturation",
             "TeethWhiteningBrightness",
             "EyeBrightLeftIrisAmount",
             "EyeBrightLeftScleraAmount",
             "EyeBrightRightIrisAmount",
             "EyeBrightRightScleraAmount",
             "EyeBrightBothIrisAmount",
             "EyeBrightBothScleraAmount",
             "StrayHairRemovalInnerAmount",
             "StrayHairRemovalOuterAmount",
             "BodySkinEveningAmount",
             "BodySkinEveningTexture",
             "AllSkinToneTemperature",
             "AllSkinToneTint",
             "AllSkinToneSaturation",
             "AllSkinToneLightness",
             "FaceSkinToneTemperature",
             "FaceSkinToneTint",
             "FaceSkinToneSaturation",
             "FaceSkinToneLightness",
             "BodySkinToneTemperature",
             "BodySkinToneTint",
             "BodySkinToneSaturation",
             "BodySkinToneLightness",
             "AllSkinToneUniformityAmount",
             "FaceSkinToneUniformityAmount",
             "BodySkinToneUniformityAmount",
             "AllSkinToneUniformityChroma",
             "AllSkinToneUniformityChromaDefault",
        };

        /// <summary>
        /// Constructor
        /// </summary>
        public CoreRetouchingLayer(
            IReadOnlyPropertySet argProperties,
            IUndoManager argUndoManager) : base(new McRetouchingLayerWrapper(), argUndoManager)
        {
            //Set values
            using (argUndoManager.NoUndoScope())
                SetValues(argProperties);
        }
        /// <summary>
        /// Builds an empty layer bound to a variant. No property values are copied, so any masks
        /// LoadExistingMasks can find come only from what the fresh wrapper already holds.
        /// </summary>
        public CoreRetouchingLayer(
            ICoreVariant argVariant,
            IUndoManager argUndoManager) : base(new McRetouchingLayerWrapper(), argUndoManager)
        {
            // With no variant, ParentVariant stays null and the undo manager stays as the base
            // constructor set it, so later writes go straight to this layer's own storage.
            if (argVariant == null)
                return;
            // Sets the parent and undo manager before loading masks, so that masks created during
            // loading receive this variant as their ParentVariant.
            UpdateOwningVariantInformation(argVariant, argUndoManager);
        }

        /// <summary>
        /// Nullable database row identifier; FastClone sets it to -1 on the copy so the copy is not
        /// tied to the original's row.
        /// </summary>
        public Int64? RowID { get; set; }

        /// <summary>
        /// Exposes the dictionary held by the wrapper passed to the base constructor; assigning it
        /// swaps the storage that every GetValue and SetValue in this class reads and writes.
        /// </summary>
        internal IMcDictionary? McDictionary
        {
            get => ((McRetouchingLayerWrapper)properties).McLayer;
            set => ((McRetouchingLayerWrapper)properties).McLayer = value;
        }


        /// <summary>
        /// Updates "Mask..." properties with mask UUIDs.
        /// Sets argMask's ParentVariant property to ParentVariant.
        /// </summary>
        private void RegisterMask(LocalAdjustmentsMask? argMask)
        {
            // A null mask is ignored, so clearing a mask property leaves its UUID entry and any
            // event subscription on the old mask as they were.
            if (argMask == null)
                return;
            // The mask is compared with each mask property in turn and the first match decides
            // which UUID entry is written. A mask that is not currently stored in any of these
            // properties matches nothing and only gets its ParentVariant set below.
            if (argMask == DarkCirclesMask)
                DarkCirclesReductionMaskUUID = argMask.GUID;
            else if (argMask == FaceSculptingMask)
                FaceSculptingMaskUUID = argMask.GUID;
            else if (argMask == SkinEveningMask)
                SkinEveningMaskUUID = argMask.GUID;
            else if (argMask == BlemishMask)
                BlemishRemovalMaskUUID = argMask.GUID;
            else if (argMask == TeethWhiteningMask)
                TeethWhiteningMaskUUID = argMask.GUID;
            else if (argMask == EyeBrightLeftIrisMask)
                EyeBrightLeftIrisMaskUUID = argMask.GUID;
            else if (argMask == EyeBrightLeftScleraMask)
                EyeBrightLeftScleraMaskUUID = argMask.GUID;
            else if (argMask == EyeBrightRightIrisMask)
                EyeBrightRightIrisMaskUUID = argMask.GUID;
            else if (argMask == EyeBrightRightScleraMask)
                EyeBrightRightScleraMaskUUID = argMask.GUID;
            else if (argMask == BodySkinEveningMask)
            {
                // Only the body skin evening mask and the two skin tone masks subscribe to content
                // changes, so pixel edits to those three masks surface as a "Mask" change on this
                // layer while edits to the other masks do not.
                BodySkinEveningMaskUUID = argMask.GUID;
                SubscribeToMaskContentChanges(argMask);
            }
            else if (argMask == FaceSkinToneMask)
            {
                FaceSkinToneMaskUUID = argMask.GUID;
                SubscribeToMaskContentChanges(argMask);
            }
            else if (argMask == BodySkinToneMask)
            {
                BodySkinToneMaskUUID = argMask.GUID;
                SubscribeToMaskContentChanges(argMask);
            }
            // Runs for every non-null mask, matched or not, so each registered mask reports the
            // same variant as this layer.
            argMask.ParentVariant = ParentVariant;
        }

        /// <summary>
        /// RegisterMask runs on every change to these mask properties, so subscribing can be
        /// requested many times for the same mask.
        /// </summary>
        private void SubscribeToMaskContentChanges(LocalAdjustmentsMask argMask)
        {
            // Removing before adding keeps exactly one handler attached; without it, each repeated
            // registration would add another handler and one content edit would raise several
            // "Mask" changes.
            argMask.MaskContentChangedEvent -= Mask_ContentChanged;
            argMask.MaskContentChangedEvent += Mask_ContentChanged;
        }

        /// <summary>
        /// Forwards a mask's content edit as a "Mask" property change marked dirty. No case in the
        /// OnPropertyChanged switch handles "Mask", so it only reaches the base class and its
        /// listeners.
        /// </summary>
        private void Mask_ContentChanged()
        {
            OnPropertyChanged("Mask", true);
        }

        /// <summary>
        /// Set only from inside the assembly, by UpdateOwningVariantInformation and by FastClone's
        /// object initializer.
        /// </summary>
        public ICoreVariant? ParentVariant { get; internal set; }

        /// <summary>
        /// Reattaches the layer to a variant and undo manager, then recreates mask objects for any
        /// stored mask GUIDs.
        /// </summary>
        public void UpdateOwningVariantInformation(ICoreVariant argCoreVariant, IUndoManager argUndoManager)
        {
            ParentVariant = argCoreVariant;
            // The undo manager is replaced before the null check, so passing a null variant still
            // swaps the undo manager while detaching the layer.
            UndoManager = argUndoManager;
            // A null variant skips mask loading, because the created masks would have no variant
            // to belong to.
            if (ParentVariant == null)
                return;

            // Loading happens after ParentVariant is set, since RegisterMask copies ParentVariant
            // onto each newly created mask.
            LoadExistingMasks();
        }

        /// <summary>
        /// Rebuilds mask objects from the stored UUID entries, unless every mask property already
        /// holds a mask whose GUID matches its entry.
        /// </summary>
        public void LoadExistingMasks()
        {
            // Pairs each stored UUID, with a missing one turned into Guid.Empty, with the setter
            // that stores a mask of that type; Guid.Empty entries are skipped in the loop.
            List<(Guid GUID, Action<LocalAdjustmentsMask> LoadMask)> loadActions = new()
            {
                (DarkCirclesReductionMaskUUID ?? Guid.Empty, mask => DarkCirclesMask = mask),
                (SkinEveningMaskUUID ?? Guid.Empty, mask => SkinEveningMask = mask),
                (FaceSculptingMaskUUID ?? Guid.Empty, mask => FaceSculptingMask = mask),
                (BlemishRemovalMaskUUID ?? Guid.Empty, mask => BlemishMask = mask),
                (TeethWhiteningMaskUUID ?? Guid.Empty, mask => TeethWhiteningMask = mask),
                (EyeBrightLeftIrisMaskUUID ?? Guid.Empty, mask => EyeBrightLeftIrisMask = mask),
                (EyeBrightLeftScleraMaskUUID ?? Guid.Empty, mask => EyeBrightLeftScleraMask = mask),
                (EyeBrightRightIrisMaskUUID ?? Guid.Empty, mask => EyeBrightRightIrisMask = mask),
                (EyeBrightRightScleraMaskUUID ?? Guid.Empty, mask => EyeBrightRightScleraMask = mask),
                (BodySkinEveningMaskUUID ?? Guid.Empty, mask => BodySkinEveningMask = mask),
                (FaceSkinToneMaskUUID ?? Guid.Empty, mask => FaceSkinToneMask = mask),
                (BodySkinToneMaskUUID ?? Guid.Empty, mask => BodySkinToneMask = mask),
            };
            // An absent mask counts as Guid.Empty, so a layer with no masks and no UUIDs returns
            // here, as does a layer whose loaded masks all match. If even one pair differs, every
            // non-empty UUID is reloaded, replacing masks that already matched with new objects.
            if ((DarkCirclesMask?.GUID ?? Guid.Empty) == DarkCirclesReductionMaskUUID
                && (SkinEveningMask?.GUID ?? Guid.Empty) == SkinEveningMaskUUID
                && (FaceSculptingMask?.GUID ?? Guid.Empty) == FaceSculptingMaskUUID
                && (BlemishMask?.GUID ?? Guid.Empty) == BlemishRemovalMaskUUID
                && (TeethWhiteningMask?.GUID ?? Guid.Empty) == TeethWhiteningMaskUUID
                && (EyeBrightLeftIrisMask?.GUID ?? Guid.Empty) == EyeBrightLeftIrisMaskUUID
                && (EyeBrightLeftScleraMask?.GUID ?? Guid.Empty) == EyeBrightLeftScleraMaskUUID
                && (EyeBrightRightIrisMask?.GUID ?? Guid.Empty) == EyeBrightRightIrisMaskUUID
                && (EyeBrightRightScleraMask?.GUID ?? Guid.Empty) == EyeBrightRightScleraMaskUUID
                && (BodySkinEveningMask?.GUID ?? Guid.Empty) == BodySkinEveningMaskUUID
                && (FaceSkinToneMask?.GUID ?? Guid.Empty) == FaceSkinToneMaskUUID
                && (BodySkinToneMask?.GUID ?? Guid.Empty) == BodySkinToneMaskUUID)
                return;

            // Example: only SkinEveningMaskUUID and TeethWhiteningMaskUUID are set, and no masks
            // are loaded yet. The check above fails, and this loop creates two masks while
            // skipping the ten empty entries.
            foreach (var (guid, loadMask) in loadActions)
            {
                if (guid == Guid.Empty)
                    continue;

                // The mask is built from its GUID alone, using the shared default error
                // broadcaster and the shared memory-usage control.
                LocalAdjustmentsMask newMask = new(guid, MaskMissingErrorBroadcaster.DefaultInstance, LocalAdjustmentsMemoryUsageControl.Instance);
                // Storing the mask goes through the property setter, which raises the change that
                // leads to RegisterMask. Mask property names are not in m_undoableProperties, so
                // no undo entry is recorded.
                loadMask(newMask);
                // Registering again is harmless: it rewrites the same GUID, and the
                // unsubscribe-then-subscribe step keeps a single content handler.
                RegisterMask(newMask);
            }

        }

        /// <summary>
        /// Returns the position of this layer's face among the parent variant's retouching layers,
        /// matched by face bounding box, or -1 when there is no parent, the parent's collection is
        /// not a RetouchingLayerCollection, or no position is found.
        /// </summary>
        private int GetIndex()
        {
            var index = -1;
            if (ParentVariant?.RetouchingLayers is not RetouchingLayerCollection retouchingLayers)
            {
                return index;
            }

            // A missing face on this layer or on any other layer is represented by
            // RectangleF.Empty, so layers without faces are compared using empty rectangles.
            var indexOfFace = RetouchingLayerCollection.TryGetIndexOfFace(Face?.BoundingBox ?? RectangleF.Empty, retouchingLayers.Select(l => l.Face?.BoundingBox ?? RectangleF.Empty));
            if (indexOfFace != null)
                index = (int)indexOfFace;
            return index;
        }

        /// <summary>
        /// Routes a property write either to this layer's own storage or to the storage of the
        /// layer found at this face's index in the parent variant, recording an undo step only for
        /// undoable properties.
        /// </summary>
        public override void SetValue<TValue>(string argKey, TValue argValue)
        {
            //If the value is null, we are unsetting it
            if (argValue == null)
            {
                // A null value removes the entry directly. It skips both the index lookup and the
                // undo manager, so clearing a value is never recorded as an undoable step here.
                UnsetValue(argKey);
                return;
            }
            var index = GetIndex();

            // Without a parent or a face match there is no collection entry to write to, so the
            // value goes into this layer's own storage.
            if (ParentVariant == null || index == -1)
            {
                base.SetValue(argKey, argValue);
                return;
            }

            var retouchingLayers = ParentVariant.RetouchingLayers;
            // Only keys listed in m_undoableProperties are recorded. For example, setting
            // SkinEveningAmount on an attached layer that has an undo manager creates a
            // SetLayerPropertyValueAction, while setting SkinEveningMaskCrop, a UUID entry or a
            // mask writes straight to the target storage.
            if (UndoManager != null && m_undoableProperties.Contains(argKey))
                UndoManager.Do(new SetLayerPropertyValueAction<TValue>(argKey, argValue, () => retouchingLayers[(int)index].properties));
            else
                retouchingLayers[(int)index].properties.SetValue(argKey, argValue);
        }

        /// <summary>
        /// Writes a whole set of values. Unlike SetValue it does not filter by undoable keys: with
        /// an undo manager present, the entire batch becomes one SetLayerPropertiesAction.
        /// </summary>
        public override void SetValues(IReadOnlyPropertySet argValues)
        {
            // While the first constructor runs, ParentVariant is still null, so its SetValues call
            // always falls through to the base class.
            var index = GetIndex();

            if (ParentVariant == null || index == -1)
            {
                base.SetValues(argValues);
                return;
            }

            var retouchingLayers = ParentVariant.RetouchingLayers;
            // The action looks up the target storage through a lambda that reads the collection at
            // the captured index each time it runs, so a redo or undo reaches whichever layer sits
            // at that index at that moment.
            if (UndoManager != null)
                UndoManager.Do(new SetLayerPropertiesAction(argValues, () => retouchingLayers[(int)index].properties));
            else
                retouchingLayers[(int)index].properties.SetValues(argValues);
        }

        /// <summary>
        /// Registers a mask whenever its property changes. The base class handles the notification
        /// first, so listeners see the change before the mask's UUID entry is updated.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs argE, Boolean argSetAsDirty = true)
        {
            // The name is read before calling the base class, so the switch uses the name that was
            // raised, whatever the base class does with the arguments.
            string name = argE.PropertyName;
            base.OnPropertyChanged(argE, argSetAsDirty);
            switch (name)
            {
                // Each mask is matched under two names: the public property name raised by the
                // setters below and the storage key held in the constant. Registration therefore
                // runs whichever of the two names the change is raised under.
                case "DarkCirclesMask":
                case RetouchingDarkCircleMaskProperty:
                    RegisterMask(DarkCirclesMask);
                    break;
                case "FaceSculptingMask":
                case RetouchingFaceSculptingMaskProperty:
                    RegisterMask(FaceSculptingMask);
                    break;
                case "SkinEveningMask":
                case RetouchingSkinEveningMaskProperty:
                    RegisterMask(SkinEveningMask);
                    break;
                case "BlemishMask":
                case RetouchingBlemishMaskProperty:
                    RegisterMask(BlemishMask);
                    break;
                case "TeethWhiteningMask":
                case RetouchingTeethWhiteningMaskProperty:
                    RegisterMask(TeethWhiteningMask);
                    break;
                case "EyeBrightLeftIrisMask":
                case RetouchingEyeBrightLeftIrisMaskProperty:
                    RegisterMask(EyeBrightLeftIrisMask);
                    break;
                case "EyeBrightLeftScleraMask":
                case RetouchingEyeBrightLeftScleraMaskProperty:
                    RegisterMask(EyeBrightLeftScleraMask);
                    break;
                case "EyeBrightRightIrisMask":
                case RetouchingEyeBrightRightIrisMaskProperty:
                    RegisterMask(EyeBrightRightIrisMask);
                    break;
                case "EyeBrightRightScleraMask":
                case RetouchingEyeBrightRightScleraMaskProperty:
                    RegisterMask(EyeBrightRightScleraMask);
                    break;
                case "BodySkinEveningMask":
                case RetouchingBodySkinEveningMaskProperty:
                    RegisterMask(BodySkinEveningMask);
                    break;
                case "FaceSkinToneMask":
                case RetouchingFaceSkinToneMaskProperty:
                    RegisterMask(FaceSkinToneMask);
                    break;
                case "BodySkinToneMask":
                case RetouchingBodySkinToneMaskProperty:
                    RegisterMask(BodySkinToneMask);
                    break;
            }
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public LocalAdjustmentsMask? DarkCirclesMask
        {
            get => GetValue<LocalAdjustmentsMask?>(RetouchingDarkCircleMaskProperty);
            // The stored value is written through SetValue, which may put it into another layer's
            // storage when this face is matched in the parent's collection. The explicit change
            // raised afterwards then registers whatever this layer's own getter returns.
            set
            {
                // Assigning null removes the entry through UnsetValue, and the following change
                // calls RegisterMask with null, which does nothing.
                SetValue(RetouchingDarkCircleMaskProperty, value);
                OnPropertyChanged("DarkCirclesMask", true);
            }
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public LocalAdjustmentsMask? FaceSculptingMask
        {
            get => GetValue<LocalAdjustmentsMask?>(RetouchingFaceSculptingMaskProperty);
            set
            {
                SetValue(RetouchingFaceSculptingMaskProperty, value);
                OnPropertyChanged("FaceSculptingMask", true);
            }
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public LocalAdjustmentsMask? SkinEveningMask
        {
            get => GetValue<LocalAdjustmentsMask?>(RetouchingSkinEveningMaskProperty);
            set
            {
                SetValue(RetouchingSkinEveningMaskProperty, value);
                OnPropertyChanged("SkinEveningMask", true);
            }
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public LocalAdjustmentsMask? BlemishMask
        {
            get => GetValue<LocalAdjustmentsMask?>(RetouchingBlemishMaskProperty);
            set
            {
                SetValue(RetouchingBlemishMaskProperty, value);
                OnPropertyChanged("BlemishMask", true);
            }
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public LocalAdjustmentsMask? TeethWhiteningMask
        {
            get => GetValue<LocalAdjustmentsMask?>(RetouchingTeethWhiteningMaskProperty);
            set
            {
                SetValue(RetouchingTeethWhiteningMaskProperty, value);
                OnPropertyChanged("TeethWhiteningMask", true);
            }
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public LocalAdjustmentsMask? EyeBrightLeftIrisMask
        {
            get => GetValue<LocalAdjustmentsMask?>(RetouchingEyeBrightLeftIrisMaskProperty);
            set
            {
                SetValue(RetouchingEyeBrightLeftIrisMaskProperty, value);
                OnPropertyChanged("EyeBrightLeftIrisMask", true);
            }
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public LocalAdjustmentsMask? EyeBrightLeftScleraMask
        {
            get => GetValue<LocalAdjustmentsMask?>(RetouchingEyeBrightLeftScleraMaskProperty);
            set
            {
                SetValue(RetouchingEyeBrightLeftScleraMaskProperty, value);
                OnPropertyChanged("EyeBrightLeftScleraMask", true);
            }
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public LocalAdjustmentsMask? EyeBrightRightIrisMask
        {
            get => GetValue<LocalAdjustmentsMask?>(RetouchingEyeBrightRightIrisMaskProperty);
            set
            {
                SetValue(RetouchingEyeBrightRightIrisMaskProperty, value);
                OnPropertyChanged("EyeBrightRightIrisMask", true);
            }
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public LocalAdjustmentsMask? EyeBrightRightScleraMask
        {
            get => GetValue<LocalAdjustmentsMask?>(RetouchingEyeBrightRightScleraMaskProperty);
            set
            {
                SetValue(RetouchingEyeBrightRightScleraMaskProperty, value);
                OnPropertyChanged("EyeBrightRightScleraMask", true);
            }
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public LocalAdjustmentsMask? BodySkinEveningMask
        {
            get => GetValue<LocalAdjustmentsMask?>(RetouchingBodySkinEveningMaskProperty);
            set
            {
                // Storing a mask here also subscribes this layer to that mask's content changes
                // through RegisterMask, and the same is true for both skin tone mask setters.
                SetValue(RetouchingBodySkinEveningMaskProperty, value);
                OnPropertyChanged("BodySkinEveningMask", true);
            }
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public LocalAdjustmentsMask? FaceSkinToneMask
        {
            get => GetValue<LocalAdjustmentsMask?>(RetouchingFaceSkinToneMaskProperty);
            set
            {
                // Setting this directly does not clear the default skin tone chroma; only
                // SetMaskWithType runs that cleanup after a skin tone mask is removed.
                SetValue(RetouchingFaceSkinToneMaskProperty, value);
                OnPropertyChanged("FaceSkinToneMask", true);
            }
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public LocalAdjustmentsMask? BodySkinToneMask
        {
            get => GetValue<LocalAdjustmentsMask?>(RetouchingBodySkinToneMaskProperty);
            set
            {
                SetValue(RetouchingBodySkinToneMaskProperty, value);
                OnPropertyChanged("BodySkinToneMask", true);
            }
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public McRetouchingFace? Face
        {
            // The face's bounding box is what GetIndex matches on, so changing Face can change
            // which layer's storage later writes are routed to.
            get => GetValue<McRetouchingFace?>(@"Face");
            set => SetValue(@"Face", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public Guid? BlemishRemovalMaskUUID
        {
            // A missing UUID entry reads as Guid.Empty; LoadExistingMasks treats that as "no mask
            // of this type".
            get => GetValue(@"BlemishRemovalMaskUUID", Guid.Empty);
            set => SetValue(@"BlemishRemovalMaskUUID", value);
        }


        /// <summary>
        /// Sets property values
        /// </summary>
        public RectangleF? BlemishRemovalMaskCrop
        {
            // The value is read as a non-nullable RectangleF with an empty default, so an unset
            // crop comes back as RectangleF.Empty and not as null.
            get => GetValue<RectangleF>(@"BlemishRemovalMaskCrop", RectangleF.Empty);
            set => SetValue(@"BlemishRemovalMaskCrop", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? RetouchingOpacity
        {
            // Reads null when unset; assigning null removes the entry through the null branch of
            // SetValue. This key is undoable when written to an attached layer.
            get => GetValue<float?>(@"RetouchingOpacity");
            set => SetValue(@"RetouchingOpacity", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? BlemishRemovalAmount
        {
            get => GetValue<float?>(@"BlemishRemovalAmount");
            set => SetValue(@"BlemishRemovalAmount", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public Guid? DarkCirclesReductionMaskUUID
        {
            get => GetValue(@"DarkCirclesReductionMaskUUID", Guid.Empty);
            set => SetValue(@"DarkCirclesReductionMaskUUID", value);
        }


        /// <summary>
        /// Sets property values
        /// </summary>
        public RectangleF? DarkCirclesReductionMaskCrop
        {
            get => GetValue<RectangleF>(@"DarkCirclesReductionMaskCrop", RectangleF.Empty);
            set => SetValue(@"DarkCirclesReductionMaskCrop", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? DarkCirclesReductionAmount
        {
            get => GetValue<float?>(@"DarkCirclesReductionAmount");
            set => SetValue(@"DarkCirclesReductionAmount", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public Guid? FaceSculptingMaskUUID
        {
            get => GetValue(@"FaceSculptingMaskUUID", Guid.Empty);
            set => SetValue(@"FaceSculptingMaskUUID", value);
        }


        /// <summary>
        /// Sets property values
        /// </summary>
        public RectangleF? FaceSculptingMaskCrop
        {
            get => GetValue<RectangleF>(@"FaceSculptingMaskCrop", RectangleF.Empty);
            set => SetValue(@"FaceSculptingMaskCrop", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? FaceSculptingContouring
        {
            get => GetValue<float?>(@"FaceSculptingContouring");
            set => SetValue(@"FaceSculptingContouring", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public Guid? SkinEveningMaskUUID
        {
            get => GetValue(@"SkinEveningMaskUUID", Guid.Empty);
            set => SetValue(@"SkinEveningMaskUUID", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public RectangleF? SkinEveningMaskCrop
        {
            get => GetValue<RectangleF>(@"SkinEveningMaskCrop", RectangleF.Empty);
            set => SetValue(@"SkinEveningMaskCrop", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? SkinEveningAmount
        {
            get => GetValue<float?>(@"SkinEveningAmount");
            set => SetValue(@"SkinEveningAmount", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? SkinEveningTexture
        {
            get => GetValue<float?>(@"SkinEveningTexture");
            set => SetValue(@"SkinEveningTexture", value);
        }

        public Guid? BodySkinEveningMaskUUID
        {
            get => GetValue(@"BodySkinEveningMaskUUID", Guid.Empty);
            set => SetValue(@"BodySkinEveningMaskUUID", value);
        }

        public RectangleF? BodySkinEveningMaskCrop
        {
            get => GetValue<RectangleF>(@"BodySkinEveningMaskCrop", RectangleF.Empty);
            set => SetValue(@"BodySkinEveningMaskCrop", value);
        }

        public float? BodySkinEveningAmount
        {
            get => GetValue<float?>(@"BodySkinEveningAmount");
            set => SetValue(@"BodySkinEveningAmount", value);
        }

        public float? BodySkinEveningTexture
        {
            get => GetValue<float?>(@"BodySkinEveningTexture");
            set => SetValue(@"BodySkinEveningTexture", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? StrayHairRemovalInnerAmount
        {
            get => GetValue<float?>(@"StrayHairRemovalInnerAmount");
            set => SetValue(@"StrayHairRemovalInnerAmount", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? StrayHairRemovalOuterAmount
        {
            get => GetValue<float?>(@"StrayHairRemovalOuterAmount");
            set => SetValue(@"StrayHairRemovalOuterAmount", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public bool? IncludeNeckForBlemish
        {
            // The public property name differs from the storage key; m_undoableProperties and any
            // serialized form use the storage key "IncludeNeckInBlemishRemoval".
            get => GetValue<bool?>(@"IncludeNeckInBlemishRemoval");
            set => SetValue(@"IncludeNeckInBlemishRemoval", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public bool? IncludeNeckForEvenSkin
        {
            // Stored under "IncludeNeckInSkinEvening", the key listed in m_undoableProperties.
            get => GetValue<bool?>(@"IncludeNeckInSkinEvening");
            set => SetValue(@"IncludeNeckInSkinEvening", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public Guid? TeethWhiteningMaskUUID
        {
            get => GetValue(@"TeethWhiteningMaskUUID", Guid.Empty);
            set => SetValue(@"TeethWhiteningMaskUUID", value);
        }


        /// <summary>
        /// Sets property values
        /// </summary>
        public RectangleF? TeethWhiteningMaskCrop
        {
            get => GetValue<RectangleF>(@"TeethWhiteningMaskCrop", RectangleF.Empty);
            set => SetValue(@"TeethWhiteningMaskCrop", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? TeethWhiteningDesaturation
        {
            get => GetValue<float?>(@"TeethWhiteningDesaturation");
            set => SetValue(@"TeethWhiteningDesaturation", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? TeethWhiteningBrightness
        {
            get => GetValue<float?>(@"TeethWhiteningBrightness");
            set => SetValue(@"TeethWhiteningBrightness", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public Guid? EyeBrightLeftIrisMaskUUID
        {
            get => GetValue(@"EyeBrightLeftIrisMaskUUID", Guid.Empty);
            set => SetValue(@"EyeBrightLeftIrisMaskUUID", value);
        }


        /// <summary>
        /// Sets property values
        /// </summary>
        public RectangleF? EyeBrightLeftIrisMaskCrop
        {
            get => GetValue<RectangleF>(@"EyeBrightLeftIrisMaskCrop", RectangleF.Empty);
            set => SetValue(@"EyeBrightLeftIrisMaskCrop", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? EyeBrightLeftIrisAmount
        {
            get => GetValue<float?>(@"EyeBrightLeftIrisAmount");
            set => SetValue(@"EyeBrightLeftIrisAmount", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public Guid? EyeBrightLeftScleraMaskUUID
        {
            get => GetValue(@"EyeBrightLeftScleraMaskUUID", Guid.Empty);
            set => SetValue(@"EyeBrightLeftScleraMaskUUID", value);
        }


        /// <summary>
        /// Sets property values
        /// </summary>
        public RectangleF? EyeBrightLeftScleraMaskCrop
        {
            get => GetValue<RectangleF>(@"EyeBrightLeftScleraMaskCrop", RectangleF.Empty);
            set => SetValue(@"EyeBrightLeftScleraMaskCrop", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? EyeBrightLeftScleraAmount
        {
            get => GetValue<float?>(@"EyeBrightLeftScleraAmount");
            set => SetValue(@"EyeBrightLeftScleraAmount", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public Guid? EyeBrightRightIrisMaskUUID
        {
            get => GetValue(@"EyeBrightRightIrisMaskUUID", Guid.Empty);
            set => SetValue(@"EyeBrightRightIrisMaskUUID", value);
        }


        /// <summary>
        /// Sets property values
        /// </summary>
        public RectangleF? EyeBrightRightIrisMaskCrop
        {
            get => GetValue<RectangleF>(@"EyeBrightRightIrisMaskCrop", RectangleF.Empty);
            set => SetValue(@"EyeBrightRightIrisMaskCrop", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? EyeBrightRightIrisAmount
        {
            get => GetValue<float?>(@"EyeBrightRightIrisAmount");
            set => SetValue(@"EyeBrightRightIrisAmount", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public Guid? EyeBrightRightScleraMaskUUID
        {
            get => GetValue(@"EyeBrightRightScleraMaskUUID", Guid.Empty);
            set => SetValue(@"EyeBrightRightScleraMaskUUID", value);
        }


        /// <summary>
        /// Sets property values
        /// </summary>
        public RectangleF? EyeBrightRightScleraMaskCrop
        {
            get => GetValue<RectangleF>(@"EyeBrightRightScleraMaskCrop", RectangleF.Empty);
            set => SetValue(@"EyeBrightRightScleraMaskCrop", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? EyeBrightRightScleraAmount
        {
            get => GetValue<float?>(@"EyeBrightRightScleraAmount");
            set => SetValue(@"EyeBrightRightScleraAmount", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? EyeBrightBothIrisAmount
        {
            // The "Both" eye amounts are stored separately from the left and right amounts;
            // nothing in this class derives one from the other.
            get => GetValue<float?>(@"EyeBrightBothIrisAmount");
            set => SetValue(@"EyeBrightBothIrisAmount", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? EyeBrightBothScleraAmount
        {
            get => GetValue<float?>(@"EyeBrightBothScleraAmount");
            set => SetValue(@"EyeBrightBothScleraAmount", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? AllSkinToneTemperature
        {
            get => GetValue<float?>(@"AllSkinToneTemperature");
            set => SetValue(@"AllSkinToneTemperature", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? AllSkinToneTint
        {
            get => GetValue<float?>(@"AllSkinToneTint");
            set => SetValue(@"AllSkinToneTint", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? AllSkinToneSaturation
        {
            get => GetValue<float?>(@"AllSkinToneSaturation");
            set => SetValue(@"AllSkinToneSaturation", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? AllSkinToneLightness
        {
            get => GetValue<float?>(@"AllSkinToneLightness");
            set => SetValue(@"AllSkinToneLightness", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? AllSkinToneUniformityAmount
        {
            get => GetValue<float?>(@"AllSkinToneUniformityAmount");
            set => SetValue(@"AllSkinToneUniformityAmount", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? FaceSkinToneTemperature
        {
            get => GetValue<float?>(@"FaceSkinToneTemperature");
            set => SetValue(@"FaceSkinToneTemperature", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? FaceSkinToneTint
        {
            get => GetValue<float?>(@"FaceSkinToneTint");
            set => SetValue(@"FaceSkinToneTint", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? FaceSkinToneSaturation
        {
            get => GetValue<float?>(@"FaceSkinToneSaturation");
            set => SetValue(@"FaceSkinToneSaturation", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? FaceSkinToneLightness
        {
            get => GetValue<float?>(@"FaceSkinToneLightness");
            set => SetValue(@"FaceSkinToneLightness", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? FaceSkinToneUniformityAmount
        {
            get => GetValue<float?>(@"FaceSkinToneUniformityAmount");
            set => SetValue(@"FaceSkinToneUniformityAmount", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? BodySkinToneTemperature
        {
            get => GetValue<float?>(@"BodySkinToneTemperature");
            set => SetValue(@"BodySkinToneTemperature", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? BodySkinToneTint
        {
            get => GetValue<float?>(@"BodySkinToneTint");
            set => SetValue(@"BodySkinToneTint", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? BodySkinToneSaturation
        {
            get => GetValue<float?>(@"BodySkinToneSaturation");
            set => SetValue(@"BodySkinToneSaturation", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? BodySkinToneLightness
        {
            get => GetValue<float?>(@"BodySkinToneLightness");
            set => SetValue(@"BodySkinToneLightness", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public float? BodySkinToneUniformityAmount
        {
            get => GetValue<float?>(@"BodySkinToneUniformityAmount");
            set => SetValue(@"BodySkinToneUniformityAmount", value);
        }

        /// <summary>
        /// System.Text.Json writes and reads this color through ColorRGBJsonConverter.
        /// </summary>
        [JsonConverter(typeof(ColorRGBJsonConverter))]
        public ColorRGB? AllSkinToneUniformityChroma
        {
            get => GetValue<ColorRGB?>(@"AllSkinToneUniformityChroma");
            set => SetValue(@"AllSkinToneUniformityChroma", value);
        }

        /// <summary>
        /// Cleared without undo by ClearDefaultSkinToneChroma once neither skin tone mask remains.
        /// </summary>
        [JsonConverter(typeof(ColorRGBJsonConverter))]
        public ColorRGB? AllSkinToneUniformityChromaDefault
        {
            get => GetValue<ColorRGB?>(@"AllSkinToneUniformityChromaDefault");
            set => SetValue(@"AllSkinToneUniformityChromaDefault", value);
        }

        /// <summary>
        /// Used by LoadExistingMasks and the GUID comparison there like the other UUID entries, and
        /// written by RegisterMask when FaceSkinToneMask is registered.
        /// </summary>
        public Guid? FaceSkinToneMaskUUID
        {
            get => GetValue(@"FaceSkinToneMaskUUID", Guid.Empty);
            set => SetValue(@"FaceSkinToneMaskUUID", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public RectangleF? FaceSkinToneMaskCrop
        {
            get => GetValue<RectangleF>(@"FaceSkinToneMaskCrop", RectangleF.Empty);
            set => SetValue(@"FaceSkinToneMaskCrop", value);
        }

        public Guid? BodySkinToneMaskUUID
        {
            get => GetValue(@"BodySkinToneMaskUUID", Guid.Empty);
            set => SetValue(@"BodySkinToneMaskUUID", value);
        }

        /// <summary>
        /// Sets property values
        /// </summary>
        public RectangleF? BodySkinToneMaskCrop
        {
            get => GetValue<RectangleF>(@"BodySkinToneMaskCrop", RectangleF.Empty);
            set => SetValue(@"BodySkinToneMaskCrop", value);
        }

        /// <summary>
        /// Converts a segmentation mask into a local adjustments mask and assigns it. If the
        /// conversion yields no handle, it returns resError before anything is stored or reported.
        /// </summary>
        public IC_Result AssignMask(IC_RetouchingMaskType argMaskType, IC_SegmentationMaskHandle argMaskHandle)
        {
            // A full-resolution bitmap is created from the segmentation mask and turned into a
            // local adjustments mask handle.
            LocalAdjustmentsMaskHandle? localAdjMaskHandle = SegmentationSession.GetLocalAdjustmentsMaskHandleFromBitmapRef(imageCoreDLL.IC_SegmentationMaskCreateFullResolutionBitmap(argMaskHandle));
            if (localAdjMaskHandle == null)
                return IC_Result.resError;
            // The segmentation bounds become the mask's crop rectangle. For example, left 10, top
            // 20, width 100, height 50 gives a crop covering x 10 to 110 and y 20 to 70.
            IC_RectI bounds = imageCoreDLL.IC_SegmentationMaskGetBounds(argMaskHandle);
            return AssignMask(argMaskType, localAdjMaskHandle, new RectangleF(bounds.left, bounds.top, bounds.width, bounds.height), argReportAnalytics: true);
        }

        /// <summary>
        /// Assigns a copy of the given mask handle to the slot for argMaskType, as an undoable
        /// action when an undo manager exists, and optionally reports analytics.
        /// </summary>
        public IC_Result AssignMask(IC_RetouchingMaskType argMaskType, LocalAdjustmentsMaskHandle argMask, RectangleF argMaskCrop, bool argReportAnalytics = true)
        {
            // Evaluated before the assignment so that it reflects the variant's state before this
            // mask is added; a layer without a parent never counts as a first use.
            bool isFirstRetouchingUse = ParentVariant != null && RetouchingMaskCreator.IsFirstUseOfRetouchingOnVariant(ParentVariant);

            // The handle is cloned, so the caller keeps its own handle. The result may be null, in
            // which case the GUID handed to the action is null too.
            LocalAdjustmentsMask? newMask = LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(argMask);
            var maskGUID = newMask?.GUID;
            // The action receives the mask type, the copied mask, the crop, the GUID and a factory
            // for disk swappers, and performs the actual storage through this layer.
            AssignRetouchingMaskAction assignMaskAction =
                new(this, argMaskType, newMask, argMaskCrop, maskGUID, CreateMaskToDiskSwapper);
            // Without an undo manager the action is run once directly and cannot be undone.
            if (UndoManager != null)
                UndoManager.Do(assignMaskAction);
            else
                assignMaskAction.Do();

            if (argReportAnalytics)
            {
                RetouchingAnalyticsReporter.ReportRetouchingAnalyticsAfterMaskCreation(s_userAnalyticsMonitor, argMaskType, ParentVariant, isFirstRetouchingUse);
            }

            // This overload returns resOK once the action has run, including when the handle copy
            // produced no mask.
            return IC_Result.resOK;
        }

        /// <summary>
        /// Builds a swapper that can move a serializable snapshot of the mask to a temporary file
        /// obtained from the common temporary file manager.
        /// </summary>
        private static IObjectToDiskSwapper<SerializableLocalAdjustmentsMask> CreateMaskToDiskSwapper(LocalAdjustmentsMask argMask)
        {
            return new ObjectToDiskSwapper<SerializableLocalAdjustmentsMask>(
                () => EnvironmentCommonCore.Default.TemporaryFileManager.GetTempFile(),
                LocalAdjustmentsMaskSerializer.ConvertToSerializable(argMask));
        }

        /// <summary>
        /// Maps an engine mask type to the mask property that holds it. The two SHARPEN types share
        /// masks: SHARPEN_StrayHairRemoval returns SkinEveningMask and SHARPEN_SpotHealingBrush
        /// returns BlemishMask. Any other unlisted type throws ArgumentOutOfRangeException.
        /// </summary>
        public LocalAdjustmentsMask? GetMaskWithType(IC_RetouchingMaskType argMaskType)
        {
            switch (argMaskType)
            {
                case IC_RetouchingMaskType.DarkCirclesReduction:
                    return DarkCirclesMask;
                case IC_RetouchingMaskType.FaceSkinEvening:
                    return SkinEveningMask;
                case IC_RetouchingMaskType.SHARPEN_StrayHairRemoval:
                    return SkinEveningMask;
                case IC_RetouchingMaskType.FaceSculpting:
                    return FaceSculptingMask;
                case IC_RetouchingMaskType.BlemishRemoval:
                    return BlemishMask;
                case IC_RetouchingMaskType.SHARPEN_SpotHealingBrush:
                    return BlemishMask;
                case IC_RetouchingMaskType.TeethWhitening:
                    return TeethWhiteningMask;
                case IC_RetouchingMaskType.EyeBrightLeftIris:
                    return EyeBrightLeftIrisMask;
                case IC_RetouchingMaskType.EyeBrightLeftSclra:
                    return EyeBrightLeftScleraMask;
                case IC_RetouchingMaskType.EyeBrightRightIris:
                    return EyeBrightRightIrisMask;
                case IC_RetouchingMaskType.EyeBrightRightSclra:
                    return EyeBrightRightScleraMask;
                case IC_RetouchingMaskType.BodySkinEvening:
                    return BodySkinEveningMask;
                case IC_RetouchingMaskType.FaceSkinTone:
                    return FaceSkinToneMask;
                case IC_RetouchingMaskType.BodySkinTone:
                    return BodySkinToneMask;
                default:
                    throw new ArgumentOutOfRangeException(nameof(argMaskType), argMaskType, "Unknown mask type");
            }
        }

        /// <summary>
        /// Stores a mask under the property for argMaskType through the public setters, so the
        /// change notification registers it. The aliases match GetMaskWithType, and unlisted types
        /// throw before anything is stored.
        /// </summary>
        internal void SetMaskWithType(IC_RetouchingMaskType argMaskType, LocalAdjustmentsMask? argMask)
        {
            switch (argMaskType)
            {
                case IC_RetouchingMaskType.DarkCirclesReduction:
                    DarkCirclesMask = argMask;
                    break;
                case IC_RetouchingMaskType.FaceSkinEvening:
                case IC_RetouchingMaskType.SHARPEN_StrayHairRemoval:
                    SkinEveningMask = argMask;
                    break;
                case IC_RetouchingMaskType.FaceSculpting:
                    FaceSculptingMask = argMask;
                    break;
                case IC_RetouchingMaskType.BlemishRemoval:
                case IC_RetouchingMaskType.SHARPEN_SpotHealingBrush:
                    BlemishMask = argMask;
                    break;
                case IC_RetouchingMaskType.TeethWhitening:
                    TeethWhiteningMask = argMask;
                    break;
                case IC_RetouchingMaskType.EyeBrightLeftIris:
                    EyeBrightLeftIrisMask = argMask;
                    break;
                case IC_RetouchingMaskType.EyeBrightLeftSclra:
                    EyeBrightLeftScleraMask = argMask;
                    break;
                case IC_RetouchingMaskType.EyeBrightRightIris:
                    EyeBrightRightIrisMask = argMask;
                    break;
                case IC_RetouchingMaskType.EyeBrightRightSclra:
                    EyeBrightRightScleraMask = argMask;
                    break;
                case IC_RetouchingMaskType.BodySkinEvening:
                    BodySkinEveningMask = argMask;
                    break;
                case IC_RetouchingMaskType.FaceSkinTone:
                    FaceSkinToneMask = argMask;
                    break;
                case IC_RetouchingMaskType.BodySkinTone:
                    BodySkinToneMask = argMask;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(argMaskType), argMaskType, "Unknown mask type");
            }
            // Skin tone masks get an extra step: after one is set or cleared, the stored default
            // chroma may need to be removed.
            if (argMaskType == IC_RetouchingMaskType.FaceSkinTone || argMaskType == IC_RetouchingMaskType.BodySkinTone)
                ClearDefaultSkinToneChroma(argMaskType, argMask);
        }

        /// <summary>
        /// Clears the stored default uniformity chroma once the last skin tone mask is gone.
        /// Example: clearing FaceSkinToneMask while BodySkinToneMask is still set returns early,
        /// while clearing the remaining one goes on to clear the defaults.
        /// </summary>
        private void ClearDefaultSkinToneChroma(IC_RetouchingMaskType argMaskType, LocalAdjustmentsMask? argMask)
        {
            // Assigning a non-null skin tone mask also returns here, so setting a mask never
            // removes a default chroma.
            if (argMask != null
                || FaceSkinToneMask != null
                || BodySkinToneMask != null)
                return;

            // With no undo manager the using statement receives null, which C# allows, so the
            // values are simply cleared without any scope.
            using (UndoManager?.NoUndoScope())
            {
                AllSkinToneUniformityChromaDefault = null;
                // The variant-level default is cleared only when the variant has at most one
                // retouching layer; with several layers it is left as it is.
                if (ParentVariant != null && ParentVariant.RetouchingLayers.Count <= 1)
                    ParentVariant.AllSkinToneUniformityChromaDefault = null;
            }
        }

        /// <summary>
        /// Gets the crop (i.e. reach rect) rectangle of the given mask. This is the largest possible bounding rectangle of the image area for which this mask could have an affect, used when moving the image area to assess which masks need updating. Null if the mask is null.
        /// </summary>
        public RectangleF? GetMaskCropWithType(IC_RetouchingMaskType argMaskType)
        {
            // The SHARPEN aliases return the crop of the mask they share, matching
            // GetMaskWithType. An unset crop comes back as RectangleF.Empty, and unlisted types
            // throw.
            switch (argMaskType)
            {
                case IC_RetouchingMaskType.DarkCirclesReduction:
                    return DarkCirclesReductionMaskCrop;
                case IC_RetouchingMaskType.FaceSkinEvening:
                    return SkinEveningMaskCrop;
                case IC_RetouchingMaskType.SHARPEN_StrayHairRemoval:
                    return SkinEveningMaskCrop;
                case IC_RetouchingMaskType.FaceSculpting:
                    return FaceSculptingMaskCrop;
                case IC_RetouchingMaskType.BlemishRemoval:
                    return BlemishRemovalMaskCrop;
                case IC_RetouchingMaskType.SHARPEN_SpotHealingBrush:
                    return BlemishRemovalMaskCrop;
                case IC_RetouchingMaskType.TeethWhitening:
                    return TeethWhiteningMaskCrop;
                case IC_RetouchingMaskType.EyeBrightLeftIris:
                    return EyeBrightLeftIrisMaskCrop;
                case IC_RetouchingMaskType.EyeBrightLeftSclra:
                    return EyeBrightLeftScleraMaskCrop;
                case IC_RetouchingMaskType.EyeBrightRightIris:
                    return EyeBrightRightIrisMaskCrop;
                case IC_RetouchingMaskType.EyeBrightRightSclra:
                    return EyeBrightRightScleraMaskCrop;
                case IC_RetouchingMaskType.BodySkinEvening:
                    return BodySkinEveningMaskCrop;
                case IC_RetouchingMaskType.FaceSkinTone:
                    return FaceSkinToneMaskCrop;
                case IC_RetouchingMaskType.BodySkinTone:
                    return BodySkinToneMaskCrop;
                default:
                    throw new ArgumentOutOfRangeException(nameof(argMaskType), argMaskType, "Unknown mask type");
            }
        }

        /// <summary>
        /// Requires an undo manager; with none, the dereference throws NullReferenceException
        /// because the null-forgiving operator only silences the compiler. Each call should be
        /// paired with EndGroupedAction.
        /// </summary>
        public void BeginGroupedAction(string argName)
        {
            UndoManager!.BeginUndoGroupingKeepAll(argName);
        }


        /// <summary>
        /// Closes the undo group opened by BeginGroupedAction, under the same requirement that an
        /// undo manager exists.
        /// </summary>
        public void EndGroupedAction()
        {
            UndoManager!.EndUndoGrouping();
        }

        /// <summary>
        /// Copies this layer's properties into a detached layer and gives it its own copies of
        /// every implemented mask. The original's undo manager is not shared; the copy uses the
        /// manager passed in.
        /// </summary>
        internal CoreRetouchingLayer FastClone(IUndoManager argUndoManagerForTheClone, string argCallerForAnalytics)
        {
            // The first constructor copies the values under a no-undo scope while the copy has no
            // parent, so they land in the copy's own storage. The initializer runs only after
            // that, which is why ParentVariant is cleared explicitly here and RowID is set to -1.
            CoreRetouchingLayer returnClone = new(properties, argUndoManagerForTheClone)
            {
                ParentVariant = null,
                RowID = -1,
            };

            // ImplementedMaskTypes contains no SHARPEN aliases, so each mask slot is copied
            // exactly once.
            foreach (IC_RetouchingMaskType maskType in ImplementedMaskTypes)
            {
                LocalAdjustmentsMask? originalMask = GetMaskWithType(maskType);
                if (originalMask != null)
                {
                    // Copying the properties registered the original mask with the clone; give it
                    // back to this layer before the clone gets its own copy.
                    originalMask.ParentVariant = ParentVariant;
                    // Removes the content handler that the copy may have attached while
                    // registering the original during the property copy; only the body skin
                    // evening and skin tone masks ever get that handler.
                    originalMask.MaskContentChangedEvent -= returnClone.Mask_ContentChanged;
                    // Storing the copy through SetMaskWithType registers it with the clone, whose
                    // ParentVariant is null, and overwrites the clone's UUID entry with the copy's
                    // GUID. The skin tone chroma cleanup returns early because the mask is
                    // non-null.
                    returnClone.SetMaskWithType(maskType, originalMask.Clone(nameof(FastClone)).GetAsMutableMask(argCallerForAnalytics));
                }
            }

            // The clone is returned detached; attaching it to a variant is left to a later call
            // such as UpdateOwningVariantInformation.
            return returnClone;
        }
    }
}
