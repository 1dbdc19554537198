/*
 * Defines a JSON record with four properties: a mask generator option string, skin-part flags, an
 * optional selected submask index and a submask name. SerializeToUtf8Json writes it with
 * System.Text.Json, and DeserializeFromJson reads it back, logging and returning null when the
 * text cannot be parsed into this shape. MaskGeneratorOptions converts between the option strings
 * and the MaskType and GeneratedMaskContentsType enums. SkinMaskTypeJsonFormat converts the skin
 * flags to and from LocalAdjustmentsMask.SkinMaskType.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using ALLATO.Framework;
using static ALLATO.Framework.Log;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.LocalAdjustments.Persistency;

/// <summary>
/// Class describing content of user block data in .jpegxlc Drawbuffers.
/// </summary>
internal class DrawBufUserBlockDataObject
{
    /// <summary>
    /// JSON form of the skin-part flags. System.Text.Json skips public fields by default, so each
    /// flag needs JsonInclude to be written and read.
    /// </summary>
    public struct SkinMaskTypeJsonFormat
    {
        [JsonInclude]
        public bool Body;
        [JsonInclude]
        public bool Face;
        [JsonInclude]
        public bool Eyes;
        [JsonInclude]
        public bool Eyebrows;
        [JsonInclude]
        public bool Lips;
        [JsonInclude]
        public bool Hair;
        [JsonInclude]
        public bool IrisAndPupil;
        [JsonInclude]
        public bool Sclera;
        [JsonInclude]
        public bool Clothes;

        /// <summary>
        /// Eyes is folded into both eye parts. For example, JSON with Eyes true and IrisAndPupil
        /// and Sclera false yields IrisAndPupil true and Sclera true.
        /// </summary>
        public LocalAdjustmentsMask.SkinMaskType ToSkinMaskType()
        {
            return new LocalAdjustmentsMask.SkinMaskType()
            {
                Body = Body,
                Face = Face,
                Eyebrows = Eyebrows,
                Lips = Lips,
                Hair = Hair,
                IrisAndPupil = IrisAndPupil || Eyes,
                Sclera = Sclera || Eyes,
                Clothes = Clothes
            };
        }

        public SkinMaskTypeJsonFormat(LocalAdjustmentsMask.SkinMaskType argSkinMaskType)
        {
            Body = argSkinMaskType.Body;
            Face = argSkinMaskType.Face;
            // This constructor always writes Eyes as false; the eye parts are carried by
            // IrisAndPupil and Sclera instead.
            Eyes = false;
            Eyebrows = argSkinMaskType.Eyebrows;
            Lips = argSkinMaskType.Lips;
            Hair = argSkinMaskType.Hair;
            IrisAndPupil = argSkinMaskType.IrisAndPupil;
            Sclera = argSkinMaskType.Sclera;
            Clothes = argSkinMaskType.Clothes;
        }
    }

    /// <summary>
    /// The mask generator
    /// </summary>
    public class MaskGeneratorOptions
    {
        public const string AISubject = "AISubject";
        public const string AIBackground = "AIBackground";
        public const string AISkin = "AISkin";

        /// <summary>
        /// Translates the maskgenerator option to a mask type. If the
        /// option does not match a AI mask, null is returned.
        /// </summary>
        public static MaskType? OptionToMaskType(string argOption)
        {
            // A C# string switch compares with ordinal equality, so matching is exact and
            // case-sensitive: "aisubject" returns null.
            switch(argOption)
            {
                case AISubject:
                    return MaskType.SUBJECT;
                case AIBackground:
                    return MaskType.BACKGROUND;
                case AISkin:
                    return MaskType.SKIN;
                default:
                    return null;
            }
        }

        public static string GeneratedMaskContentsTypeToOption(LocalAdjustmentsMask.GeneratedMaskContentsType argType)
        {
            // Reverse direction for generated mask contents. Any value other than Subject,
            // Background or Skin, such as None, returns null.
            switch (argType)
            {
                case LocalAdjustmentsMask.GeneratedMaskContentsType.Subject:
                    return AISubject;
                case LocalAdjustmentsMask.GeneratedMaskContentsType.Background:
                    return AIBackground;
                case LocalAdjustmentsMask.GeneratedMaskContentsType.Skin:
                    return AISkin;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Property names become JSON keys and are matched case-sensitively by default, so renaming one
    /// stops existing JSON from filling it.
    /// </summary>
    public string MaskGenerator { get; set; }

    public SkinMaskTypeJsonFormat SkinOptions { get; set; }

    public int? SelectedSubmaskIndex { get; set; }

    public string SubmaskName { get; set; }

    public byte[] SerializeToUtf8Json()
    {
        return JsonSerializer.SerializeToUtf8Bytes(this);
    }

    public static DrawBufUserBlockDataObject DeserializeFromJson(string argJson)
    {
        // Only JsonException is caught. A null argJson makes Deserialize throw
        // ArgumentNullException, which propagates to the caller.
        try
        {
            return JsonSerializer.Deserialize<DrawBufUserBlockDataObject>(argJson);
        }
        catch (JsonException e)
        {
            string errorMessage =
                $"Warning: {nameof(DeserializeFromJson)} couldn't deserialize the JSON describing the {nameof(DrawBufUserBlockDataObject)}, This is OK for old cases where the data was just an unused guid. Data that couldn't be deserialized: {argJson}";
            Log.LogException(TraceLevel.Error, TraceTag.Masking, e, errorMessage);
        }
        // Null is returned after a logged JsonException; the JSON text null also deserializes to
        // null.
        return null;
    }
}
