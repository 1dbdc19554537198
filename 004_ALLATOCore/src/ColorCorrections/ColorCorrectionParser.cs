/*
 * Splits a serialized list of color corrections on the list separator, deserializes each piece and
 * sorts it into one of four lists by its correction type. The out parameters receive those same
 * lists before parsing starts. Any failure, whether an exception or an unrecognized type, logs the
 * message, passes it to the error callback, empties all four lists and returns false, so the
 * caller gets either every correction or none.
 */
using System;
using System.Collections.Generic;
using ALLATO.Framework;
using ALLATO.Localization;
using ALLATO.Common.OpenCore;
using static ALLATO.Common.OpenCore.ColorCorrection;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ColorCorrections
{
    internal static class ColorCorrectionParser
    {
        internal static bool ParseFromStringAll(string argColorCorrectionsAsString, 
            Action<string> argHandleParseError,
            out IEnumerable<ColorCorrection> argBasic,
            out IEnumerable<ColorCorrection> argAdvanced,
            out IEnumerable<ColorCorrection> argSkin,
            out IEnumerable<ColorCorrection> argMaxSmooth)
        {
            var basic = new List<ColorCorrection>();
            var advanced = new List<ColorCorrection>();
            var skin = new List<ColorCorrection>();
            var maxSmooth = new List<ColorCorrection>();

            // Binding the out parameters first means they are assigned on every return path, the
            // early false returns included, and they refer to the lists that are filled
            // afterwards.
            argBasic = basic;
            argAdvanced = advanced;
            argSkin = skin;
            argMaxSmooth = maxSmooth;

            // Empty entries are dropped, so two adjacent separators add nothing and an empty input
            // returns true with four empty lists. A null input throws here, outside the try, so it
            // is not caught below.
            foreach (var colorCorrectionAsString in argColorCorrectionsAsString.Split(new []{ ColorCorrection.COLOR_CORRECTION_LIST_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    var currentColorCorrection = ColorCorrection.Deserialize(colorCorrectionAsString);

                    switch (currentColorCorrection.Type)
                    {
                        case CorrectionType.Basic:
                            basic.Add(currentColorCorrection);
                            break;
                        case CorrectionType.Adv:
                            advanced.Add(currentColorCorrection);
                            break;
                        case CorrectionType.Skin:
                            skin.Add(currentColorCorrection);
                            break;
                        case CorrectionType.MaxSmooth:
                            maxSmooth.Add(currentColorCorrection);
                            break;
                        default:
                            var warn = "Unknown correction type: " +  currentColorCorrection.Type;
                            Log.LogLineAndDebugFail(warn);
                            argHandleParseError( warn);

                            // Clearing also discards corrections already sorted from earlier
                            // entries, so no partial set reaches the caller.
                            basic.Clear();
                            advanced.Clear();
                            skin.Clear();
                            maxSmooth.Clear();

                            return false;
                    }
                }
                catch (Exception e)
                {
                    var warn = "Not all Selective Color Corrections could be loaded. Ex: " + e;
                    Log.LogLineAndDebugFail(warn);
                    argHandleParseError(warn);

                    basic.Clear();
                    advanced.Clear();
                    skin.Clear();
                    maxSmooth.Clear();

                    return false;
                }
            }

            return true;
        }
    }
}
