using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;

using ALLATO.Common.ColorProfiles;
using GARTARO.ModelCoreWrapper;

using Trace = System.Diagnostics.Trace;

namespace ALLATO.Core {
    /// <summary>
    /// Helper class to compare data for regression.
    /// </summary>
    public static class PersistencySanityCheck {

        #region Public methods

        /// <summary>
        /// Asserts that the first param is equals to the second, throws an exception if not.
        /// </summary>
        /// <param name="argOb1">First param</param>
        /// <param name="argOb2">Second param</param>
        /// <param name="argComment">Comment to throw in the exception if the assert fails</param>
        public static void Assert_EQUAL(object argOb1, object argOb2, string argComment = "") {
            // Two nulls count as equal. Exactly one null throws with a fixed message that ignores
            // argComment.
            if(argOb1 == null && argOb2 == null) {
                return;
            }
            if(argOb1 == null && argOb2 != null) {
                throw new Exception("First arg == null, second not null");
            }
            if(argOb2 == null && argOb1 != null) {
                throw new Exception("Second arg == null, first not null");
            }
            // The first argument's Equals decides. Without a comment, the message is built from
            // both values' ToString.
            if(!argOb1.Equals(argOb2)) {
                if(!string.IsNullOrWhiteSpace(argComment)) {
                    throw new Exception(argComment);
                }
                throw new Exception($"{argOb1} != {argOb2}");
            }
        }

        /// <summary>
        /// Asserts that the first param is different to the second, throws an exception if not.
        /// </summary>
        /// <param name="argOb1">First param</param>
        /// <param name="argOb2">Second param</param>
        /// <param name="argComment">Comment to throw in the exception if the assert fails</param>
        public static void Assert_NOT_EQUAL(object argOb1, object argOb2, string argComment = "") {
            // Exactly one null always counts as different. Two nulls count as equal and so throw.
            if(argOb1 == null && argOb2 != null) {
                return;
            }
            if(argOb2 == null && argOb1 != null) {
                return;
            }
            if((argOb1 == null && argOb2 == null) || argOb1.Equals(argOb2)) {
                throw new Exception(argComment);
            }
        }

        /// <summary>
        /// Asserts that an object is null.
        /// </summary>
        /// <param name="ob">Object to test</param>
        public static void Assert_NULL(object ob) {
            if(ob != null) {
                throw new Exception();
            }
        }

        /// <summary>
        /// Asserts that an object is not null.
        /// </summary>
        /// <param name="ob">Object to test</param>
        public static void Assert_NOT_NULL(object ob) {
            if(ob == null) {
                throw new Exception();
            }
        }

        /// <summary>
        /// Asserts that the parameter is true
        /// </summary>
        /// <param name="bl">Boolean</param>
        /// <param name="comment">Comment to throw in the exception if the assert fails</param>
        public static void Assert_TRUE(bool bl, string comment = "") {
            if(!bl) {
                throw new Exception(comment);
            }
        }

        /// <summary>
        /// Asserts that the parameter is false
        /// </summary>
        /// <param name="bl">Boolean</param>
        /// <param name="comment">Comment to throw in the exception if the assert fails</param>
        public static void Assert_FALSE(bool bl, string comment = "") {
            if(bl) {
                throw new Exception(comment);
            }
        }

