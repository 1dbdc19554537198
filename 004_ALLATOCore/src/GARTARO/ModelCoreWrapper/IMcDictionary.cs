/*
 * Gives typed read and write access to one layer of model settings, keyed by int property id. Each
 * value type has its own pair of members, so the caller must know which type an id holds. The
 * members about keys (listing, testing, unsetting, clearing) work on ids of any type.
 * BeginBulkOperation and EndBulkOperation bracket a series of sets and unsets so that they count
 * as one change.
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
    /// A layer of the model's settings: typed values by property id (the model's property enum).
    /// A TryGet member returns false when the id is not set or holds a value of another type.
    /// </summary>
    public interface IMcDictionary
    {
        /// <summary>
        /// These are the ids that hold a value of any type at the moment of the call.
        /// </summary>
        IEnumerable<int> GetSetKeys();

        /// <summary>
        /// The id's value goes whatever its type, unlike the typed getters, which look only at one
        /// type.
        /// </summary>
        void UnSet(int argPropertyId);

        /// <summary>
        /// True when a value of any type is set under the id.
        /// </summary>
        bool IsPropertySet(int argPropertyId);

        void Clear();

        /// <summary>
        /// Changes made until the matching <see cref="EndBulkOperation"/> count as one.
        /// </summary>
        void BeginBulkOperation();

        /// <summary>
        /// This closes the bracket opened by BeginBulkOperation, and each Begin is to be paired
        /// with one End.
        /// </summary>
        void EndBulkOperation();

        /// <summary>
        /// A value set through one typed setter is read back only through the getter of the same
        /// type, so an int stored with SetInt makes TryGetFloat return false.
        /// </summary>
        bool TryGetBool(int argPropertyId, out bool argValue);
        void SetBool(int argPropertyId, bool argValue);

        bool TryGetInt(int argPropertyId, out int argValue);
        void SetInt(int argPropertyId, int argValue);

        bool TryGetFloat(int argPropertyId, out float argValue);
        void SetFloat(int argPropertyId, float argValue);

        bool TryGetString(int argPropertyId, out string argValue);
        void SetString(int argPropertyId, string argValue);

        bool TryGetGuid(int argPropertyId, out Guid argValue);
        void SetGuid(int argPropertyId, Guid argValue);

        /// <summary>
        /// The side car id stored here is the kind of key that IMcSideCarHandler uses to load LCC
        /// and ICC profile buffers.
        /// </summary>
        bool TryGetSideCarName(int argPropertyId, out McSideCarID argValue);
        void SetSideCarName(int argPropertyId, McSideCarID argValue);

        bool TryGetPoint(int argPropertyId, out PointF argValue);
        void SetPoint(int argPropertyId, PointF argValue);

        /// <summary>
        /// Point lists travel as whole arrays of PointF, one per id.
        /// </summary>
        bool TryGetPointList(int argPropertyId, out PointF[] argValue);
        void SetPointList(int argPropertyId, PointF[] argValue);

        bool TryGetImmutablePoint(int argPropertyId, out ImmutablePoint argValue);
        void SetImmutablePoint(int argPropertyId, ImmutablePoint argValue);

        bool TryGetDrawingSize(int argPropertyId, out Size argValue);
        void SetDrawingSize(int argPropertyId, Size argValue);

        bool TryGetDrawingSizeF(int argPropertyId, out SizeF argValue);
        void SetDrawingSizeF(int argPropertyId, SizeF argValue);

        bool TryGetDrawingRectangleF(int argPropertyId, out RectangleF argValue);
        void SetDrawingRectangleF(int argPropertyId, RectangleF argValue);

        bool TryGetCropRectangle(int argPropertyId, out CropRectangle argValue);
        void SetCropRectangle(int argPropertyId, CropRectangle argValue);

        bool TryGetCameraRawCropRectangle(int argPropertyId, out CameraRawCropRectangle argValue);
        void SetCameraRawCropRectangle(int argPropertyId, CameraRawCropRectangle argValue);

        bool TryGetRGB32F(int argPropertyId, out McRGB32F argValue);
        void SetRGB32F(int argPropertyId, McRGB32F argValue);

        bool TryGetColorRGB(int argPropertyId, out ColorRGB argValue);
        void SetColorRGB(int argPropertyId, ColorRGB argValue);

        /// <summary>
        /// The type is fully qualified, naming ALLATO.Common.OpenCore.ColorCorrectionList
        /// explicitly.
        /// </summary>
        bool TryGetColorCorrectionList(int argPropertyId, out ALLATO.Common.OpenCore.ColorCorrectionList argValue);
        void SetColorCorrectionList(int argPropertyId, ALLATO.Common.OpenCore.ColorCorrectionList argValue);

        bool TryGetSpotList(int argPropertyId, out ImmutableList<SpotRemovalList.Spot> argValue);
        void SetSpotList(int argPropertyId, ImmutableList<SpotRemovalList.Spot> argValue);

        bool TryGetCorrespondingPointList(int argPropertyId, out ImmutableList<CorrespondingPoint> argValue);
        void SetCorrespondingPointList(int argPropertyId, ImmutableList<CorrespondingPoint> argValue);

        bool TryGetRetouchingFace(int argPropertyId, out McRetouchingFace argValue);
        void SetRetouchingFace(int argPropertyId, McRetouchingFace argValue);

        bool TryGetFaceInfo(int argPropertyId, out McFaceInfo argValue);
        void SetFaceInfo(int argPropertyId, McFaceInfo argValue);

        /// <summary>
        /// A metadata additive property has two accessor pairs, one as a list of strings and one as
        /// a single string representation.
        /// </summary>
        bool TryGetMetadataAdditiveProperty(int argPropertyId, out List<string> argValue);
        void SetMetadataAdditiveProperty(int argPropertyId, List<string> argValue);

        bool TryGetMetadataAdditivePropertyStringRep(int argPropertyId, out string argValue);
        void SetMetadataAdditivePropertyStringRep(int argPropertyId, string argValue);

        /// <summary>
        /// The two enum getters return a nullable value instead of a bool and an out parameter, so
        /// callers test HasValue instead.
        /// </summary>
        ClarityMethod? TryGetEnumClarityMethod(int argPropertyId);
        void SetEnumClarityMethod(int argPropertyId, ClarityMethod argValue);

        UsmMethod? TryGetEnumUsmMethod(int argPropertyId);
        void SetEnumUsmMethod(int argPropertyId, UsmMethod argValue);
    }
}
