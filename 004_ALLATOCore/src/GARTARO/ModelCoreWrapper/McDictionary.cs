/*
 * Keeps one layer of model settings in memory as a map from property id to a boxed value of
 * whatever type was last set under it. Each typed setter overwrites the entry for its id whatever
 * type it held before, and each typed getter goes through TryGet, which succeeds only when the
 * stored object has the requested type, with no conversion between numeric types. GetSetValues and
 * SetUntyped expose the whole map by number, and subclasses such as McImage use TryGet and
 * SetUntyped to add accessors with fixed ids.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ALLATO.Common;
using ALLATO.Common.ImageCore;
using ALLATO.Core;
using ALLATO.Core.Correspondence;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// The model's settings layer kept in memory: each property id holds the last value set under
    /// it, with its type. A value of another type than the one asked for reads as not set.
    /// </summary>
    public class McDictionary : IMcDictionary
    {
        /// <summary>
        /// One entry per set id; values are boxed, so a struct stored here is a copy unaffected by
        /// later changes to the caller's variable, while arrays and lists stay shared with the
        /// caller.
        /// </summary>
        private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

        public McDictionary()
        {
        }

        /// <summary>
        /// A copy holding the same values as argSource.
        /// </summary>
        public McDictionary(McDictionary argSource)
        {
            // Copies the entries into a new map, so setting or unsetting on either dictionary
            // leaves the other alone, but reference values such as a PointF[] or a List<string>
            // are the same objects in both.
            m_values = new Dictionary<int, object>(argSource.m_values);
        }

        public virtual IEnumerable<int> GetSetKeys()
        {
            // Returns a snapshot list, so a caller may UnSet keys while looping over it; the order
            // follows the map and is not guaranteed.
            return new List<int>(m_values.Keys);
        }

        public void UnSet(int argPropertyId)
        {
            // Removing an id that is not set does nothing and raises no error.
            m_values.Remove(argPropertyId);
        }

        public bool IsPropertySet(int argPropertyId)
        {
            // Tells only whether an entry exists, not whether its type suits a given getter.
            return m_values.ContainsKey(argPropertyId);
        }

        public void Clear()
        {
            m_values.Clear();
        }

        /// <summary>
        /// Nothing watches an in-memory layer, so there are no change notifications to group.
        /// </summary>
        public void BeginBulkOperation()
        {
        }

        public void EndBulkOperation()
        {
        }

        public bool TryGetBool(int argPropertyId, out bool argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetBool(int argPropertyId, bool argValue)
        {
            // Replaces whatever the id held before, even a value of another type, so one id never
            // holds two values.
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetInt(int argPropertyId, out int argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetInt(int argPropertyId, int argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        /// <summary>
        /// An int stored under the id is not read back here: SetInt(7, 3) followed by
        /// TryGetFloat(7, out v) returns false with v = 0.
        /// </summary>
        public bool TryGetFloat(int argPropertyId, out float argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetFloat(int argPropertyId, float argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetString(int argPropertyId, out string argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetString(int argPropertyId, string argValue)
        {
            // A null string is still stored as an entry, so the id counts as set, yet TryGetString
            // then returns false for it.
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetGuid(int argPropertyId, out Guid argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetGuid(int argPropertyId, Guid argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetSideCarName(int argPropertyId, out McSideCarID argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetSideCarName(int argPropertyId, McSideCarID argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetPoint(int argPropertyId, out PointF argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetPoint(int argPropertyId, PointF argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetPointList(int argPropertyId, out PointF[] argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetPointList(int argPropertyId, PointF[] argValue)
        {
            // The array is kept by reference, so changing its elements afterwards changes what
            // TryGetPointList returns.
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetImmutablePoint(int argPropertyId, out ImmutablePoint argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetImmutablePoint(int argPropertyId, ImmutablePoint argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetDrawingSize(int argPropertyId, out Size argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetDrawingSize(int argPropertyId, Size argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetDrawingSizeF(int argPropertyId, out SizeF argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetDrawingSizeF(int argPropertyId, SizeF argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetDrawingRectangleF(int argPropertyId, out RectangleF argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetDrawingRectangleF(int argPropertyId, RectangleF argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetCropRectangle(int argPropertyId, out CropRectangle argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetCropRectangle(int argPropertyId, CropRectangle argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetCameraRawCropRectangle(int argPropertyId, out CameraRawCropRectangle argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetCameraRawCropRectangle(int argPropertyId, CameraRawCropRectangle argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetRGB32F(int argPropertyId, out McRGB32F argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetRGB32F(int argPropertyId, McRGB32F argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetColorRGB(int argPropertyId, out ColorRGB argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetColorRGB(int argPropertyId, ColorRGB argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetColorCorrectionList(int argPropertyId, out ALLATO.Common.OpenCore.ColorCorrectionList argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetColorCorrectionList(int argPropertyId, ALLATO.Common.OpenCore.ColorCorrectionList argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetSpotList(int argPropertyId, out ImmutableList<SpotRemovalList.Spot> argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        /// <summary>
        /// An ImmutableList cannot change once made, so unlike the array and list setters the
        /// stored value cannot be altered by the caller afterwards.
        /// </summary>
        public void SetSpotList(int argPropertyId, ImmutableList<SpotRemovalList.Spot> argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetCorrespondingPointList(int argPropertyId, out ImmutableList<CorrespondingPoint> argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetCorrespondingPointList(int argPropertyId, ImmutableList<CorrespondingPoint> argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetRetouchingFace(int argPropertyId, out McRetouchingFace argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetRetouchingFace(int argPropertyId, McRetouchingFace argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetFaceInfo(int argPropertyId, out McFaceInfo argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetFaceInfo(int argPropertyId, McFaceInfo argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetMetadataAdditiveProperty(int argPropertyId, out List<string> argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetMetadataAdditiveProperty(int argPropertyId, List<string> argValue)
        {
            // The list is kept by reference, so adding to it afterwards shows up in this layer and
            // in any copy made by the copy constructor.
            m_values[argPropertyId] = argValue;
        }

        public bool TryGetMetadataAdditivePropertyStringRep(int argPropertyId, out string argValue)
        {
            return TryGet(argPropertyId, out argValue);
        }

        public void SetMetadataAdditivePropertyStringRep(int argPropertyId, string argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public ClarityMethod? TryGetEnumClarityMethod(int argPropertyId)
        {
            // Returns null rather than a default enum value when the id is unset or holds another
            // type, so callers can tell "not set" from the enum's zero member.
            return TryGet(argPropertyId, out ClarityMethod value) ? value : null;
        }

        public void SetEnumClarityMethod(int argPropertyId, ClarityMethod argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        public UsmMethod? TryGetEnumUsmMethod(int argPropertyId)
        {
            return TryGet(argPropertyId, out UsmMethod value) ? value : null;
        }

        public void SetEnumUsmMethod(int argPropertyId, UsmMethod argValue)
        {
            m_values[argPropertyId] = argValue;
        }

        /// <summary>
        /// Every set value with its id, for the settings files (<see cref="McSettingsPersistency"/>).
        /// </summary>
        internal IEnumerable<KeyValuePair<int, object>> GetSetValues()
        {
            // A snapshot of the pairs, so the caller's loop is not disturbed by later sets on this
            // dictionary.
            return new List<KeyValuePair<int, object>>(m_values);
        }

        /// <summary>
        /// Sets a value of any of the types above as read back from a settings file.
        /// </summary>
        internal void SetUntyped(int argPropertyId, object argValue)
        {
            // Does no type check: a value of a type that no typed getter asks for is stored and
            // counted as set, yet every getter reports it as absent.
            m_values[argPropertyId] = argValue;
        }

        protected bool TryGet<T>(int argPropertyId, out T argValue)
        {
            // The pattern value is T fails on null and on any other runtime type, e.g. a boxed int
            // asked for as float, so both cases fall through to the not-found branch.
            if (m_values.TryGetValue(argPropertyId, out object value) && value is T typed)
            {
                argValue = typed;
                return true;
            }

            // default(T) gives 0, false, null or an all-zero struct, so callers must use the
            // return value, not argValue, to learn whether the id was set.
            argValue = default(T);
            return false;
        }
    }
}