        /// <summary>
        /// Checks that two layers are equals, throws an exception if not.
        /// </summary>
        /// <param name="argLayerWin">Legacy layer</param>
        /// <param name="argLayerXplatform">New layer</param>
        public static void AreLayersEquals(IReadOnlyPropertySet argLayerWin, IReadOnlyPropertySet argLayerXplatform) {
            Assert_NOT_NULL(argLayerXplatform);
            Assert_NOT_NULL(argLayerWin);

            // Styles are checked before the keys, so a mismatch in a style field is reported ahead
            // of any key difference.
            CheckStyles(argLayerWin, argLayerXplatform);

            var keysWin = argLayerWin.GetSetKeys();
            IReadOnlyList<string> keysXplatform = argLayerXplatform.GetSetKeys();

            // The keys contained in the legacy settings for an image should be the same in the xp settings
            int errorCounter = 0;
            string keysWinNotXplatform = "";
            // All missing keys are gathered before asserting, so the message lists every missing
            // key and its count, not just the first.
            foreach(var keyWin in keysWin) {
                if(!keysXplatform.Contains(keyWin)) {
                    keysWinNotXplatform += keyWin + "\n";
                    ++errorCounter;
                }
            }
            Assert_TRUE(errorCounter == 0, $@"The keys {keysWinNotXplatform} in the legacy settings cannot be found in the XPSettings, number of keys: {errorCounter}");

            // The keys contained in the xp settings for an image should be the same in the legacy settings
            errorCounter = 0;
            string keysXplatformNotWin = "";
            // The reverse pass is needed as well. Together the two passes make the key sets equal,
            // so a key present only in the new layer also fails.
            foreach(var keyXplatform in keysXplatform) {
                if(!keysWin.Contains(keyXplatform)) {
                    keysXplatformNotWin += keyXplatform + "\n";
                    ++errorCounter;
                }
            }
            Assert_TRUE(errorCounter == 0, $@"The keys {keysXplatformNotWin} in the XPSettings cannot be found in the legacy settings, number of keys: {errorCounter}");

            int i = 0;
            // Check the values of the set include in both layers
            foreach(var key in keysXplatform) {
                // The comparison method is picked from the legacy value's runtime type, and the
                // first matching cast below wins. If the new value has another type, its cast
                // yields null and the not-null assert throws.
                var legacyValue = argLayerWin.GetValueUntyped(key);
                var xplatformValue = argLayerXplatform.GetValueUntyped(key);

                // ColorCorrectionList
                var ccl = legacyValue as ColorCorrectionList;
                // PointF[]
                var arrPointF = legacyValue as PointF[];
                // Legacy CorrespodingPoint list
                var arrCorrespondingPt = legacyValue as ImmutableList<CorrespondingPoint>;
                // Legacy Spot list
                var arrSpots = legacyValue as ImmutableList<Spot>;
                // Legacy LocalAdjustmentsMask
                var locAdjMask = legacyValue as LocalAdjustmentsMask;
                // List<string>
                var argListStr = legacyValue as List<string>;
                // Legacy ColorProfile
                var cp = legacyValue as ColorProfile;
                // Check ColorCorrectionList
                if(ccl != null) {
                    var xpccl = xplatformValue as ColorCorrectionList;
                    Assert_NOT_NULL(xpccl);

                    // Checking the length of the arrays
                    Assert_EQUAL(ccl.Length, xpccl.Length); // length

                    // Elements are compared by position, so the same corrections in a different
                    // order fail.
                    for(int j = 0; j < xpccl.Length; ++j) {  // chech the values
                        Assert_EQUAL(xpccl[j], ccl[j], $"The ColorCorrection values at index {j} are not equal");
                    }
                    // Check PointF[]
                } else if(arrPointF != null) {
                    var xpArrP = xplatformValue as PointF[];
                    Assert_NOT_NULL(xpArrP);
                    Assert_EQUAL(arrPointF.Length, xpArrP.Length); // length
                    for(int j = 0; j < arrPointF.Length; ++j) { // check the values
                        Assert_EQUAL(xpArrP[j], arrPointF[j], $"The values of the PointF[] array for key {key} at index {j} are not equal");
                    }
                    // Check IList<CorrespondingPoint>
                } else if(arrCorrespondingPt != null) {
                    var xparrays = xplatformValue as ImmutableList<CorrespondingPoint>;
                    Assert_NOT_NULL(xparrays);
                    Assert_EQUAL(xparrays.Count, arrCorrespondingPt.Count); //length

                    for(int j = 0; j < xparrays.Count; ++j) { // check the values
                        Assert_EQUAL(xparrays[j], arrCorrespondingPt[j], $"The values of the ImmutableList<CorrespondingPoint> for key {key} at index {j} are not equal");
                    }
                    // Check List<string>
                } else if(argListStr != null) {
                    var xparstr = xplatformValue as List<string>;
                    Assert_NOT_NULL(xparstr);
                    Assert_EQUAL(xparstr.Count, argListStr.Count); // count
                    for(int j = 0; j < xparstr.Count; ++j) { // check the values
                        Assert_EQUAL(xparstr[j], argListStr[j], $"The values of the List<string> for key {key} at index {j} are not equal");
                    }
                    // Check IList<Spot>
                } else if(arrSpots != null) {
                    var xpSpt = xplatformValue as ImmutableList<Spot>;

                    Assert_NOT_NULL(xpSpt);
                    Assert_EQUAL(xpSpt.Count, arrSpots.Count); //length

                    for(int j = 0; j < xpSpt.Count; ++j) { // check the values
                        // Spots are compared field by field: radius, type and position X and Y.
                        // Nothing else on a spot is checked.
                        var cx = xpSpt[j];
                        var c = arrSpots[j];

                        Assert_EQUAL(cx.Radius, c.Radius, $"The values of the radius in ImmutableList<Spot> for key {key} at index {j} are not equal");
                        Assert_EQUAL(cx.Type, c.Type, $"The values of the type in ImmutableList<Spot> for key {key} at index {j} are not equal");
                        Assert_EQUAL(cx.Position.X, c.Position.X, $"The values of the position.X in ImmutableList<Spot> for key {key} at index {j} are not equal");
                        Assert_EQUAL(cx.Position.Y, c.Position.Y, $"The values of the position.Y in ImmutableList<Spot> for key {key} at index {j} are not equal");
                    }
                    // Check LocalAdjustmentMask
                } else if(locAdjMask != null) {

                    var xlocAdjMask = xplatformValue as LocalAdjustmentsMask;
                    Assert_NOT_NULL(xlocAdjMask);
                    // Masks are compared only by GUID. Masks with equal GUIDs pass whatever their
                    // other contents.
                    Assert_EQUAL(xlocAdjMask.GUID, locAdjMask.GUID);

                    // ColorProfile
                } else if(cp != null) {
                    var xcp = xplatformValue as ColorProfile;
                    Assert_NOT_NULL(xcp);

                    // A profile matches when display name, file name, path and profile type are
                    // equal. No other profile data is compared.
                    Assert_EQUAL(cp.DisplayName, xcp.DisplayName);
                    Assert_EQUAL(cp.FileName, xcp.FileName);
                    Assert_EQUAL(cp.Path, xcp.Path);
                    Assert_EQUAL(cp.ProfileType, xcp.ProfileType);
                } else {
                    // This relies on the value's own Equals. Boxed values of different types never
                    // match, so an int 3 and a long 3 fail.
                    Assert_EQUAL(legacyValue, xplatformValue, $"Key: {key} legacyValue = {argLayerWin.GetValueUntyped(key)} xPlatform value = {argLayerXplatform.GetValueUntyped(key)} failed after {i} equals");
                }
                // i counts the keys already compared and appears in the failure message.
                ++i;
            }
        }

