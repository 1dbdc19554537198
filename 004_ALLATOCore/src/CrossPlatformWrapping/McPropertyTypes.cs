/*
 * Adapters that read and write typed values in an IMcDictionary, each keyed by an int property id.
 * Most classes pass a pair of lambdas to McPropertyGenericBase<T>: a try-get that reports through
 * its bool result whether the id holds a value, and a setter that writes one. The classes in the
 * second region derive from McProperty directly and override TryGetValue and SetValue, trading
 * values as object. Those overrides return false when the dictionary has no entry, and SetValue
 * casts the incoming object to the expected type. McPropertyChormaAber maps one value onto two
 * ids, so it also overrides IsPropertySet and ResetProperty to check and clear both ids together.
 */
using System;
using ALLATO.Common.ImageCore;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ALLATO.Common;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using static ALLATO.Core.SpotRemovalList;
using ALLATO.Core.Correspondence;

namespace ALLATO.Core.CrossPlatformWrapping
{
  #region Predefined property types

  internal class McPropertyString : McPropertyGenericBase<string>
  {
    /// <summary>
    /// The try-get lambda lists its parameter types, including the out value, while the setter
    /// lambda takes its types from the base constructor's parameter.
    /// </summary>
    public McPropertyString(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out string r) => l.TryGetString(e, out r), (l, e, v) => l.SetString(e, v)) { }
  }

	internal class McPropertySideCarID : McPropertyGenericBase<McSideCarID>
	{
		/// <summary>
		/// A McSideCarID goes through the dictionary's sidecar-name accessors, not through a
		/// dedicated id accessor.
		/// </summary>
		public McPropertySideCarID(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out McSideCarID r) => l.TryGetSideCarName(e, out r), (l, e, v) => l.SetSideCarName(e, v)) { }
	}

  internal class McPropertyBool : McPropertyGenericBase<bool>
  {
    public McPropertyBool(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out bool r) => l.TryGetBool(e, out r), (l, e, v) => l.SetBool(e, v)) { }
  }

  internal class McPropertyCropRectangle : McPropertyGenericBase<CropRectangle>
  {
    public McPropertyCropRectangle(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out CropRectangle r) => l.TryGetCropRectangle(e, out r), (l, e, v) => l.SetCropRectangle(e, v)) { }
  }

  internal class McPropertyRetouchingFace : McPropertyGenericBase<McRetouchingFace>
  {
    public McPropertyRetouchingFace(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out McRetouchingFace r) => l.TryGetRetouchingFace(e, out r), (l, e, v) => l.SetRetouchingFace(e, v)) { }
  }

  internal class McPropertyCameraRawCropRectangle : McPropertyGenericBase<CameraRawCropRectangle>
  {
    public McPropertyCameraRawCropRectangle(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out CameraRawCropRectangle r) => l.TryGetCameraRawCropRectangle(e, out r), (l, e, v) => l.SetCameraRawCropRectangle(e, v)) { }
  }

  internal class McPropertyDrawingSizeF : McPropertyGenericBase<SizeF>
  {
    public McPropertyDrawingSizeF(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out SizeF r) => l.TryGetDrawingSizeF(e, out r), (l, e, v) => l.SetDrawingSizeF(e, v)) { }
  }

  internal class McPropertyDrawingRectangleF : McPropertyGenericBase<RectangleF>
  {
    public McPropertyDrawingRectangleF(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out RectangleF r) => l.TryGetDrawingRectangleF(e, out r), (l, e, v) => l.SetDrawingRectangleF(e, v)) { }
  }

  internal class McPropertyGuid : McPropertyGenericBase<Guid>
  {
    /// <summary>
    /// A named static method lets both constructors share one write path, so only the read side can
    /// vary.
    /// </summary>
    private static void Setter(IMcDictionary l, int e, Guid v) => l.SetGuid(e, v);
    public McPropertyGuid(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out Guid r) => l.TryGetGuid(e, out r), Setter) { }
    /// <summary>
    /// A subclass can supply its own try-get delegate here while writes still go through SetGuid.
    /// </summary>
    protected McPropertyGuid(int argPropertyEnumName, TryGetDelegate<Guid> DelegateTry) : base(argPropertyEnumName, DelegateTry, Setter) { }
  }

  internal class McPropertyFloat : McPropertyGenericBase<float>
  {
    public McPropertyFloat(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out float r) => l.TryGetFloat(e, out r), (l, e, v) => l.SetFloat(e, v)) { }
  }

  internal class McPropertyInt : McPropertyGenericBase<int>
  {
    public McPropertyInt(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out int r) => l.TryGetInt(e, out r), (l, e, v) => l.SetInt(e, v)) { }
  }

  internal class McPropertySpots : McPropertyGenericBase<ImmutableList<Spot>>
  {
    public McPropertySpots(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out ImmutableList<Spot> r) => l.TryGetSpotList(e, out r), (l, e, v) => l.SetSpotList(e, v)) { }
  }

  internal class McPropertyAdditiveMetadata : McPropertyGenericBase<List<string>>
  {
    /// <summary>
    /// Stores the additive metadata as a list of strings; McPropertyAdditiveMetadataStringRep
    /// reaches the same kind of data through the string-representation accessors.
    /// </summary>
    public McPropertyAdditiveMetadata(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out List<string> r) => l.TryGetMetadataAdditiveProperty(e, out r), (l, e, v) => l.SetMetadataAdditiveProperty(e, v)) { }
  }

  internal class McPropertyAdditiveMetadataStringRep : McPropertyGenericBase<string>
  {
    public McPropertyAdditiveMetadataStringRep(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out string r) => l.TryGetMetadataAdditivePropertyStringRep(e, out r), (l, e, v) => l.SetMetadataAdditivePropertyStringRep(e, v)) { }
  }

  internal class McPropertyCorrespondingPoints : McPropertyGenericBase<ImmutableList<CorrespondingPoint>>
  {
    public McPropertyCorrespondingPoints(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out ImmutableList<CorrespondingPoint> r) => l.TryGetCorrespondingPointList(e, out r), (l, e, v) => l.SetCorrespondingPointList(e, v)) { }
  }

  internal class McPropertyPointList : McPropertyGenericBase<PointF[]>
  {
    /// <summary>
    /// A null array is replaced by an empty one before the write, so SetPointList never receives
    /// null from this adapter.
    /// </summary>
    public McPropertyPointList(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out PointF[] r) => l.TryGetPointList(e, out r), (l, e, v) => l.SetPointList(e, v ?? new PointF[0])) { }
  }

  internal class McPropertyImmutablePoint : McPropertyGenericBase<ImmutablePoint>
  {
    public McPropertyImmutablePoint(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out ImmutablePoint r) => l.TryGetImmutablePoint(e, out r), (l, e, v) => l.SetImmutablePoint(e, v)) { }
  }

  internal class McPropertyPoint : McPropertyGenericBase<PointF>
  {
    public McPropertyPoint(int argPropertyEnumName) : base(argPropertyEnumName, (IMcDictionary l, int e, out PointF r) => l.TryGetPoint(e, out r), (l, e, v) => l.SetPoint(e, v)) { }
  }

  #endregion

  #region C1 custom property type handling

  /// <summary>
  /// Exposes a single PointF that the dictionary stores as a point list.
  /// </summary>
  internal class McPropertyPointListOfSinglePoint : McProperty
	{
		public McPropertyPointListOfSinglePoint(int argPropertyEnumName) : base(argPropertyEnumName)
		{
		}

		public override bool TryGetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, out object argValue)
		{
			if (!argMcLayer.TryGetPointList(PropertyEnumName, out var point))
			{
				argValue = null;
				return false;
			}
			// A stored list that exists but is empty still yields true, with the value
			// default(PointF), which is (0, 0); only a missing entry returns false.
			argValue = point.FirstOrDefault();
			return true;
		}
		
		public override void SetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, object argValue)
		{
			// The value must be a boxed PointF, since unboxing null or another type throws; it is
			// written as a one-element array, so reading it back gives that point as the first
			// element.
			argMcLayer.SetPointList(PropertyEnumName, new[] {(PointF) argValue});
		}
	}

	internal class McPropertyColorRGB : McProperty
	{
		public McPropertyColorRGB(int argPropertyEnumName) : base(argPropertyEnumName)
		{
		}

		public override bool TryGetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, out object argValue)
		{
			if (!argMcLayer.TryGetColorRGB(PropertyEnumName, out var color))
			{
				argValue = null;
				return false;
			}
			argValue = color;
			return true;
		}

		public override void SetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, object argValue)
		{
			// The cast throws if the value is not a ColorRGB, so the caller must pass the right
			// type.
			var intColor = (ColorRGB) argValue;
			argMcLayer.SetColorRGB(PropertyEnumName, intColor);
		}
	}

	/// <summary>
	/// Combines a red and a blue correction curve, each stored as a point list under its own id,
	/// into one ChromaticAberration value.
	/// </summary>
	internal class McPropertyChormaAber : McProperty
	{
		private readonly int m_redShift;
		private readonly int m_blueShift;

		/// <summary>
		/// The ids go to the base in blue, red order, and this is the list that IsPropertySet
		/// iterates; the fields keep each id by role for reads and writes.
		/// </summary>
		public McPropertyChormaAber(int argPropertyEnumNameBlue, int argPropertyEnumNameRed) : base(new[] {argPropertyEnumNameBlue, argPropertyEnumNameRed})
		{
			m_redShift = argPropertyEnumNameRed;
			m_blueShift = argPropertyEnumNameBlue;
		}

		public override bool TryGetValue(IMcDictionary argLayer, Dictionary<string, object> argNotCrossPlatformLayer, out object argValue)
		{
			var chromaticAberration = new ChromaticAberration();
			// The || short-circuits, so when red is missing blue is never read. If either lookup
			// fails, the result is false, but argValue is still a ChromaticAberration with two
			// empty curves rather than null.
			if (!argLayer.TryGetPointList(m_redShift, out var red) || !argLayer.TryGetPointList(m_blueShift, out var blue))
			{
				red = new PointF[0];
				blue = new PointF[0];
				chromaticAberration.BlueCurve = blue;
				chromaticAberration.RedCurve = red;
				argValue = chromaticAberration;
				return false;
			}
			chromaticAberration.BlueCurve = blue;
			chromaticAberration.RedCurve = red;
			argValue = chromaticAberration;
			return true;
		}

		public override void SetValue(IMcDictionary argLayer, Dictionary<string, object> argNotCrossPlatformLayer, object argValue)
		{
			// Casting to the nullable struct lets a null argValue through as HasValue == false,
			// whereas a non-null object of another type throws.
			var chromaticAberration = (ChromaticAberration?) argValue;
			PointF[] reds, blues;
			if (!chromaticAberration.HasValue)
			{
				reds = null;
				blues = null;
			}
			else
			{
				reds = chromaticAberration.Value.RedCurve;
				blues = chromaticAberration.Value.BlueCurve;
			}
			// Null curves become empty arrays, so a null value writes empty red and blue lists
			// rather than leaving stale curves. For example, SetValue(layer, dict, null) stores
			// PointF[0] under both ids.
			argLayer.SetPointList(m_redShift, reds ?? new PointF[0]);
			argLayer.SetPointList(m_blueShift, blues ?? new PointF[0]);
		}

		public override bool IsPropertySet([NotNull] IMcDictionary argMcLayer, [NotNull] Dictionary<string, object> argNotCrossPlatformLayer)
		{
			// True only when both ids are set; a layer holding just the red curve counts as unset,
			// which matches TryGetValue returning false in that case.
			return m_propertyEnumNames.All(argMcLayer.IsPropertySet);
		}

		public override void ResetProperty([NotNull] IMcDictionary argMcLayer, [NotNull] Dictionary<string, object> argNotCrossPlatformLayer)
		{
			// Both ids are cleared so that neither a partial curve pair nor a stale curve survives
			// a reset.
			argMcLayer.UnSet(m_redShift);
			argMcLayer.UnSet(m_blueShift);
		}
	}

	internal class McPropertyColorCorrectionList : McProperty
	{
		public McPropertyColorCorrectionList(int argPropertyEnumName) : base(argPropertyEnumName)
		{
		}

		public override bool TryGetValue(IMcDictionary argLayer, Dictionary<string, object> argNotCrossPlatformLayer, out object argValue)
		{
			// A missing list gives a null value and false; unlike the chromatic adapter, no empty
			// placeholder is built.
			if (!argLayer.TryGetColorCorrectionList(PropertyEnumName, out var colorlist))
			{
				argValue = null;
				return false;
			}
			argValue = colorlist;
			return true;
		}

		public override void SetValue(IMcDictionary argLayer, Dictionary<string, object> argNotCrossPlatformLayer, object argValue)
		{
			var colorlist = (ALLATO.Common.OpenCore.ColorCorrectionList) argValue;
			// A null list is stored as ColorCorrectionList.Empty, so the dictionary never receives
			// null through this adapter.
			argLayer.SetColorCorrectionList(PropertyEnumName, colorlist ?? ALLATO.Common.OpenCore.ColorCorrectionList.Empty);
		}
	}

	/// <summary>
	/// Corresponds to an enum entry of the C1 side.
	/// </summary>
	/// <typeparam name="TMcEnum">Mapped MC Properties enum type</typeparam>
	internal class McPropertyEnumWithMapping<TMcEnum> : McProperty where TMcEnum : struct
	{
		/// <summary>
		/// The getter reports a missing or unmapped entry by returning null; TryGetValue turns that
		/// into false.
		/// </summary>
		[NotNull]
		private readonly Func<IMcDictionary, int, TMcEnum?> m_getFunc;
		/// <summary>
		/// The setter receives an already-typed enum value, because SetValue filters out anything
		/// else first.
		/// </summary>
		[NotNull]
		private readonly Action<IMcDictionary, int, TMcEnum> m_setFunc;

		public McPropertyEnumWithMapping(int argPropertyEnumName, [NotNull] Func<IMcDictionary, int, TMcEnum?> argGetFunc, [NotNull] Action<IMcDictionary, int, TMcEnum> argSetFunc) : base(argPropertyEnumName)
		{
			m_getFunc = argGetFunc;
			m_setFunc = argSetFunc;
		}

		public override bool TryGetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, out object argValue)
		{
			var res = m_getFunc(argMcLayer, PropertyEnumName);
			if (!res.HasValue)
			{
				argValue = null;
				return false;
			}
			// The enum is boxed into argValue, so callers compare it as TMcEnum, not as the raw
			// int stored in the dictionary.
			argValue = res.Value;
			return true;
		}

		public override void SetValue(IMcDictionary argMcLayer, Dictionary<string, object> argNotCrossPlatformLayer, object argValue)
		{
			// A null argValue or a boxed value of another type fails this check; the call then
			// logs, fails in debug, and returns without writing, leaving the dictionary unchanged.
			if (!(argValue is TMcEnum))
			{
				Log.LogLineAndDebugFail("Error: unknown enum entry in McPropertyEnumWithMapping SetValue");
				return;
			}
			var setValue = (TMcEnum) argValue;
			m_setFunc(argMcLayer, PropertyEnumName, setValue);
		}
	}

  #endregion
}
