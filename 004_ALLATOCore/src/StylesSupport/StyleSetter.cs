/*
 * Applies and removes styles on image variants. SetStyle routes a requested action to AddStyle or
 * RemoveStyle, which loop over the variants inside one undo grouping scope. For each variant,
 * AddStyle picks a target layer and clears any styles being replaced, then calls AddStyleInternal.
 * AddStyleInternal works out smart adjustments, AI crop and match-look settings and has
 * PrepareStyleForVariant turn the style into settings fitted to that variant. The result then goes
 * onto the chosen local adjustment layer or onto the variant's style stack. Errors are gathered
 * per variant rather than stopping the loop.
 */
using System;
using ALLATO.Common.ImageCore;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core.Adjustments;
using ALLATO.Core.Adjustments.Entries;
using ALLATO.Core.AiCore;
using ALLATO.Core.AICrop;

using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.MatchLook;
using ALLATO.Core.Presets;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.UndoSupport.Grouping;
using ALLATO.Framework;
using ALLATO.Framework.UserAnalytics;
using ALLATO.ImageCoreWrapper.Automation;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.StylesSupport
{
	public static class StyleSetter
	{
		/// <summary>
		/// Stack placement for a style being applied; ConvertToApplyOnly maps the matching
		/// SetAction members onto these.
		/// </summary>
		public enum ApplyStyleAction
		{
			AddToStack,
			ReplaceAllOfSameType,
			ReplaceTopIfSameType
		}

		/// <summary>
		/// Superset of ApplyStyleAction: Nothing makes SetStyle return at once with no errors, and
		/// Remove routes to RemoveStyle.
		/// </summary>
		public enum SetAction
		{
			Nothing,
			AddToStack,
			ReplaceAllOfSameType,
			ReplaceTopIfSameType,
			Remove
		}

		/// <summary>
		/// Only the three apply members have a counterpart; Nothing and Remove fall to the default
		/// branch and throw, so callers must filter those out first, as SetStyle does.
		/// </summary>
		public static ApplyStyleAction ConvertToApplyOnly(SetAction argAction)
		{
			switch (argAction)
			{
				case SetAction.AddToStack:
					return ApplyStyleAction.AddToStack;
				case SetAction.ReplaceAllOfSameType:
					return ApplyStyleAction.ReplaceAllOfSameType;
				case SetAction.ReplaceTopIfSameType:
					return ApplyStyleAction.ReplaceTopIfSameType;
				default:
					throw new ArgumentException("Can not convert non apply set action: " + argAction);
			}
		}

		/// <summary>
		/// Applies one style to one variant, either into laLayer when it is non-null or as a new
		/// entry on the variant's style stack. It returns NoError, a LocalIccNotFound warning or a
		/// layer error, and a non-null argUndoManager makes the write undoable. During a preview
		/// the smart adjustments are still computed, but the AI crop and match-look steps are
		/// skipped and nothing is stored on the variant.
		/// </summary>
		private static StyleApplicationResultInfo AddStyleInternal(IStyle argStyle, ICoreVariant argV, IUndoManager argUndoManager, IColorProfileLibrary argColorProfileLibrary, bool argPreventLocalFilesManipulation, CoreLocalAdjustmentsLayer laLayer, MaskRegenerationManagers argAiMaskingManager, IAICropManager argAICropManager, MatchLookManager argMatchLookManager, bool argApplyPartialStyleWithUnsupportedSettingsToLocalAdjLayers, bool argAddLaLayersIfAny, bool argIsPreviewing = false, IReadOnlyDictionary<Guid, PropertySet> argSmartAdjustmentsCache = null)
		{
			StyleApplicationResultInfo styleApplicationResultInfo = new StyleApplicationResultInfo(StyleApplicationResultInfo.StyleSetterError.NoError);
			PropertySet smartAdjustments = new PropertySet();
			PropertySet smartCrop = new PropertySet();
			IPropertySet matchLook = new PropertySet();
			if (argStyle is IStyleInLibrary styleInLibrary && styleInLibrary.SmartAdjustmentsCalculator != null)
			{
				// A cached result is reused only when the cache has an entry under this variant's
				// UUID; otherwise the calculator runs against the variant.
				smartAdjustments = ((argSmartAdjustmentsCache != null && argSmartAdjustmentsCache.ContainsKey(argV.UUID)) ? argSmartAdjustmentsCache[argV.UUID] : SmartAdjustmentsHelper.CalculatedSmartAdjustmentsForSingleVariant(argV, styleInLibrary.SmartAdjustmentsCalculator));
				if (!argIsPreviewing)
				{
					// The stored value is tagged with the style's UUID so that RemoveStyleInternal
					// clears it only when this same style is removed.
					CalculatedSmartAdjustments value = CalculatedSmartAdjustments.CreateForStyle(smartAdjustments, argStyle.UUID);
					argV.SetValue("CalculatedSmartAdjustments", value);
				}
			}
			if (argStyle is IStyleInLibrary styleInLibrary2 && styleInLibrary2.AICropReference != null && argAICropManager != null && !argIsPreviewing)
			{
				AICropPresetModel aICropPresetModel = AICropReferenceHelper.SetMcAICropReference(styleInLibrary2.AICropReference);
				// A preset without a ratio name yields no crop, leaving smartCrop empty.
				if (aICropPresetModel.RatioName != null)
				{
					argAICropManager.SetAdvancedCropReferenceFromPreset(aICropPresetModel);
					(CropRectangle, string) tuple = argAICropManager.GetCropRectangleAndAspectRatioNameForVariantFromPreset(argV, aICropPresetModel);
					// smartCrop keeps the crop rectangle and ratio name, and
					// PrepareStyleForVariant lays them over the pasted settings.
					CropRectangle cropRectangle = tuple.Item1;
					string aspectRatioName = tuple.Item2;
					smartCrop.SetValue("CropRawUnconstrained", cropRectangle);
					smartCrop.SetValue("CropAspectRatioName", aspectRatioName);
				}
			}
			if (argStyle is IStyleInLibrary styleInLibrary3 && styleInLibrary3.AIColorGradingReference != null && argMatchLookManager != null && !argIsPreviewing)
			{
				MatchLookPresetModel matchLookPresetModel = MatchLookHelper.ConvertMcAIColorGradeReferenceToMatchLookModel(styleInLibrary3.AIColorGradingReference);
				if (matchLookPresetModel != null)
				{
					// A match-look preset goes to the target layer if one was given, else to a new
					// layer if the model asks for that, else into the background settings via
					// matchLook.
					if (laLayer != null)
					{
						// The layer is flagged as match-look before the preset is applied to it;
						// the call takes the layer by ref.
						laLayer.MatchLook = true;
						argMatchLookManager.ApplyPresetOnLayer(argV, matchLookPresetModel, ref laLayer, null);
					}
					else if (argMatchLookManager.ApplyToNewLayer)
					{
						CoreLocalAdjustmentsLayer newLayer = argMatchLookManager.ApplyPresetOnNewLayer(argV, matchLookPresetModel);
						// The new layer gets the style's UUID, which ties it to this style.
						newLayer?.SetValue("UUID", argStyle.UUID);
					}
					else
					{
						IPropertySet backgroundLayerStyleSettings = argMatchLookManager.GetBackgroundLayerStyleSettings(argV, matchLookPresetModel);
						if (backgroundLayerStyleSettings != null)
						{
							// A null result leaves matchLook as the empty set, so nothing is laid
							// over the settings later.
							matchLook = backgroundLayerStyleSettings;
						}
					}
				}
			}
			// The copy keeps only the special style properties; every other key is unset so that
			// PrepareStyleForVariant can refill it with values fitted to this variant.
			Style style = new Style(argStyle);
			foreach (string key in (from k in style.GetSetKeys()
				where !StyleBase.SpecialStyleProperties.Contains(k)
				select k).ToList())
			{
				style.UnsetValue(key);
			}
			style.SetValue("UUID", argStyle.UUID);
			style.SetValue("StyleName", argStyle.StyleName);
			style.StyleSource = argStyle.StyleSource;
			// Local adjustment layers added by the style take part in undo only when an undo
			// manager was given.
			bool undoableLaLayers = argUndoManager != null;
			PrepareStyleForVariant(argStyle, smartAdjustments, smartCrop, matchLook, argV, style, argColorProfileLibrary, argAiMaskingManager, argPreventLocalFilesManipulation, undoableLaLayers, argIsPreviewing, argAddLaLayersIfAny);
			if (laLayer != null)
			{
				// Keys are split by whether the layer accepts them under the variant's processing
				// engine. For example, with keys Exposure and Clarity where the layer accepts only
				// Exposure, Exposure is supported and Clarity is unsupported. Special style
				// properties are never counted as unsupported.
				string[] supportedKeys = style.GetSetKeys().Where((string k) => laLayer.IsPropertyAvailable(k, argV.ProcessingEngine)).ToArray();
				string[] unsupportedKeys = (from p in style.GetSetKeys().Except(supportedKeys)
					where !StyleBase.SpecialStyleProperties.Contains(p)
					select p).ToArray();
				if (unsupportedKeys.Any())
				{
					// A clone or heal layer rejects any style with unsupported keys, even when
					// partial application is allowed. Both early returns skip the color-profile
					// check below.
					if (laLayer.IsCloneOrHealLayer)
					{
						return new StyleApplicationResultInfo(StyleApplicationResultInfo.StyleSetterError.CantApplyToRepairLayer);
					}
					if (!argApplyPartialStyleWithUnsupportedSettingsToLocalAdjLayers)
					{
						return new StyleApplicationResultInfo(StyleApplicationResultInfo.StyleSetterError.StyleContainsSettingsThatAreUnsupportedOnLocalAdjLayers, unsupportedKeys);
					}
				}
				if (supportedKeys.Any())
				{
					// Only the supported subset is written to the layer; with partial application
					// allowed, the unsupported keys are dropped without an error.
					IReadOnlyPropertySet settingsAndValues = style.GetValues(supportedKeys);
					if (argUndoManager == null)
					{
						laLayer.SetValuesNotUndo(settingsAndValues);
					}
					else
					{
						laLayer.SetValues(settingsAndValues);
					}
				}
			}
			else
			{
				// With no target layer, the prepared copy is pushed onto the variant's style
				// stack, through the undo manager when there is one.
				AddVariantStyleAction addVariantStyleAction = new AddVariantStyleAction(argV, style);
				if (argUndoManager == null)
				{
					addVariantStyleAction.Do();
				}
				else
				{
					argUndoManager.Do(addVariantStyleAction);
				}
			}
			if (!argIsPreviewing)
			{
				// The source style carried a color profile but the prepared copy does not, so
				// preparation dropped it. The style is still applied and the result only warns
				// about it.
				bool styleHasColorProfile = ((IReadOnlyPropertySet)argStyle).Contains("ColorProfile");
				bool copyHasColorProfile = style.Contains("ColorProfile");
				if (styleHasColorProfile && !copyHasColorProfile)
				{
					styleApplicationResultInfo = new StyleApplicationResultInfo(StyleApplicationResultInfo.StyleSetterError.LocalIccNotFound);
				}
			}
			return styleApplicationResultInfo;
		}

		/// <summary>
		/// Turns the style into adjustment clipboard entries and pastes them into
		/// argCorrectedSettings in a fixed order. Geometry-affecting entries go first. A temporary
		/// style built from that result is then added to the variant while the crop and the
		/// remaining entries are pasted. The smart adjustment, crop and match-look sets are laid
		/// over the result last. Settings layout is suspended for the whole run and resumed with
		/// Nothing affected.
		/// </summary>
		private static void PrepareStyleForVariant(IStyle argStyle, IPropertySet argSmartAdjustments, IPropertySet argSmartCrop, IPropertySet argMatchLook, ICoreVariant argV, IPropertySet argCorrectedSettings, IColorProfileLibrary argColorProfileLibrary, MaskRegenerationManagers argAiMaskingManager, bool argPreventLocalFilesManipulation, bool argUndoableLaLayers, bool argIsPreviewing, bool argAddLaLayersIfAny = true)
		{
			AdjustmentsClipboardEntryList source = AdjustmentsClipboard.PropertySetToAdjustmentsClipboardEntryList(argStyle, argStyle.ProcessingEngine, doNotCopyZeroValues: false, argPreventLocalFilesManipulation, doUndoRedoForRetouchingAsWell: false, isStyle: true, argColorProfileLibrary, argAiMaskingManager);
			argV.Settings?.SuspendLayout();
			try
			{
				// Any entry touching at least one property classed as Geometry counts as
				// geometry-affecting.
				AdjustmentsClipboardEntry[] geometryAffectingEntries = source.Where((AdjustmentsClipboardEntry e) => e.AffectedProperties.Any((string p) => Variant.WhatDoesThePropertyAffect(p) == Variant.PropertyAffects.Geometry)).ToArray();
				AdjustmentsClipboardEntry cropEntry = source.FirstOrDefault((AdjustmentsClipboardEntry e) => e is AdjustmentsClipboardCropEntry);
				IEnumerable<AdjustmentsClipboardEntry> laLayerEntries = source.Where((AdjustmentsClipboardEntry e) => e is AdjustmentsClipboardRetouchingLayersEntry);
				IEnumerable<AdjustmentsClipboardEntry> denoiseEntries = source.Where((AdjustmentsClipboardEntry e) => e.AffectedProperties.Any((string p) => p == "DenoiseMethod" || p == "AIDenoiseAmount"));
				// Holds every entry except the crop entry and the geometry-affecting ones; denoise
				// entries stay in and are filtered inside the loop below.
				IEnumerable<AdjustmentsClipboardEntry> allEntriesBesidesGeometryAffectingAndDenoiseEntries = source.Where((AdjustmentsClipboardEntry e) => e != cropEntry).Except(geometryAffectingEntries).ToList();
				// During a preview, retouching-layer entries and denoise entries are not pasted.
				IEnumerable<AdjustmentsClipboardEntry> entriesSkippedWhilePreviewing = laLayerEntries.Concat(denoiseEntries);
				foreach (AdjustmentsClipboardEntry adjustmentsClipboardEntry in geometryAffectingEntries)
				{
					adjustmentsClipboardEntry.PasteToStyleLayer(argV, argCorrectedSettings);
				}
				// The temporary style holds the geometry settings pasted so far and gets a fresh
				// UUID, so it is not confused with any style already on the variant. It is added
				// without undo.
				Style style = Style.StyleFromPropertySet(argCorrectedSettings, argV.ProcessingEngine, StyleOrigins.ContainedInVariant);
				style.LocalAdjDescriptors = argStyle.LocalAdjDescriptors;
				style.UUID = Guid.NewGuid();
				new AddVariantStyleAction(argV, style).Do();
				try
				{
					if (cropEntry != null)
					{
						// The crop and the remaining entries are pasted while the temporary
						// geometry style is on the variant.
						cropEntry.PasteToStyleLayer(argV, argCorrectedSettings);
					}
					foreach (AdjustmentsClipboardEntry adjustmentsClipboardEntry in allEntriesBesidesGeometryAffectingAndDenoiseEntries)
					{
						if (argIsPreviewing && entriesSkippedWhilePreviewing.Contains(adjustmentsClipboardEntry))
						{
							continue;
						}
						// Denoise entries are pasted only when the variant's image supports
						// denoise; any other entry is pasted unconditionally.
						if (!denoiseEntries.Contains(adjustmentsClipboardEntry) || argV.CoreImage.DenoiseIsSupported())
						{
							adjustmentsClipboardEntry.PasteToStyleLayer(argV, argCorrectedSettings);
						}
					}
					// Later sets overwrite earlier ones: a key present in both the smart
					// adjustments and the match-look set ends up with the match-look value. All
					// three also override pasted entry values.
					argCorrectedSettings.SetValues(argSmartAdjustments);
					argCorrectedSettings.SetValues(argSmartCrop);
					argCorrectedSettings.SetValues(argMatchLook);
					if (argAddLaLayersIfAny)
					{
						StyleSetterMaskHelpers.AddLocalAdjustmentLayersToVariant(argV, argStyle.LocalAdjDescriptors, argAiMaskingManager, argIsPreviewing, argUndoableLaLayers);
					}
				}
				finally
				{
					// The finally block removes the temporary style, along with its local
					// adjustment layers and without undo, even if pasting throws.
					new RemoveVariantStyleAction(argV, style, undoable: false, inUndoableGroup: true, removeLaLayers: true).Do();
				}
			}
			finally
			{
				argV.Settings?.ResumeLayout(Variant.PropertyAffects.Nothing);
			}
		}

		/// <summary>
		/// Fills argTargetLayer with the style's settings fitted to the target variant. There are
		/// no smart, crop or match-look overlays and no masking manager, and added local adjustment
		/// layers are not undoable.
		/// </summary>
		public static void ApplyStyleToTargetLayer(IStyle argStyle, ICoreVariant argTargetVariant, IPropertySet argTargetLayer, IColorProfileLibrary argColorProfileLibrary)
		{
			PrepareStyleForVariant(argStyle, new PropertySet(), new PropertySet(), new PropertySet(), argTargetVariant, argTargetLayer, argColorProfileLibrary, null, argPreventLocalFilesManipulation: false, argUndoableLaLayers: false, argIsPreviewing: false);
		}

		private static void RemoveStyleInternal(IStyle argStyle, ICoreVariant argV, IUndoManager argUndoManager, bool argIsPreviewing, bool argRemoveLaLayers = true)
		{
			// The stored smart adjustments are cleared only when they were recorded for this
			// style's UUID; when previewing they are left alone.
			if (!argIsPreviewing && argV.Contains("CalculatedSmartAdjustments") && argV.GetValue<CalculatedSmartAdjustments>("CalculatedSmartAdjustments")?.StyleId == argStyle.UUID)
			{
				argV.UnsetValue("CalculatedSmartAdjustments");
			}
			bool undoable = argUndoManager != null;
			// The action is marked as part of an undoable group even when no undo manager is
			// given.
			RemoveVariantStyleAction removeVariantStyleAction = new RemoveVariantStyleAction(argV, argStyle, undoable, inUndoableGroup: true, argRemoveLaLayers);
			if (undoable)
			{
				argUndoManager?.Do(removeVariantStyleAction);
			}
			else
			{
				removeVariantStyleAction.Do();
			}
		}

		/// <summary>
		/// Entry point that dispatches on argAction. argNoUndo overrides the undo manager with
		/// null. Every apply action goes through AddStyle with local adjustment layers enabled and
		/// no activity.
		/// </summary>
		public static StyleApplicationErrorsPerVariant SetStyle(IStyle argStyle, bool argNoUndo, SetAction argAction, IUndoManager argUndoManager, string argUndoActionName, IColorProfileLibrary argColorProfileLibrary, bool argPreventLocalFilesManipulation, bool argPreserveStyleInstanceId, Func<ICoreVariant, bool> argIsEditableCheck, ILayerSelector argTargetLayerSelector, MaskRegenerationManagers argAiMaskingManager, IAICropManager argAICropManager, MatchLookManager argMatchLookManager, bool argApplyPartialStyleWithUnsupportedSettingsToLocalAdjLayers, IEnumerable<ICoreVariant> argVariants, bool argIsPreviewing = false, IReadOnlyDictionary<Guid, PropertySet> argSmartAdjustmentsCache = null)
		{
			if (argAction == SetAction.Nothing)
			{
				return new StyleApplicationErrorsPerVariant();
			}
			IUndoManager undoManager = (argNoUndo ? null : argUndoManager);
			if (argAction == SetAction.Remove)
			{
				return RemoveStyle(argStyle, undoManager, argUndoActionName, argPreserveStyleInstanceId, argIsEditableCheck, argRemoveLaLayers: true, argIsPreviewing, argVariants.ToArray());
			}
			ApplyStyleAction applyAction = ConvertToApplyOnly(argAction);
			return AddStyle(argStyle, applyAction, undoManager, argUndoActionName, argColorProfileLibrary, argPreventLocalFilesManipulation, argPreserveStyleInstanceId, argIsEditableCheck, argTargetLayerSelector, argAiMaskingManager, argMatchLookManager, argAICropManager, argApplyPartialStyleWithUnsupportedSettingsToLocalAdjLayers, argAddLaLayersIfAny: true, argIsPreviewing, argSmartAdjustmentsCache, null, argVariants.ToArray());
		}

		/// <summary>
		/// Applies the style to each variant in turn and returns the errors keyed by variant. If
		/// argActivity is given, cancelling it makes the method return an empty result; errors
		/// gathered so far are discarded and the analytics after the loop are skipped.
		/// </summary>
		public static StyleApplicationErrorsPerVariant AddStyle(IStyle argStyle, ApplyStyleAction argAction, IUndoManager argUndoManager, string argUndoActionName, IColorProfileLibrary argColorProfileLibrary, bool argPreventLocalFilesManipulation, bool argPreserveStyleInstanceId, Func<ICoreVariant, bool> argIsEditableCheck, ILayerSelector argTargetLayerSelector, MaskRegenerationManagers argAiMaskingManager, MatchLookManager argMatchLookManager, IAICropManager argAICropManager, bool argApplyPartialStyleWithUnsupportedSettingsToLocalAdjLayers, bool argAddLaLayersIfAny = true, bool argIsPreviewing = false, IReadOnlyDictionary<Guid, PropertySet> argSmartAdjustmentsCache = null, IActivity argActivity = null, params ICoreVariant[] argVariants)
		{
			StyleApplicationErrorsPerVariant styleApplicationErrorsPerVariant = new StyleApplicationErrorsPerVariant();
			AutoMaskingAnalyticsReporter analyticsReporter = new AutoMaskingAnalyticsReporter(new UserAnalyticsMonitorInstance());
			CombineMasksAnalyticsReporter masksCombinationReporter = new CombineMasksAnalyticsReporter(new UserAnalyticsMonitorInstance());
			if (!argIsPreviewing)
			{
				if (argStyle.IsMatchLookStyle() && argMatchLookManager != null)
				{
					StyleApplyAnalyticsReporter.TrackApplyMatchLookStyle(argTargetLayerSelector is LayerSelectorNewLayer || argMatchLookManager.ApplyToNewLayer, argVariants.Count());
				}
				else
				{
					StyleApplyAnalyticsReporter.TrackApplyStyle(argStyle.IsSmartStyle(), argStyle.IsStyleWithLayers(), argStyle.IsAICropStyle(), argVariants.Count());
				}
			}
			// Match-look styles always replace every style of the same source, whatever action was
			// requested.
			if (argStyle.IsMatchLookStyle())
			{
				argAction = ApplyStyleAction.ReplaceAllOfSameType;
			}
			try
			{
				if (argActivity != null)
				{
					argActivity.Start();
				}
				// When argUndoManager is non-null it is cast to IGroupingUndoManager, so it must
				// implement that interface. All changes for all variants then form one undo group
				// under argUndoActionName.
				using (((IGroupingUndoManager)argUndoManager)?.UndoGroupingKeepAllScope(argUndoActionName))
				{
					foreach (ICoreVariant coreVariant in argVariants)
					{
						if (argActivity != null)
						{
							argActivity.CurrentStep++;
							if (argActivity.State == ActivityState.IsCanceling)
							{
								return new StyleApplicationErrorsPerVariant();
							}
						}
						// Without preserving the instance, a fresh copy is made before each
						// variant. A library style is rebuilt with its descriptors, calculator and
						// AI references.
						if (!argPreserveStyleInstanceId)
						{
							argStyle = ((!(argStyle is IStyleInLibrary styleInLibrary)) ? new Style(argStyle) : StyleInLibrary.StyleFromPropertySet(styleInLibrary, styleInLibrary.ProcessingEngine, styleInLibrary.Origin, styleInLibrary.FullPathFilename, styleInLibrary.LocalAdjDescriptors, styleInLibrary.SmartAdjustmentsCalculator, styleInLibrary.AICropReference, styleInLibrary.AIColorGradingReference));
						}
						if (argIsEditableCheck != null && !argIsEditableCheck(coreVariant))
						{
							styleApplicationErrorsPerVariant.SetErrors(coreVariant, new StyleApplicationResultInfo(StyleApplicationResultInfo.StyleSetterError.VariantNotEditable));
							continue;
						}
						// The layer selector decides whether the style goes into a local
						// adjustment layer (laLayer non-null) or onto the style stack (laLayer
						// null). Any selector error skips AddStyleInternal for that variant.
						StyleApplicationResultInfo errors = new StyleApplicationResultInfo(StyleApplicationResultInfo.ConvertLayerSelectorErrorToStyleSetterError(argTargetLayerSelector.SelectLayer(coreVariant, out CoreLocalAdjustmentsLayer laLayer)));
						if (!errors.Any && laLayer != null)
						{
							// The chosen layer becomes the selected one. Its index is counted with
							// disabled layers included.
							coreVariant.LocalAdjustmentsLayers.SelectedLayerIndex = coreVariant.LocalAdjustmentsLayers.IndexOf(laLayer, argCountDisabledLayers: true);
						}
						if (!errors.Any)
						{
							if (laLayer == null)
							{
								// A variant that already carries a style with this UUID is skipped
								// without an error. This check, the layer limit and the replace
								// steps apply only to the style stack, not to a target layer.
								if (HasStyleAlready(argStyle.UUID, coreVariant))
								{
									continue;
								}
								// Every descriptor would become a new layer, so the limit is
								// checked against their count before anything is removed or added.
								if (argAddLaLayersIfAny && argStyle.LocalAdjDescriptors.Count > 0 && !coreVariant.LocalAdjustmentsLayers.CanMoreLayersBeAdded(argStyle.LocalAdjDescriptors.Count))
								{
									styleApplicationErrorsPerVariant.SetErrors(coreVariant, new StyleApplicationResultInfo(StyleApplicationResultInfo.StyleSetterError.MaxLayersReached));
									continue;
								}
								if (argAction == ApplyStyleAction.ReplaceAllOfSameType)
								{
									// Iterates over a deep-copied array, so removing styles from
									// the variant does not disturb the loop.
									Style[] styles = coreVariant.Settings.GetStylesDeepCopy().ToArray();
									foreach (Style style in styles)
									{
										if (style.StyleSource == argStyle.StyleSource)
										{
											RemoveStyleInternal(style, coreVariant, argUndoManager, argIsPreviewing);
										}
									}
								}
								if (argAction == ApplyStyleAction.ReplaceTopIfSameType)
								{
									// The last style in the list counts as the top of the stack;
									// it is removed only if its source matches.
									Style topStyle = coreVariant.Settings.GetStylesDeepCopy().LastOrDefault();
									if (topStyle != null && topStyle.StyleSource == argStyle.StyleSource)
									{
										RemoveStyleInternal(topStyle, coreVariant, argUndoManager, argIsPreviewing);
									}
								}
							}
							// This overwrites the selector result, which was empty on this path.
							errors = AddStyleInternal(argStyle, coreVariant, argUndoManager, argColorProfileLibrary, argPreventLocalFilesManipulation, laLayer, argAiMaskingManager, argAICropManager, argMatchLookManager, argApplyPartialStyleWithUnsupportedSettingsToLocalAdjLayers, argAddLaLayersIfAny, argIsPreviewing, argSmartAdjustmentsCache);
						}
						if (errors.Any)
						{
							styleApplicationErrorsPerVariant.SetErrors(coreVariant, errors);
						}
					}
				}
			}
			finally
			{
				if (argActivity != null)
				{
					argActivity.Stop();
				}
			}
			// Runs after the loop; with variantCount 3, each reporter receives 3, including
			// variants that were skipped or failed.
			int variantCount = argVariants.Count();
			if (argStyle.HasGeneratedMask() && !argIsPreviewing)
			{
				analyticsReporter.TrackStylesAction(argStyle, variantCount);
			}
			if (!argIsPreviewing)
			{
				masksCombinationReporter.TrackMasksCombinationFromStyle(argStyle, variantCount);
			}
			return styleApplicationErrorsPerVariant;
		}

		/// <summary>
		/// Removes the style from each editable variant inside one undo group. The only errors it
		/// records are VariantNotEditable; a variant without the style gets no error.
		/// </summary>
		public static StyleApplicationErrorsPerVariant RemoveStyle(IStyle argStyle, IUndoManager argUndoManager, string argUndoActionName, bool argPreserveStyleInstanceId, Func<ICoreVariant, bool> argIsEditableCheck, bool argRemoveLaLayers = true, bool argIsPreviewing = false, params ICoreVariant[] argVariants)
		{
			StyleApplicationErrorsPerVariant styleApplicationErrorsPerVariant = new StyleApplicationErrorsPerVariant();
			using (((IGroupingUndoManager)argUndoManager)?.UndoGroupingKeepAllScope(argUndoActionName))
			{
				foreach (ICoreVariant coreVariant in argVariants)
				{
					if (!argPreserveStyleInstanceId)
					{
						argStyle = new Style(argStyle);
					}
					if (argIsEditableCheck != null && !argIsEditableCheck(coreVariant))
					{
						styleApplicationErrorsPerVariant.SetErrors(coreVariant, new StyleApplicationResultInfo(StyleApplicationResultInfo.StyleSetterError.VariantNotEditable));
					}
					else
					{
						RemoveStyleInternal(argStyle, coreVariant, argUndoManager, argIsPreviewing, argRemoveLaLayers);
					}
				}
			}
			return styleApplicationErrorsPerVariant;
		}

		public static void RemoveStylesNotInEffect(ICoreVariant argVariant)
		{
			bool undoable = argVariant.UndoManager != null;
			// All remove actions are built from a deep copy before any runs, so removals cannot
			// change which styles are checked.
			RemoveVariantStyleAction[] removeActions = (from s in argVariant.Settings.GetStylesDeepCopy()
				where !IsStyleAffectingVariant(argVariant, s)
				select new RemoveVariantStyleAction(argVariant, s, undoable)).ToArray();
			foreach (RemoveVariantStyleAction removeVariantStyleAction in removeActions)
			{
				if (undoable)
				{
					argVariant.UndoManager?.Do(removeVariantStyleAction);
				}
				else
				{
					removeVariantStyleAction.Do();
				}
			}
		}

		/// <summary>
		/// A variant whose style list is null, because the variant or its settings are null, counts
		/// as lacking the style.
		/// </summary>
		public static ICoreVariant[] GetVariantsWithoutStyleApplied(Guid argStyleID, ICoreVariant[] argVariants)
		{
			return argVariants.Where(delegate(ICoreVariant v)
			{
				bool? hasStyle = GetVariantStyles(v)?.Any((Style s) => s.UUID == argStyleID);
				return !hasStyle.HasValue || !hasStyle.Value;
			}).ToArray();
		}

		public static bool HasStyleAlready(Guid argStyleID, ICoreVariant argVariant)
		{
			// Returns false when the style list is null, and true only if some style has the given
			// UUID.
			bool? hasStyle = GetVariantStyles(argVariant)?.Any((Style s) => s.UUID == argStyleID);
			return hasStyle.HasValue && hasStyle.Value;
		}

		public static IReadOnlyList<Style> GetVariantStyles(ICoreVariant argV)
		{
			if (argV == null)
			{
				return null;
			}
			// Returns deep copies, so callers can change the result without touching the variant.
			return argV.Settings?.GetStylesDeepCopy();
		}

		/// <summary>
		/// A style counts as in effect if the variant holds layers that came from it. Otherwise it
		/// counts only if one of its set keys is in PropertiesAffectingIsModified or, failing that,
		/// is a metadata property.
		/// </summary>
		private static bool IsStyleAffectingVariant(ICoreVariant argVariant, IReadOnlyPropertySet argStyleVariantLayer)
		{
			if (argVariant.Settings.VariantHasLayersFromStyle(argStyleVariantLayer))
			{
				return true;
			}
			System.Collections.ObjectModel.ReadOnlyCollection<string> keyCollection = argStyleVariantLayer.GetSetKeys();
			if (!Variant.PropertiesAffectingIsModified.Any(keyCollection.Contains))
			{
				return VariantPropertyStrings.MetaDataProperties.Any(keyCollection.Contains);
			}
			return true;
		}
	}
}