        /// <summary>
        /// Checks that two styles are equals, throws an exception if not.
        /// </summary>
        /// <param name="argLayerWin">Legacy style</param>
        /// <param name="argLayerXplatform">New style</param>
        public static void CheckStyles(IReadOnlyPropertySet argLayerWin, IReadOnlyPropertySet argLayerXplatform) {

            var _winStyle = argLayerWin as Style;
            var _xpstyle = argLayerXplatform as Style;

            // The style fields are compared only when both sets are Style instances. When neither
            // is, the check is skipped. When only one is, one of the not-null asserts below
            // throws.
            if(_winStyle == null && _xpstyle == null) {
                return;
            }

            Assert_NOT_NULL(_winStyle);
            Assert_NOT_NULL(_xpstyle);

            Trace.Assert(_winStyle != null && _xpstyle != null); // Done in the two lines above, just to keep the static code analisys happy
            {
                Assert_EQUAL(_winStyle.RelativeSourceDirectory, _xpstyle.RelativeSourceDirectory);
                Assert_EQUAL(_winStyle.Checkmark, _xpstyle.Checkmark);
                Assert_EQUAL(_winStyle.Filename, _xpstyle.Filename);
                Assert_EQUAL(_winStyle.FullPathFilename, _xpstyle.FullPathFilename);
                // InstanceID is the one style field required to differ. Two styles loaded from
                // separate stores are distinct instances, and equal IDs fail this check.
                Assert_NOT_EQUAL(_winStyle.InstanceID, _xpstyle.InstanceID);
                Assert_EQUAL(_winStyle.IsEmpty, _xpstyle.IsEmpty);
                Assert_EQUAL(_winStyle.IsModified, _xpstyle.IsModified);
                Assert_EQUAL(_winStyle.IsPreset, _xpstyle.IsPreset);
                Assert_EQUAL(_winStyle.IsStyle, _xpstyle.IsStyle);
                Assert_EQUAL(_winStyle.LCCFile, _xpstyle.LCCFile);
                Assert_EQUAL(_winStyle.LCCID, _xpstyle.LCCID);
                Assert_EQUAL(_winStyle.LocalICCProfilePath, _xpstyle.LocalICCProfilePath);
                Assert_EQUAL(_winStyle.Origin, _xpstyle.Origin);
                Assert_EQUAL(_winStyle.ProcessingEngine, _xpstyle.ProcessingEngine);
                Assert_EQUAL(_winStyle.StyleName, _xpstyle.StyleName);
                // Neither style may be empty. The equality check above still passes when both are
                // empty, so this line is what rejects that case.
                Assert_FALSE(_winStyle.IsEmpty || _xpstyle.IsEmpty);
                Assert_EQUAL(_winStyle.StyleSource, _xpstyle.StyleSource);
                Assert_EQUAL(_winStyle.UUID, _xpstyle.UUID);
            }
        }

