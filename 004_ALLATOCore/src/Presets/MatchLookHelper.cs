/*
 * Converts match-look settings to and from the McAIColorGradingReference object of the model-core
 * wrapper. Going forward, the thumbnails are packed into one multi-frame TIFF stream tagged with
 * the Adobe RGB 1998 profile, and each setting is copied through the reference's setters. Going
 * back, the bitmap bytes are read as a TIFF, every frame is converted to 24-bit RGB, and the
 * stored values are passed to a MatchLookPresetModel constructor. EncodeBitmaps and DecodeBitmaps
 * are the two halves of that byte format.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ALLATO.Common;
using ALLATO.Core.MatchLook;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;
using GARTARO.ModelCoreWrapper;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace ALLATO.Core.Presets
{
    public class MatchLookHelper
    {
        public static McAIColorGradingReference ConvertMatchLookModelToMcAIColorGrade(MatchLookModel argMatchLookModel)
        {
            var colorGradeRef = new McAIColorGradingReference();
            // A model without thumbnails gives null instead of a reference; the reference created
            // above is then simply dropped.
            if (argMatchLookModel.Thumbnails == null)
            {
                return null;
            }

            // MemoryStream.ToArray copies the whole buffer whatever its position, so the stream
            // needs no rewind after Save.
            colorGradeRef.SetBitmaps(EncodeBitmaps(argMatchLookModel.Thumbnails).ToArray());

            colorGradeRef.SetBasicColorEdits(argMatchLookModel.BasicColorEditor);
            colorGradeRef.SetBlackAndWhite(argMatchLookModel.BW);
            colorGradeRef.SetBrightness(argMatchLookModel.Brightness);
            colorGradeRef.SetColorBalanceHMS(argMatchLookModel.ColorBalanceSMH);
            colorGradeRef.SetColorBalanceMaster(argMatchLookModel.ColorBalanceMaster);
            colorGradeRef.SetColorChannelCurves(argMatchLookModel.ColorChannelCurves);
            colorGradeRef.SetContrast(argMatchLookModel.Contrast);
            colorGradeRef.SetExposure(argMatchLookModel.Exposure);
            colorGradeRef.SetHDRHighlightShadow(argMatchLookModel.HDRHighlightsAndShadows);
            colorGradeRef.SetHDRWhiteBlack(argMatchLookModel.HDRWhitesAndBlacks);
            colorGradeRef.SetImpact(argMatchLookModel.Impact);
            colorGradeRef.SetLumaCurve(argMatchLookModel.LumaCurve);
            colorGradeRef.SetSaturation(argMatchLookModel.Saturation);
            colorGradeRef.SetTargetLevels(argMatchLookModel.LevelsInput);
            colorGradeRef.SetWhitebalance(argMatchLookModel.WhiteBalance);

            return colorGradeRef;
        }

        public static MatchLookPresetModel ConvertMcAIColorGradeReferenceToMatchLookModel(McAIColorGradingReference argAIColorGradingReference)
        {
            // Arguments are matched by position and most are bool, so a swapped pair would still
            // compile. DecodeBitmaps is a lazy iterator, so no TIFF parsing happens here.
            // Decoding, and any decode error, comes only when Bitmaps is enumerated, and again on
            // every enumeration.
            return new MatchLookPresetModel(
                DecodeBitmaps(new MemoryStream(argAIColorGradingReference.GetBitmaps())),
                argAIColorGradingReference.GetExposure(),
                argAIColorGradingReference.GetWhitebalance(),
                argAIColorGradingReference.GetContrast(),
                argAIColorGradingReference.GetBrightness(),
                argAIColorGradingReference.GetHDRHighlightShadow(),
                argAIColorGradingReference.GetHDRWhiteBlack(),
                argAIColorGradingReference.GetTargetLevels(),
                argAIColorGradingReference.GetLumaCurve(),
                argAIColorGradingReference.GetSaturation(),
                argAIColorGradingReference.GetBasicColorEdits(),
                argAIColorGradingReference.GetBlackAndWhite(),
                argAIColorGradingReference.GetColorBalanceMaster(),
                argAIColorGradingReference.GetColorBalanceHMS(),
                argAIColorGradingReference.GetColorChannelCurves(),
                argAIColorGradingReference.GetImpact());
        }

        /// <summary>
        /// Every frame gets the same Adobe RGB 1998 color context and keeps its source thumbnail,
        /// while metadata is passed as null. The stream is returned positioned at the end of the
        /// written data.
        /// </summary>
        private static MemoryStream EncodeBitmaps(IEnumerable<BitmapSource> argBitmaps)
        {
            var colorContext = new ColorContext(new Uri(EnvironmentCommon.Default.ColorProfileLibrary.AdobeRGB1998ProfilePath));
            var colorContextCollection = new ReadOnlyCollection<ColorContext>([colorContext]);
            var outputStream = new MemoryStream();

            var tiffbitmapEncoder = new TiffBitmapEncoder();
            foreach (var bitmap in argBitmaps)
            {
                var inputFrame = BitmapFrame.Create(bitmap);
                var inputFrameFinalized = BitmapFrame.Create(inputFrame, inputFrame.Thumbnail, null, colorContextCollection);
                tiffbitmapEncoder.Frames.Add(inputFrameFinalized);
            }

            tiffbitmapEncoder.Save(outputStream);
            return outputStream;
        }

        /// <summary>
        /// Rewinds first because the stream may sit anywhere. Embedded profiles are ignored on
        /// read, so the Adobe RGB tag is not applied. Each frame is converted to Rgb24, which has
        /// no alpha channel, before being wrapped.
        /// </summary>
        private static IEnumerable<ImageCoreBitmap> DecodeBitmaps(Stream argStream)
        {
            argStream.Seek(0, SeekOrigin.Begin);
            BitmapDecoder decoder = new TiffBitmapDecoder(argStream, BitmapCreateOptions.IgnoreColorProfile | BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.Default);
            foreach (var frame in decoder.Frames)
            {
                var imageCoreBitmap = new ImageCoreBitmap(new FormatConvertedBitmap(frame, PixelFormats.Rgb24, null, 0.0));
                yield return imageCoreBitmap;
            }
        }
    }
}
