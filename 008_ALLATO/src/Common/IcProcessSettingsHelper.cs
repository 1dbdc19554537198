/*
 * Manages the sixteen fixed overlay slots (overlays0 to overlays15) and a few colour fields of an
 * IC_ProcessSettings value, always through ref so that changes land in the caller's settings.
 * Overlays are filled from the front: overlaysCount is the number of used slots and also the index
 * of the next free one, which AddOverlayToIcProcessSettings fills and then advances. The index
 * switches map 0–15 to the matching field and throw for anything else, so a seventeenth add or a
 * negative index fails before any write. Clearing and copying act on all sixteen slots together
 * with the count.
 */
using System;
using System.Drawing;
using GARTARO.ResharperAnnotations;
using ImgCore;
using ALLATO.Framework;

namespace ALLATO.Common
{
    public class IcProcessSettingsHelper
    {
        /// <summary>
        /// overlaysCount must be within 0–15 on entry; with a count of 3, the new overlay goes into
        /// overlays3 and the count becomes 4.
        /// </summary>
        public static void AddOverlayToIcProcessSettings(ref IC_ProcessSettings argSettings, 
                                                         ImageCoreBitmapHandle argImageCoreBitmapHandle,
                                                         int argCacheId,
                                                         float argProportionalScale,
                                                         float argOpacity,
                                                         float argHPos,
                                                         float argVPos,
                                                         IC_BitmapOverlayType argType)
        {
            // The slot is reached by reference, so the field writes below change argSettings
            // directly.
            ref var nextFreeOverlay = ref GetNextFreeOverlay(ref argSettings);
            nextFreeOverlay.imageReference = argImageCoreBitmapHandle;
            nextFreeOverlay.imageCacheId = argCacheId;
            nextFreeOverlay.proportionalScale = argProportionalScale;
            nextFreeOverlay.opacity = argOpacity;
            nextFreeOverlay.horizontalPosition = argHPos;
            nextFreeOverlay.verticalPosition = argVPos;
            nextFreeOverlay.type = argType;
            // The count advances only after the slot is filled, so a lookup that throws leaves the
            // count as it was.
            IncrementOverlayCount(ref argSettings);
        }

        /// <summary>
        /// Uses the current count as the index; a count of 16 makes GetOverlayAtIndex throw.
        /// </summary>
        private static ref IC_BitmapOverlay GetNextFreeOverlay(ref IC_ProcessSettings argSettings)
        {
            return ref GetOverlayAtIndex(ref argSettings, argSettings.overlaysCount);
        }

        /// <summary>
        /// Returns a reference to the slot field rather than its value, which lets callers assign
        /// through it; indices outside 0–15 throw a plain Exception.
        /// </summary>
        public static ref IC_BitmapOverlay GetOverlayAtIndex(ref IC_ProcessSettings argSettings, int argIndex)
        {
            switch (argIndex)
            {
                case 0:
                    return ref argSettings.overlays0;
                case 1:
                    return ref argSettings.overlays1;
                case 2:
                    return ref argSettings.overlays2;
                case 3:
                    return ref argSettings.overlays3;
                case 4:
                    return ref argSettings.overlays4;
                case 5:
                    return ref argSettings.overlays5;
                case 6:
                    return ref argSettings.overlays6;
                case 7:
                    return ref argSettings.overlays7;
                case 8:
                    return ref argSettings.overlays8;
                case 9:
                    return ref argSettings.overlays9;
                case 10:
                    return ref argSettings.overlays10;
                case 11:
                    return ref argSettings.overlays11;
                case 12:
                    return ref argSettings.overlays12;
                case 13:
                    return ref argSettings.overlays13;
                case 14:
                    return ref argSettings.overlays14;
                case 15:
                    return ref argSettings.overlays15;
                default:
                    throw new Exception("Only 16 layers of overlay is supported!");
            }
        }

        /// <summary>
        /// Only each slot's imageReference is reset to Empty and the count set to 0; other overlay
        /// fields such as opacity, scale and position keep their old values until the slot is
        /// filled again.
        /// </summary>
        public static void ClearOverlays(ref IC_ProcessSettings argSettings)
        {
            argSettings.overlays0.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays1.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays2.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays3.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays4.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays5.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays6.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays7.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays8.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays9.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays10.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays11.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays12.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays13.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays14.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlays15.imageReference = ImageCoreBitmapHandle.Empty;
            argSettings.overlaysCount = 0;
        }