        /// <summary>
        /// Checks the equality of the ImageSettings members.
        /// </summary>
        /// <param name="argSettingsXp">First ImageSettings</param>
        /// <param name="argSettingsWin">Second ImageSettings</param>
        public static void CheckImageEquality(ImageSettings argSettingsXp, ImageSettings argSettingsWin) {
            // The arguments come new-format first, the reverse of the other methods. For a failure
            // without a comment, the first value in the message is the new one.
            Assert_EQUAL(argSettingsXp.BitmapHash, argSettingsWin.BitmapHash);
            Assert_EQUAL(argSettingsXp.CompatibleReleaseVersion, argSettingsWin.CompatibleReleaseVersion);
            Assert_EQUAL(argSettingsXp.CompatibleVersion, argSettingsWin.CompatibleVersion);
            Assert_EQUAL(argSettingsXp.Format, argSettingsWin.Format);
            Assert_EQUAL(argSettingsXp.IsDirty, argSettingsWin.IsDirty);
            Assert_EQUAL(argSettingsXp.Version, argSettingsWin.Version);
            Assert_EQUAL(argSettingsXp.VisualCompatibility, argSettingsWin.VisualCompatibility);
            Assert_EQUAL(argSettingsXp.VisuallyIncompatible, argSettingsWin.VisuallyIncompatible);
            Assert_EQUAL(argSettingsXp.ImageDimensions, argSettingsWin.ImageDimensions);
            Assert_EQUAL(argSettingsXp.PixelSize, argSettingsWin.PixelSize);
        }

        /// <summary>
        /// Checks that the legacy settings are equal to the xplatform settings, throws an exception if not.
        /// </summary>
        /// <param name="settingsXPlatform">xPlatform settings</param>
        /// <param name="settingsWin">legacy settings</param>
        /// <param name="variantUUID">expected variant uuid for both variants, will throw an exception if different from read</param>
        public static void CheckSettingsEquality(ImageSettings settingsXPlatform, ImageSettings settingsWin, string variantUUID = null) {

            CheckImageEquality(settingsXPlatform, settingsWin);
            // The variant counts must match before the first variants are read.
            Assert_EQUAL(settingsXPlatform.Variants.Count, settingsWin.Variants.Count); // variants count

            // Only the first variant of each settings object is compared in depth. The remaining
            // variants are checked by count alone.
            var varWin = settingsWin.Variants[0];
            var varXPlatform = settingsXPlatform.Variants[0];

            // The variant properties are checked first, then the defaults, the adjustments, the
            // styles and the local adjustment layers, in that order.
            CheckVariant(varWin, varXPlatform, variantUUID);

            // Checking defaults layer
            {
                var layerWin = varWin.GetDefaults();
                var layer = varXPlatform.GetDefaults();

                AreLayersEquals(layerWin, layer);
            }

            // checking the adjustments
            if(varXPlatform != null) {
                var layerXpla = varXPlatform.GetAdjustments();
                var layerWin = varWin.GetAdjustments();
                AreLayersEquals(layerWin, layerXpla);
            }

            // check Styles
            {
                var wind = varWin.GetSyles();
                var xpa = varXPlatform.GetSyles();

                Assert_EQUAL(wind.Count, xpa.Count);
                // Styles are paired by index, so both lists must hold them in the same order.
                for(int i = 0; i < wind.Count; ++i) {
                    AreLayersEquals(wind[i], xpa[i]);
                }
            }

            // check LAC
            {
                var lca = varWin.LocalAdjustmentsLayers;
                var lcax = varXPlatform.LocalAdjustmentsLayers;

                // When neither variant has local adjustment layers there is nothing left to
                // compare. This return is reached only after every other check has passed, since
                // this block comes last.
                if((lca == null) && (lcax == null)) {
                    return;
                }

                Assert_NOT_NULL(lca);
                Assert_NOT_NULL(lcax);

                Assert_EQUAL(lca.Count, lcax.Count);

                // Local adjustment layers are paired by index, so their order must match.
                for(int i = 0; i < lca.Count; ++i) {
                    AreLayersEquals(lca[i], lcax[i]);
                }
            }
        }

