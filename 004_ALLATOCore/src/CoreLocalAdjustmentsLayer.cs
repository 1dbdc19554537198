/*
 * Represents one local-adjustments layer whose values sit in a property store wrapped by the base
 * undo-aware property set, plus an optional mask whose cover parameters decide whether the layer
 * is a plain adjustment, a clone or a heal layer. Mask edits record an undo point before they run,
 * and the layer subscribes to the mask's events so that drawing or panning switches the cover type
 * to its quick form and finishing switches it back. Source and target points are read from and
 * written to the first entry of the mask's cover parameters, and the layer select point is kept
 * equal to the target. The owning variant must call UpdateOwningVariantInformation to supply
 * ParentVariant and UndoManager; without an undo manager, most operations apply their change
 * directly. Copies are made either by BinaryFormatter round-trips of the property set or by
 * FastClone, which rebuilds the layer and clones the mask separately.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using ImgCore;
using ALLATO.Common;
using ALLATO.Core.CrossPlatformWrapping;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Core.LocalAdjustments.UndoSupport;
using ALLATO.Core.Resources;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using CoreCloneMethodNative = ImgCore.IC_MaskCoverType;
using ALLATO.Common.ImageCore;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
	/// <summary>
	/// Every stored value lives in the wrapped property store under the name constants below, so
	/// serialization and FastClone only need to copy that store.
	/// </summary>
	[Serializable]
	public class CoreLocalAdjustmentsLayer :
		UndoPropertySet
		, ICoreLocalAdjustmentsLayer
		, ICoreLocalAdjustmentsLayerTypeSpecific
		, ICoreLocalAdjustmentsLayerProperties
		, IMaskedCoreLocalAdjustmentsLayer
		, IFeatherMaskOperationsCoreLocalAdjustmentsLayer
		, IRefineMaskOperationsCoreLocalAdjustmentsLayer
		, INotifyPropertyChanged
		, ICloneable
		, ISerializable
	{
		#region Property names

		/// <summary>
		/// These names are the keys in the property store and also the names raised in
		/// PropertyChanged; CloneLayerMethodProperty is only raised, because Method is worked out
		/// from the mask's cover parameters.
		/// </summary>
		public const String CloneLayerMethodProperty = "CloneMethod";
		public const String LocalAdjustmentsMaskProperty = "LocalAdjustmentsMask";
		public const String LayerNameProperty = "Name";
		public const String LayerEnabledProperty = "Enabled";
		public const String LayerOpacityProperty = "LayerOpacity";
		public const String LayerSelectPointProperty = "LayerSelectPoint";

		#endregion Property names

		/// <summary>
		/// True only while the public constructor runs, so OnPropertyChanged skips hooking up the
		/// mask; the constructor then calls HookUpMask once, after all values are set.
		/// </summary>
		private readonly Boolean m_initializing;

		/// <summary>
		/// The mask whose events this layer is subscribed to; comparing it with Mask shows whether
		/// the mask was replaced and the old one must be detached.
		/// </summary>
		private LocalAdjustmentsMask m_hookedUpMask;

		private ICoreVariant m_parentVariant;

		public static bool IsLaKey(string argKey)
		{
			return McLocalAdjustmentsLayerWrapper.IsLaKey(argKey);
		}

		/// <summary>
		/// Kept outside the property store, so neither GetObjectData nor FastClone carries it, and
		/// every copy starts at -1.
		/// </summary>
		[NonSerialized]
		private long m_databaseId = -1;

		/// <summary>
		///   Initializes a new instance of the CoreLocalAdjustmentsLayer class.
		/// </summary>
		public CoreLocalAdjustmentsLayer(IReadOnlyPropertySet argProperties = null) : base(new McLocalAdjustmentsLayerWrapper())
		{
			m_initializing = true;

			if (argProperties != null)
			{
				// The values must be in place before HookUpMask, because HookUpMask reads the mask
				// from them.
				SetValues(argProperties);
				HookUpMask();
			}

			// Runs whether or not values were supplied, so a new layer without an Enabled entry
			// gets one set to true.
			EnsureLayerEnabledIsSetToTrueForMacCompatability();
			m_initializing = false;
		}

		internal IMcDictionary McDictionary
		{
			get
			{
				// Relies on the store passed to the base constructor always being a
				// McLocalAdjustmentsLayerWrapper, which both constructors pass in.
				return ((McLocalAdjustmentsLayerWrapper)properties).McLayer;
			}
		}

		public Boolean IsCloneOrHealLayer
		{
			get
			{
				// A layer without a mask reports None from Method, so it counts as neither clone
				// nor heal here.
				return Method == CoreCloneMethod.Clone || Method == CoreCloneMethod.Heal;
			}
		}

		public String LayerName
		{
			get { return GetValue<String>(LayerNameProperty); }
			set { SetValue(LayerNameProperty, value); }
		}

		/// <summary>
		///   Gets or sets the mask used when adjusting an image
		/// </summary>
		[CanBeNull]
		public LocalAdjustmentsMask Mask
		{
			get
			{
				return GetValue<LocalAdjustmentsMask>(LocalAdjustmentsMaskProperty);
			}
			set
			{
				SetValue(LocalAdjustmentsMaskProperty, value);
			}
		}

		public Boolean LayerEnabled
		{
			get
			{
				Boolean enabled;
				// When no Enabled entry is stored, the layer counts as enabled.
				if (!TryGetValue(LayerEnabledProperty, out enabled))
				{
					enabled = true;
				}
				return enabled;
			}
			set
			{
				SetValue(LayerEnabledProperty, value);
			}
		}

		public Single LayerOpacity
		{
			get
			{
				return GetValue<float>(LayerOpacityProperty);
			}
			set
			{
				SetValue(LayerOpacityProperty, value);
			}
		}

		// Bit hackish, but saves so much overhead communicating the ID of the layer between different views using this
		internal long DatabaseId
		{
			get
			{
				return m_databaseId;
			}
			set
			{
				m_databaseId = value;
			}
		}

		public PointF LayerSelectPoint
		{
			get
			{
				return GetValue<PointF>(LayerSelectPointProperty);
			}
			private set
			{
				SetValue(LayerSelectPointProperty, value);
			}
		}

		public bool IsPropertyAvailable(string argPropertyName, CoProcessingEngine argEngine)
		{
			// A disabled layer reports every property as unavailable, whatever the method or
			// engine.
			return LayerEnabled && LocalAdjustmentsSupportVerification.IsPropertySupported(argPropertyName, Method, argEngine);
		}

		private void EnsureLayerEnabledIsSetToTrueForMacCompatability()
		{
			Boolean dummy;
			// Writes true only when the key is absent, so an explicit false that was loaded stays
			// false.
			if (!TryGetValue(LayerEnabledProperty, out dummy))
			{
				LayerEnabled = true;
			}
		}

		internal void SetMaskNoUndo(LocalAdjustmentsMask argMask)
		{
			// Writes straight to the wrapped store instead of going through the SetValue used by
			// the Mask setter.
			properties.SetValue(LocalAdjustmentsMaskProperty, argMask);
		}

		public void CreateMaskUndoPoint(string argUndoActionName, ICoreVariant argVariant)
		{
			LocalAdjustmentsMask maskBefore = Mask;
			// The undo point is silently skipped when there is no undo manager, no variant or no
			// mask.
			if (UndoManager != null && argVariant != null && maskBefore != null)
			{
				var layers = argVariant.LocalAdjustmentsLayers;

				if (layers != null)
				{
					// The action identifies the layer by its index in the variant, found by
					// reference, so a layer that is not in that variant's list gets no undo point.
					int indexOfLayer = layers.IndexOf(this, byReferenceCheck: true);

					if (indexOfLayer > -1)
					{
						UndoManager.Do(new UndoableMaskStateAction(argUndoActionName, argVariant, indexOfLayer));
					}
				}
			}
		}

		public void InvertMask([CanBeNull] ICoreVariant argVariant)
		{
			// Both the mask and the variant may be null here; the null-conditional calls turn
			// either case into doing nothing.
			PerformUndoableMaskContentChange(m => m?.Invert(argVariant?.CoreImage), argVariant, I18N.INVERT_MASK);
		}

		public void FillMask([CanBeNull] ICoreVariant argVariant)
		{
			PerformUndoableMaskContentChange(m => m?.Fill(argVariant?.CoreImage), argVariant, I18N.FILL_MASK);
		}

		public void FillMask([CanBeNull] ICoreVariant argVariant, float argDensity)
		{
			PerformUndoableMaskContentChange(m => m?.Fill(argDensity), argVariant, I18N.FILL_MASK);
		}

		public void ClearMask([CanBeNull] ICoreVariant argVariant)
		{
			PerformUndoableMaskContentChange(m => m?.Clear(), argVariant, I18N.CLEAR_MASK);
		}

		void PerformUndoableMaskContentChange([NotNull] Action<LocalAdjustmentsMask> argAction, [CanBeNull] ICoreVariant argVariant, string argUndoActionName)
		{
			// Without a variant none of the public mask edits change anything, not even the
			// notification.
			if (argVariant == null)
			{
				return;
			}

			// The undo point is recorded before the action runs, ahead of the mask change.
			CreateMaskUndoPoint(argUndoActionName, argVariant);

			Mask.IfNotNull(m => argAction(m));

			// Raised even when there is no mask, so listeners always see a change notification
			// after an edit that had a variant.
			MaskContentChanged();
		}

		public bool CreateFeatherMaskUndo([NotNull] ICoreImage argOwningImage)
		{
			// Mask must be non-null here, or the call throws.
			return Mask.CreateFeatherMaskUndo();
		}

		public void ApplyFeatherMask([NotNull] ICoreImage argOwningImage, float argRadius)
		{
			// A negative radius fails this test and falls through to the no-undo path, which also
			// ignores it, so a negative radius changes nothing.
			if (UndoManager != null && argRadius >= 0.0f)
			{
				// The handle is taken before the action runs so that FeatherMaskAction holds the
				// state to return to on undo.
				LocalAdjustmentsMaskHandle originalMaskHandle = Mask.GetOriginalMaskHandle;
				UndoManager.Do(new FeatherMaskAction(argOwningImage, this, argRadius, originalMaskHandle));
			}
			else
			{
				ApplyFeatherMaskNoUndo(argOwningImage, argRadius);
			}
		}

		internal void ApplyFeatherMaskNoUndo([NotNull] ICoreImage argOwningImage, float argRadius)
		{
			if (argRadius >= 0.0f)
			{
				Mask.ApplyFeatherMask(argOwningImage, argRadius);
				MaskContentChanged();
			}
		}

		public void FeatherMaskPreview([NotNull] float argRadius, CancellationToken argToken)
		{
			if (argRadius >= 0.0f)
			{
				// Only a preview: unlike ApplyFeatherMaskNoUndo it raises no mask change
				// notification.
				Mask.FeatherPreview(argRadius, argToken);
			}
		}

		public void CancelFeatherMask()
		{
			Mask.CancelFeather();
			// Raises a change so views redraw the mask without the preview.
			MaskContentChanged();
		}

		internal void FeatherMaskUndo(ICoreImage argOwningImage, LocalAdjustmentsMaskHandle argOriginalMaskHandle)
		{
			// Raises no change notification of its own.
			Mask.UndoFeatherMask(argOwningImage, argOriginalMaskHandle);
		}

		public IRefineMaskOperation CreateRefineMaskOperation([NotNull] ICoreImage argOwningImage, [NotNull] ref IC_ProcessSettings argProcessSettings)
		{
			return RefineMaskOperation.Create(argOwningImage, ref argProcessSettings, Mask);
		}

		/// <summary>
		/// This method should be careful not to change anything on the mask as it is called as an GPU operation from an image view.
		/// </summary>
		public void AddRefineMaskToUndo([NotNull] ICoreImage argOwningImage, [NotNull] IRefineMaskOperation argOperation, float argRadius)
		{
			// Without an undo manager the refine step is logged and not recorded at all.
			if (UndoManager == null)
			{
				Log.LogLineAndDebugFail("UndoManger was expected to have been set. Trying to add RefineMask to undo, but UndoManager is NULL");
				return;
			}
			var undoAction = new RefineMaskAction(argOwningImage, argOperation, argRadius, true);
			UndoManager.Do(undoAction);
		}

		/// <summary>
		/// Changes the adjustment layer to be either clone or heal type
		/// </summary>
		/// <param name="argNewMethod">The new method</param>
		public void ChangeLayerType(CoreCloneMethod argNewMethod)
		{
			// Null means the layer has no mask; the method type lives in the mask, so there is
			// nothing to change.
			IC_MaskCoverParameters? coverParameters = GetCoverParameters();
			if (coverParameters == null)
			{
				Log.LogLineApplication($"Changing {nameof(Method)} on layer failed because the cover parameters are null");
				return;
			}
			// The struct is copied out, changed and written back by SetCoverParameters, since
			// changing the copy alone would not reach the mask.
			var parameters = coverParameters.Value;

			var previousMethod = Convert(parameters.type);
			// Always writes the normal, non-quick type; for example Heal becomes heal_subtract.
			parameters.type = Convert(argNewMethod);

			SetCoverParameters(parameters);

			// Runs after the new type is written, so helpers that read TargetPoint or Method see
			// the new state.
			UpdateHandlesAfterChangingLayerType(previousMethod, argNewMethod);

			OnPropertyChanged(CloneLayerMethodProperty);
		}

		private void UpdateHandlesAfterChangingLayerType(CoreCloneMethod argFrom, CoreCloneMethod argTo)
		{
			if (ParentVariant == null || ParentVariant.CoreImage == null)
			{
				Log.LogLineAndDebugFail($"A valid not-null variant and image is prerequisite for {nameof(UpdateHandlesAfterChangingLayerType)}");
				return;
			}

			// Going from None to Clone or Heal turns the select point into the target and then
			// adds a source inside the crop or image if one is missing.
			if (argFrom == CoreCloneMethod.None)
			{
				if (argTo == CoreCloneMethod.Clone || argTo == CoreCloneMethod.Heal)
				{
					if (!LayerSelectPoint.IsEmpty)
					{
						// SetTarget without undo also copies the point back into the select point.
						SetTarget(LayerSelectPoint, false, null);
					}
					if (!TargetPoint.IsEmpty)
					{
						CreateSourceAndTargetPointIfTheyAreMissing(ParentVariant.CoreImage, ParentVariant.CropRawConstrained);
					}
				}
			}
			else if (argFrom == CoreCloneMethod.Clone || argFrom == CoreCloneMethod.Heal)
			{
				// Going from Clone or Heal to None keeps the target as the select point; switching
				// between Clone and Heal changes no points.
				if (argTo == CoreCloneMethod.None)
				{
					if (!TargetPoint.IsEmpty)
					{
						SetLayerSelectPointNoUndo(TargetPoint);
					}
				}
			}
		}

		/// <summary>
		/// Set this adjustment layers mask to a copy of the incoming layers mask.
		/// Important: When calling this method, undo will be enabled. 
		/// Argument argVariant cannot be NULL.
		/// </summary>
		/// <param name="argVariant">Should not be NULL</param>
		public void CopyMaskFromOtherLayer([NotNull] CoreLocalAdjustmentsLayer argSourceLayer, [NotNull] ICoreVariant argVariant)
		{
			// Each guard returns before the undo point, so a failed copy leaves neither a change
			// nor an undo entry.
			if (argSourceLayer == null || argVariant == null)
			{
				return;
			}

			var sourceMask = argSourceLayer.Mask;

			if (sourceMask == null)
			{
				Log.LogLineAndDebugFail("Source mask is NULL, when CopyMaskFromOtherLayer");
				return;
			}
			if (sourceMask.GetHandle() == null)
			{
				Log.LogLineAndDebugFail("Source mask handle is NULL, when CopyMaskFromOtherLayer");
				return;
			}

			if (argVariant.CoreImage == null)
			{
				Log.LogLineAndDebugFail("Cannot set mask selection points due to argVariant.CoreImage is NULL, when CopyMaskFromOtherLayer");
				return;
			}



			CreateMaskUndoPoint(I18N.MASK_COPY, argVariant);

			// The new mask is built from a clone of the source handle, so the two layers do not
			// share a mask.
			var newMask = LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(sourceMask.GetHandle());

			// When this layer already has a mask, its cover parameters win, so the layer keeps its
			// own type and points; a layer without a mask takes the source's.
			var coverParams = Mask != null ? Mask.GetCoverParameters() : sourceMask.GetCoverParameters();

			newMask.SetCoverParameters(coverParams);
			Mask = newMask;

			var sourceMethod = Convert(sourceMask.GetCoverParameters().type);
			// Read after the new mask is set, which holds the cover parameters picked above. For
			// example a heal layer copying from a plain layer stays Heal and takes its target from
			// the source's select point.
			var existingMethod = Method;

			if (sourceMethod == CoreCloneMethod.None)
			{
				UpdateSelectionPointsAfterCopyFromAdjustmentLayer(argVariant.CoreImage, argVariant.CropRawConstrained, argSourceLayer, existingMethod);
			}
			else
			{
				UpdateSelectionPointsAfterCopyFromRepairLayer(sourceMask, existingMethod);
			}

			// Heal cover parameters depend on the mask content, so they are refreshed after the
			// new mask is in place.
			if (Method == CoreCloneMethod.Heal)
			{
				UpdateHealLayerCoverParameters(argVariant.CoreImage);
			}
		}

		private void UpdateSelectionPointsAfterCopyFromAdjustmentLayer([NotNull] ICoreImage argImage, CropRectangle argCropRawConstrained, [NotNull] CoreLocalAdjustmentsLayer argSourceLayer, CoreCloneMethod argExistingMethod)
		{
			// A plain layer only takes the source's select point when it has none; a clone or heal
			// layer without a target uses it as the target and then gets a source.
			if (argExistingMethod == CoreCloneMethod.None)
			{
				if (LayerSelectPoint.IsEmpty)
				{
					LayerSelectPoint = argSourceLayer.LayerSelectPoint;
				}
			}
			else
			{
				if (TargetPoint.IsEmpty)
				{
					SetTarget(argSourceLayer.LayerSelectPoint, false, argImage);
					CreateSourceAndTargetPointIfTheyAreMissing(argImage, argCropRawConstrained);
				}
			}
		}

		private void UpdateSelectionPointsAfterCopyFromRepairLayer([NotNull] LocalAdjustmentsMask sourceMask, CoreCloneMethod argExistingMethod)
		{
			// A plain layer takes its select point from the source's first target; a clone or heal
			// layer without a target takes over the source's count and both point lists.
			if (argExistingMethod == CoreCloneMethod.None)
			{
				if (LayerSelectPoint.IsEmpty)
				{
					var sourceCoverParameters = sourceMask.GetCoverParameters();
					// A count of zero means the source has no stored pair, so there is no target
					// to take.
					if (sourceCoverParameters.count > 0)
					{
						var sourceStart = sourceCoverParameters.dst_pos[0];
						if (!sourceStart.IsEmpty())
						{
							SetLayerSelectPointNoUndo(sourceStart.ToPointF());
						}
					}
				}
			}
			else
			{
				if (TargetPoint.IsEmpty)
				{
					var sourceCoverParameters = sourceMask.GetCoverParameters();
					var currentCoverParameters = Mask.GetCoverParameters();

					currentCoverParameters.count = sourceCoverParameters.count;
					currentCoverParameters.dst_pos = sourceCoverParameters.dst_pos;
					currentCoverParameters.src_pos = sourceCoverParameters.src_pos;

					SetCoverParameters(currentCoverParameters);
					// Done without undo, since the mask copy already has its own undo point.
					SetLayerSelectPointNoUndo(sourceCoverParameters.dst_pos[0].ToPointF());
				}
			}
		}

		protected override void OnPropertyChanged(PropertyChangedEventArgs argE)
		{
			// Outside construction, any notification for the mask key rehooks; when only the
			// mask's content changed, HookUpMask finds the same mask and returns early.
			if (!m_initializing && argE.PropertyName == LocalAdjustmentsMaskProperty)
			{
				HookUpMask();
			}
			base.OnPropertyChanged(argE);
		}

		private void HookUpMask()
		{
			var newMask = Mask;
			if (m_hookedUpMask == newMask)
			{
				return;
			}

			var oldMask = m_hookedUpMask;
			if (oldMask != null)
			{
				// Only clears the old mask's variant when it still points at this layer's variant,
				// so a mask that was given to another variant keeps its own.
				if (oldMask.ParentVariant == ParentVariant)
				{
					oldMask.ParentVariant = null;
				}

				// The old mask is detached from all six events so it can no longer change or
				// notify this layer.
				oldMask.MaskContentChangedEvent -= MaskContentChanged;
				oldMask.DrawingDoneEvent -= MaskDrawingDone;
				oldMask.PanningDoneEvent -= MaskPanningDone;
				oldMask.PanningInProgressEvent -= MaskPanningInProgress;
				oldMask.PanStartedEvent -= MaskPanningStarted;
				oldMask.DrawingStartedEvent -= MaskDrawingStarted;
			}

			m_hookedUpMask = newMask;

			if (newMask == null)
			{
				return;
			}

			// The new mask gets the current variant here; later variant changes reach it through
			// the ParentVariant setter.
			newMask.ParentVariant = ParentVariant;

			newMask.MaskContentChangedEvent += MaskContentChanged;
			newMask.DrawingDoneEvent += MaskDrawingDone;
			newMask.PanningDoneEvent += MaskPanningDone;
			newMask.PanningInProgressEvent += MaskPanningInProgress;
			newMask.PanStartedEvent += MaskPanningStarted;
			newMask.DrawingStartedEvent += MaskDrawingStarted;
		}

		/// <summary>
		/// Panning and drawing switch to the quick cover type; MaskPanningDone and MaskDrawingDone
		/// switch back.
		/// </summary>
		private void MaskPanningStarted(object argSender, EventArgs argE)
		{
			if (IsCloneOrHealLayer)
			{
				SetCoverTypeQuick();
			}
		}

		private void MaskDrawingStarted()
		{
			if (IsCloneOrHealLayer)
			{
				SetCoverTypeQuick();
			}
		}

		public void SetCoverTypeQuick()
		{
			// Only clone and heal_subtract have quick forms; any other type is written back
			// unchanged. Mask must be non-null.
			var parameters = Mask.GetCoverParameters();
			if (parameters.type == CoreCloneMethodNative.clone)
			{
				parameters.type = CoreCloneMethodNative.clone_quick;
			}
			else if (parameters.type == CoreCloneMethodNative.heal_subtract)
			{
				parameters.type = CoreCloneMethodNative.heal_subtract_quick;
			}
			Mask.SetCoverParameters(parameters);
		}

		public void SetCoverTypeNormal()
		{
			// Reverses SetCoverTypeQuick; types that are already normal are written back as they
			// are.
			var parameters = Mask.GetCoverParameters();
			if (parameters.type == CoreCloneMethodNative.clone_quick)
			{
				parameters.type = CoreCloneMethodNative.clone;
			}
			else if (parameters.type == CoreCloneMethodNative.heal_subtract_quick)
			{
				parameters.type = CoreCloneMethodNative.heal_subtract;
			}
			Mask.SetCoverParameters(parameters);
		}

		public void SetLayerSelectPoint(PointF argPoint, ICoreImage argImage)
		{
			var undoManager = UndoManager;

			if (undoManager != null)
			{
				// The action is given both the current and the new point so it can restore the old
				// one on undo.
				undoManager.Do(new UndoAbleSetLayerSelectPointAction(this, LayerSelectPoint, argPoint, argImage));
			}
			else
			{
				SetLayerSelectPointNoUndo(argPoint);
			}
		}

		public void SetLayerSelectPointNoUndo(PointF argPoint)
		{
			// Skips writing a value that equals the current one.
			if (argPoint != LayerSelectPoint)
			{
				LayerSelectPoint = argPoint;
			}
		}

		protected virtual void MaskContentChanged()
		{
			OnPropertyChanged(LocalAdjustmentsMaskProperty);
		}

		protected virtual void MaskDrawingDone()
		{
			if (IsCloneOrHealLayer)
			{
				SetCoverTypeNormal();
			}
		}

		public void CreateLayerSelectPointIfMissing([CanBeNull] ICoreImage argImage)
		{
			var mask = Mask;
			if (mask == null)
			{
				Log.LogLineAndDebugFail("Mask is NULL when CreateLayerSelectPointIfMissing");
				return;
			}

			// An existing select point is kept; only a missing one is filled from the mask.
			if (!LayerSelectPoint.IsEmpty)
			{
				return;
			}

			PointF firstDrawingPoint = mask.GetArbitraryPointInMask();

			// An empty point means the mask has no drawn content to take a point from.
			if (firstDrawingPoint.IsEmpty)
			{
				Log.LogLineAndDebugFail("Warning. Could not set LayerSelectPoint from drawing path as firstDrawingPoint was missing. Path drawing was expected to have happened before invoking CreateLayerSelectPointIfMissing");
				return;
			}

			SetLayerSelectPoint(firstDrawingPoint, argImage);
		}

		public void CreateSourceAndTargetPointIfTheyAreMissing([NotNull] ICoreImage argCoreImage, CropRectangle argCropRawConstrained)
		{
			PointF[] viewInRaw;

			// The allowed area is the crop corners when a crop is set, otherwise the corners of
			// the full image.
			if (!argCropRawConstrained.IsEmpty)
			{
				viewInRaw = SourcePointLayout.GetCornersAsPointsFromCrop(argCropRawConstrained);
			}
			else
			{
				viewInRaw = SourcePointLayout.GetCornersAsPointsFromImageDimensions(argCoreImage.ImageDimensions);
			}

			CreateSourceAndTargetPointIfTheyAreMissing(argCoreImage, argCropRawConstrained, viewInRaw);
		}

		public void CreateSourceAndTargetPointIfTheyAreMissing([NotNull] ICoreImage argCoreImage, CropRectangle argCropRawConstrained, [NotNull] PointF[] argViewInRaw)
		{
			// The bounding box of the given points. For example corners (100,50) and (900,650)
			// give x 100, y 50, width 800, height 600.
			var minViewX = argViewInRaw.Min(p => p.X);
			var minViewY = argViewInRaw.Min(p => p.Y);
			var width = argViewInRaw.Max(p => p.X) - minViewX;
			var height = argViewInRaw.Max(p => p.Y) - minViewY;

			var viewRectInRaw = new RectangleF(minViewX, minViewY, width, height);

			var actualRectInRaw = viewRectInRaw;

			if (!argCropRawConstrained.IsEmpty)
			{
				RectangleF cropInRaw = new RectangleF(argCropRawConstrained.Left,
													  argCropRawConstrained.Top,
													  argCropRawConstrained.Width,
													  argCropRawConstrained.Height);

				// Trims the box to the crop; with the box above and a crop of (0,0,500,400) the
				// result is (100,50,400,350). Without overlap RectangleF makes it empty.
				actualRectInRaw.Intersect(cropInRaw);
			}

			PointF[] allowedArea = SourcePointLayout.GetCornersAsPointsFromRectangle(actualRectInRaw);

			CreateSourceAndTargetPointIfTheyAreMissing(argCoreImage, allowedArea);
		}

		private void CreateSourceAndTargetPointIfTheyAreMissing([CanBeNull] ICoreImage argImage, [NotNull] PointF[] argAllowedArea)
		{
			LocalAdjustmentsMask mask = Mask;
			if (mask == null)
			{
				return;
			}

			// A copy of the parameters read before SetTarget below; only its source entry is
			// checked after that call.
			var parameters = mask.GetCoverParameters();
			if (parameters.dst_pos == null)
			{
				return;
			}

			// The target is filled first because the source position is worked out from
			// TargetPoint.
			if (parameters.dst_pos[0].IsEmpty())
			{
				SetTarget(mask.GetArbitraryPointInMask(), false, argImage);
			}

			if (parameters.src_pos[0].IsEmpty())
			{
				// An empty allowed area would give CalculateSourcePoint nothing to place the
				// source in.
				if (argAllowedArea.Length == 0)
				{
					Log.LogLineAndDebugFail("Source point cannot be created due to argAllowedArea.Length == 0, in " + nameof(CreateSourceAndTargetPointIfTheyAreMissing));
					return;
				}

				var sourcePoint = SourcePointLayout.CalculateSourcePoint(TargetPoint, argAllowedArea);
				SetSource(sourcePoint, false, argImage);
			}
		}

		protected virtual void MaskPanningInProgress(object argSender, LocalAdjustmentsMask.PanningDoneEventArgs argE)
		{
			// Marked undoable, so with an undo manager present each panning update goes through it
			// as its own step.
			SetTarget(new PointF(argE.RawPosX, argE.RawPosY), true, argE.Img);
		}

		protected virtual void MaskPanningDone(object argSender, EventArgs argE)
		{
			// Ends the quick cover type that MaskPanningStarted switched on.
			if (IsCloneOrHealLayer)
			{
				SetCoverTypeNormal();
			}
		}

		public PointF SourcePoint
		{
			get
			{
				IC_MaskCoverParameters? parameters = GetCoverParameters();
				var sourcePos = parameters?.src_pos;
				// Without a mask or source list the result is PointF.Empty; only the first pair is
				// read.
				if (sourcePos != null)
				{
					IC_POINTF firstPoint = sourcePos[0];
					return firstPoint.ToPointF();
				}
				return PointF.Empty;
			}
		}

		public PointF TargetPoint
		{
			get
			{
				IC_MaskCoverParameters? parameters = GetCoverParameters();
				if (parameters?.dst_pos != null)
				{
					IC_POINTF firstPoint = parameters.Value.dst_pos[0];
					return firstPoint.ToPointF();
				}
				// Without target data the result is (-1,-1) rather than PointF.Empty, so an
				// IsEmpty test on it reports false.
				return new PointF(-1, -1);
			}
		}

		private IC_MaskCoverParameters? GetCoverParameters()
		{
			// Each read of Method, SourcePoint or TargetPoint on a layer without a mask passes
			// through here and logs.
			if (Mask == null)
			{
				Log.LogLineAndDebugFail($"{nameof(GetCoverParameters)}() Failed due to {nameof(Mask)} == null");
				return null;
			}
			return Mask.GetCoverParameters();
		}

		private void SetCoverParameters(IC_MaskCoverParameters argParams)
		{
			// Mask must be non-null; callers check GetCoverParameters first.
			Mask.SetCoverParameters(argParams);
		}

		public void SetSource(PointF argPoint, bool argUndoable, [CanBeNull] ICoreImage argImage)
		{
			UndoManager undoManager = UndoManager;

			// On the undo path the action applies the change, so this method writes nothing
			// itself.
			if (argUndoable && undoManager != null)
			{
				undoManager.Do(new UndoAbleSetSourceAndTargetAction(this, SourcePoint, argPoint, argImage));
				return;
			}

			IC_MaskCoverParameters? parameters = GetCoverParameters();
			if (parameters?.src_pos == null)
			{
				Log.LogLineApplication($"{nameof(SetSource)} on layer failed because the cover parameters are null on img {argImage?.FileName ?? string.Empty}");
				return;
			}

			var newParameters = parameters.Value;
			// Writes only entry zero and sets count to 1, so the layer keeps a single source and
			// target pair.
			newParameters.src_pos[0] = argPoint.ToIC_POINTF();
			newParameters.count = 1;
			SetCoverParameters(newParameters);
		}

		public void SetTarget(PointF argPoint, bool argUndoable, [CanBeNull] ICoreImage argImage)
		{
			UndoManager undoManager = UndoManager;

			if (argUndoable && undoManager != null)
			{
				// The source is passed as both old and new, so undo restores only the target.
				undoManager.Do(new UndoAbleSetSourceAndTargetAction(this, SourcePoint, SourcePoint, argImage, TargetPoint, argPoint));
				return;
			}
			IC_MaskCoverParameters? parameters = GetCoverParameters();
			if (parameters == null)
			{
				Log.LogLineApplication($"{nameof(SetTarget)} on layer failed because the cover parameters are null on img {argImage?.FileName ?? string.Empty}");
				return;
			}

			var newParameters = parameters.Value;
			newParameters.dst_pos[0] = argPoint.ToIC_POINTF();
			newParameters.count = 1;
			SetCoverParameters(newParameters);

			// Keeps the select point equal to the new target without recording undo.
			SetLayerSelectPointNoUndo(argPoint);
		}

		public void SetSourceAndTranslateTarget(PointF argSourcePoint, bool argUndoable, ICoreImage argImg)
		{
			var target = TargetPoint;
			var source = SourcePoint;
			// Moves the target by the same offset as the source. Source (10,10), target (50,20),
			// new source (15,30) give offset (5,20) and new target (55,40).
			var newTarget = new PointF
			{
				X = target.X + argSourcePoint.X - source.X,
				Y = target.Y + argSourcePoint.Y - source.Y
			};
			// The called method works the source back out from the new target: 10+55-50 = 15 and
			// 10+40-20 = 30, giving the requested source.
			SetTargetAndTranslateSource(newTarget, argUndoable, argImg);
		}

		public void SetTargetAndTranslateSource(PointF argTargetPoint, bool argUndoable, ICoreImage argImg)
		{
			var target = TargetPoint;
			var source = SourcePoint;
			var newSource = new PointF
			{
				X = source.X + argTargetPoint.X - target.X,
				Y = source.Y + argTargetPoint.Y - target.Y
			};

			// The action is built in both cases, so the no-undo path runs the same code through
			// action.Do.
			var action = new UndoAbleSetSourceAndTargetAction(this, source, newSource, argImg, TargetPoint, argTargetPoint);

			UndoManager undoManager = UndoManager;
			if (argUndoable && undoManager != null)
			{
				undoManager.Do(action);
				return;
			}

			action.Do();
		}

		public void UpdateHealLayerCoverParameters([NotNull] ICoreImage argImage)
		{

			if (Mask == null)
			{
				return;
			}

			var handle = Mask.GetHandle();
			if (handle == null)
			{
				Log.LogLineAndDebugFail($"Error: {nameof(UpdateHealLayerCoverParameters)} failed because mask handle is null");
				return;
			}

			// A false result is only logged; the layer keeps going with its current parameters.
			bool success = MaskCoverFunc.UpdateHealLayerCoverParametersIfNeeded(argImage, handle);

			if (!success)
			{
				Log.LogLineAndDebugFail($"Warning: Could not update heal cover parameters when {nameof(UpdateHealLayerCoverParameters)}");
			}
		}

		protected CoreLocalAdjustmentsLayer(SerializationInfo info, StreamingContext context) : base(new McLocalAdjustmentsLayerWrapper())
		{
			try
			{
				// The whole property set comes as one nested BinaryFormatter byte array under the
				// SerializedPropertiesName key.
				var serializedDict = (byte[])info.GetValue(SerializedPropertiesName, typeof(byte[]));

				var props = DeserializeFromByteArray<PropertySet>(serializedDict);
				this.SetValues(props.GetValues());
				HookUpMask();
			}
			catch (Exception e)
			{
				// A failure is logged and the layer is left with whatever values were set before
				// the exception.
				Log.LogLineAndDebugFail(Log.TraceLevel.Fatal, Log.TraceTag.General, "Failed deserializing CoreLocalAdjustmentsLayer: " + e);
			}
		}

		private const String SerializedPropertiesName = "serializedProperties";
		private const String SerializedLayerUUID = "serializedLayerUUID";
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			try
			{
				// Only property values are written, so ParentVariant and DatabaseId are not part
				// of the stream.
				var propertySet = new PropertySet();
				propertySet.SetValues(GetValues());
				info.AddValue(SerializedPropertiesName, SerializeToByteArray(propertySet));
			}
			catch (Exception e)
			{
				Log.LogLineAndDebugFail(Log.TraceLevel.Fatal, Log.TraceTag.General, "Failed serializing CoreLocalAdjustmentsLayer: " + e);
			}
		}

		private byte[] SerializeToByteArray(object argObj)
		{
			using (var ms = new MemoryStream())
			{
				var bf = new BinaryFormatter();
				bf.Serialize(ms, argObj);
				byte[] byteArray = ms.ToArray();
				return byteArray;
			}
		}


		private T1 DeserializeFromByteArray<T1>(byte[] argData)
		{
			using (var ms = new MemoryStream(argData))
			{
				var bf = new BinaryFormatter();
				T1 retVal = (T1)bf.Deserialize(ms);
				return retVal;
			}
		}

		public Object Clone()
		{
			using (var ms = new MemoryStream())
			{
				var bf = new BinaryFormatter();
				bf.Serialize(ms, this);
				ms.Seek(0, SeekOrigin.Begin);
				// A full round-trip through GetObjectData and the protected constructor, so the
				// copy has no ParentVariant and only what the property set holds.
				var graph = bf.Deserialize(ms);

				return graph;
			}
		}

		public CoreLocalAdjustmentsLayer FastClone()
		{
			// The mask is left out here so the copy does not share it; it is cloned separately
			// below.
			var keys = GetSetKeys()
				.Where(k => k != LocalAdjustmentsMaskProperty)
				.ToArray();

			var result = new CoreLocalAdjustmentsLayer(GetValues(keys));
			LocalAdjustmentsMask currentMask = Mask;

			if (currentMask != null)
			{
				// Set through the Mask setter after construction, so OnPropertyChanged hooks up
				// the cloned mask; the copy has no variant yet.
				result.Mask = currentMask.Clone();
			}

			return result;
		}

		public CoreCloneMethod Method
		{
			get
			{
				IC_MaskCoverParameters? parameters = GetCoverParameters();

				// Quick cover types report as their normal method, and a layer without a mask
				// reports None.
				IC_MaskCoverType? method = parameters?.type;

				if (method == null)
				{
					Log.LogLineApplication($"{nameof(Method)} returns {nameof(CoreCloneMethod.None)} because the cover parameters are null");
					return CoreCloneMethod.None;
				}

				return Convert(method.Value);
			}
		}

		public bool HasBufferedDrawingOperations()
		{
			bool hasOps = Mask?.HasBufferedDrawingOperations() ?? false;
			return hasOps;
		}

		public void PerformBufferedDrawingOperations([CanBeNull] ImageCoreImageHandle argImgHandle, ref IC_ProcessSettings argIcProcSett)
		{
			Mask?.PerformBufferedDrawingOperations(argImgHandle, ref argIcProcSett);
		}

		public virtual void FillProcessSettings(int argIndex, ICoreImage argContextImage, bool argPreparingSettingsForUpdateApi, ref IC_ProcessSettings argIcProcSett)
		{
			var mask = Mask;
			// A handle is passed only when both a mask and a context image exist.
			LocalAdjustmentsMaskHandle maskHandle = (mask != null && argContextImage != null) ? mask.GetHandle() : null;

			// With no handle and no update-API preparation the slot at argIndex is left untouched.
			if (maskHandle == null && !argPreparingSettingsForUpdateApi)
			{
				return;
			}

			if (maskHandle != null)
			{
				argIcProcSett.SetLocalAdjustmentsMaskHandle(argIndex, maskHandle);
			}

			// The settings struct is read, filled and written back, so filling the copy alone
			// would not change argIcProcSett.
			var localSettings = argIcProcSett.GetLocalAdjustmentsSettings(argIndex);

			IcSettingsFillerWrapper.GetMaskSettings(McDictionary as McLocalAdjustmentsLayer, ref localSettings, argPreparingSettingsForUpdateApi);

			argIcProcSett.SetLocalAdjustmentsSettings(argIndex, ref localSettings);
		}

		#region Variant mylifestyle

		public ICoreVariant ParentVariant
		{
			get
			{
				return m_parentVariant;
			}
			private set
			{
				m_parentVariant = value;
				// Keeps the hooked mask's variant in step with the layer's.
				m_hookedUpMask.IfNotNull(m => m.ParentVariant = ParentVariant);
			}
		}

		/// <summary>
		/// For use by the variant owning this layer only, when adding it to the collection of layers.
		/// </summary>
		public void UpdateOwningVariantInformation(ICoreVariant argCoreVariant, UndoManager argUndoManager)
		{
			// The undo-aware paths across this class only record actions once an undo manager has
			// been set here.
			ParentVariant = argCoreVariant;
			UndoManager = argUndoManager;
		}

		#endregion Variant mylifestyle

		#region Convert helpers

		private static CoreCloneMethod Convert(IC_MaskCoverType argMaskCoverType)
		{
			// Quick and normal native types map to the same method; an unknown value throws, which
			// the Method getter passes on to its caller.
			switch (argMaskCoverType)
			{
				case CoreCloneMethodNative.none:
					return CoreCloneMethod.None;
				case CoreCloneMethodNative.clone:
				case CoreCloneMethodNative.clone_quick:
					return CoreCloneMethod.Clone;
				case CoreCloneMethodNative.heal_subtract:
				case CoreCloneMethodNative.heal_subtract_quick:
					return CoreCloneMethod.Heal;
				default:
					throw new ArgumentOutOfRangeException("Unknown CoreCloneMethod");
			}
		}

		private static IC_MaskCoverType Convert(CoreCloneMethod argNewMethod)
		{
			// Always returns a normal type, never a quick one; quick types are only set by
			// SetCoverTypeQuick.
			switch (argNewMethod)
			{
				case CoreCloneMethod.None:
					return CoreCloneMethodNative.none;
				case CoreCloneMethod.Clone:
					return CoreCloneMethodNative.clone;
				case CoreCloneMethod.Heal:
					return CoreCloneMethodNative.heal_subtract;
				default:
					throw new ArgumentOutOfRangeException(nameof(argNewMethod));
			}
		}

		#endregion Convert helpers
	}
}