        /// <summary>
        /// Overwrites a whole slot without touching overlaysCount, so callers that fill slots this
        /// way must set the count themselves with SetOverlayCount.
        /// </summary>
        public static void SetOverlayAtIndex(ref IC_ProcessSettings argSettings, int argIndex, IC_BitmapOverlay argOverlay)
        {
            switch (argIndex)
            {
                case 0:
                    argSettings.overlays0 = argOverlay;
                    break;
                case 1:
                    argSettings.overlays1 = argOverlay;
                    break;
                case 2:
                    argSettings.overlays2 = argOverlay;
                    break;
                case 3:
                    argSettings.overlays3 = argOverlay;
                    break;
                case 4:
                    argSettings.overlays4 = argOverlay;
                    break;
                case 5:
                    argSettings.overlays5 = argOverlay;
                    break;
                case 6:
                    argSettings.overlays6 = argOverlay;
                    break;
                case 7:
                    argSettings.overlays7 = argOverlay;
                    break;
                case 8:
                    argSettings.overlays8 = argOverlay;
                    break;
                case 9:
                    argSettings.overlays9 = argOverlay;
                    break;
                case 10:
                    argSettings.overlays10 = argOverlay;
                    break;
                case 11:
                    argSettings.overlays11 = argOverlay;
                    break;
                case 12:
                    argSettings.overlays12 = argOverlay;
                    break;
                case 13:
                    argSettings.overlays13 = argOverlay;
                    break;
                case 14:
                    argSettings.overlays14 = argOverlay;
                    break;
                case 15:
                    argSettings.overlays15 = argOverlay;
                    break;
                default:
                    throw new Exception("Only 16 layers of overlay is supported!");
            }
        }


        public static int GetOverlayCount(ref IC_ProcessSettings argSettings)
        {
            return argSettings.overlaysCount;
        }

        /// <summary>
        /// Stores the count as given with no range check; a count of 16 or more makes the next add
        /// throw.
        /// </summary>
        public static void SetOverlayCount(ref IC_ProcessSettings argSettings, int argCount)
        {
            argSettings.overlaysCount = argCount;
        }

        public static void IncrementOverlayCount(ref IC_ProcessSettings argSettings)
        {
            ++argSettings.overlaysCount;
        }

        /// <summary>
        /// Copies all sixteen slots plus the count, so slots beyond the count are carried over too;
        /// every other field of the destination is left unchanged.
        /// </summary>
        public static void CopyOverlaySettings(ref IC_ProcessSettings argSource, ref IC_ProcessSettings argDestination)
        {
            argDestination.overlays0 = argSource.overlays0;
            argDestination.overlays1 = argSource.overlays1;
            argDestination.overlays2 = argSource.overlays2;
            argDestination.overlays3 = argSource.overlays3;
            argDestination.overlays4 = argSource.overlays4;
            argDestination.overlays5 = argSource.overlays5;
            argDestination.overlays6 = argSource.overlays6;
            argDestination.overlays7 = argSource.overlays7;
            argDestination.overlays8 = argSource.overlays8;
            argDestination.overlays9 = argSource.overlays9;
            argDestination.overlays10 = argSource.overlays10;
            argDestination.overlays11 = argSource.overlays11;
            argDestination.overlays12 = argSource.overlays12;
            argDestination.overlays13 = argSource.overlays13;
            argDestination.overlays14 = argSource.overlays14;
            argDestination.overlays15 = argSource.overlays15;
            argDestination.overlaysCount = argSource.overlaysCount;
        }

        /// <summary>
        /// The enum's integer value becomes the intent, and when black point compensation is on,
        /// 1024 is ORed into the same field, e.g. intent 1 becomes 1025. The rendering quality is
        /// always set to 3.
        /// </summary>
        public static void UpdateColorIcc([NotNull] ColorProfiles.RenderingIntentEnum argRenderingIntent, bool argBlackPointCompensation, [NotNull] ref IC_ProcessSettings Settings)
        {
            Settings.colorICCRenderingIntent = (int)argRenderingIntent;
            if (argBlackPointCompensation)
            {
                Settings.colorICCRenderingIntent |= 1024;
            }
            Settings.colorICCRenderingQuality = 3;
        }

        /// <summary>
        /// Opacity is a percentage turned into an alpha byte with rounding: 50 gives 50/100·255 +
        /// 0.5 = 128, 0 gives 0 and 100 gives 255. Values outside 0–100 produce an alpha outside
        /// 0–255, which Color.FromArgb rejects with an ArgumentException.
        /// </summary>
        public static void UpdateLocalAdjustmentsMaskColor(int argLocalAdjustmentsMaskOpacity, Color argLocalAdjustmentsMaskColor, ref IC_ProcessSettings Settings)
        {
            Color maskColor = Color.FromArgb((int)((float)argLocalAdjustmentsMaskOpacity / 100f * 255f + 0.5f), argLocalAdjustmentsMaskColor);
            Settings.localAdjustShowColor = IC_RGB32.FromColor(maskColor);
            Settings.localAdjustShowAlpha = maskColor.A;
        }
    }
}