        /// <summary>
        /// Checks that the variants are equal, throws an exception if not.
        /// </summary>
        /// <param name="argVarWin">Legacy variant</param>
        /// <param name="argVarXPlatform">New variant</param>
        /// <param name="argStringUuid">Expected uuid of both variants</param>
        /// <param name="argLastMetadataMod">Expected string of date of the last metadata modification
        /// <para>The format of the string should be dd/MM/yyyy HH:mm:ss</para>
        /// <para>The hours are specified in 24 format (i.e: 16:30:00) if not given, will compare if they are the same</para>
        /// </param>
        /// <param name="argLastRawData">Expected string of date of the last raw modification
        /// <para>The format of the string should be dd/MM/yyyy HH:mm:ss</para>
        /// <para>The hours are specified in 24 format (i.e: 16:30:00) if not given, will compare if they are the same</para>
        /// </param>
        /// <param name="argLastXmp">Expected string of date of the last xmp modification
        /// <para>The format of the string should be dd/MM/yyyy HH:mm:ss</para>
        /// <para>The hours are specified in 24 format (i.e: 16:30:00) if not given, will compare if they are the same</para>
        /// </param>
        public static void CheckVariant(VariantSettings argVarWin, VariantSettings argVarXPlatform, string argStringUuid = null, string argLastMetadataMod = null, string argLastRawData = null, string argLastXmp = null) {

            Assert_EQUAL(argVarWin.ProcessingEngine, argVarXPlatform.ProcessingEngine);
            var varx = argVarXPlatform.UUID;
            if(argStringUuid != null) {
                // The expected UUID is checked against the new variant, and the next line checks
                // the legacy variant against the new one. Together they require both variants to
                // carry the expected UUID.
                Assert_EQUAL(varx, argStringUuid);
            }
            Assert_EQUAL(argVarWin.UUID, varx);

            Assert_EQUAL(argVarXPlatform.VariantProcessCounters.LowResCounter, argVarWin.VariantProcessCounters.LowResCounter);
            Assert_EQUAL(argVarXPlatform.VariantProcessCounters.HighResCounter, argVarWin.VariantProcessCounters.HighResCounter);
            Assert_EQUAL(argVarXPlatform.VariantProcessCounters.SyncCounter, argVarWin.VariantProcessCounters.SyncCounter);

            Assert_EQUAL(argVarXPlatform.LayoutSuspended, argVarWin.LayoutSuspended);

            // Metadata modification dates
            if(argLastMetadataMod != null) {
                // ParseExact throws a FormatException unless the string matches the dd/MM/yyyy
                // HH:mm:ss pattern exactly. The invariant culture keeps the parsing independent of
                // the machine's locale. Only the new variant's date is compared with the expected
                // value.
                Assert_EQUAL(argVarXPlatform.LastMetadataModificationDate, DateTime.ParseExact(argLastMetadataMod, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            }
            if(argLastRawData != null) {
                // The same exact format is required here. Only the new variant's RAW date is
                // checked.
                Assert_EQUAL(argVarXPlatform.RAWMetadataModificationDate, DateTime.ParseExact(argLastRawData, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            }
            if(argLastXmp != null) {
                // The same exact format is required here. Only the new variant's XMP date is
                // checked.
                Assert_EQUAL(argVarXPlatform.XMPMetadataModificationDate, DateTime.ParseExact(argLastXmp, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            }

            // Process History
            IReadOnlyList<ProcessHistory> xplaPh = argVarXPlatform.GetProcessHistory();
            IReadOnlyList<ProcessHistory> winPh = argVarWin.GetProcessHistory();
            Assert_EQUAL(xplaPh.Count, winPh.Count);
            // History entries are paired by index and compared with their own Equals, so the order
            // must match.
            for(int i = 0; i < xplaPh.Count; ++i) {
                Assert_EQUAL(xplaPh[i], winPh[i]);
            }
        }
        #endregion // Public methods
    }
}
