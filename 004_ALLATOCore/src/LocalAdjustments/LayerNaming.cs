/*
 * Produces names for new, duplicated and submask layers by matching existing names against a
 * template whose {0} stands for a number, and tells whether a name still fits a default template.
 * NextLayerName and NextDuplicateLayerName each return one more than the highest number found,
 * matching case-insensitively. The duplicate-adjustments and submask helpers only build the
 * template and delegate to them. WasLayerNameRenamed checks a name against the templates in
 * DefaultNamesForLayerTypes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ALLATO.Core.LocalAdjustments.Wrapper.Interfaces;
using ALLATO.Core.LocalAdjustments.Wrapper.Types;
using ALLATO.Localization;

namespace ALLATO.Core.LocalAdjustments;

using I18N = ALLATO.Localization.I18N;

public static class LayerNaming
{
    /// <summary>Based on all layer names so far gets next name to use for new layer.
    /// Example: if already layer Layer 1 and Layer 3, gets called with Layer {0} returns Layer 4.</summary>
    public static string NextLayerName(
        IEnumerable<string> argExistingLayerNames,
        string argLayerBaseName)
    {
        var maxLayerNumber = 0;
        // Only {0} becomes a digit group; the rest of the base name goes into the pattern
        // unescaped. With 'Layer {0}' the pattern is ^Layer (\d+)$.
        var rx = "^" + argLayerBaseName.Replace("{0}", "(\\d+)") + "$";
        foreach (string name in argExistingLayerNames)
        {
            // Example: existing 'Layer 1', 'layer 3' and 'Sky' give a maximum of 3, so 'Layer 4'
            // is returned; with no match the result is 'Layer 1'.
            Match match = Regex.Match(name, rx, RegexOptions.IgnoreCase);
            // A digit run beyond the int range is skipped.
            if (match.Success && int.TryParse(match.Groups[1].Value, out int foundNumber))
            {
                maxLayerNumber = Math.Max(maxLayerNumber, foundNumber);
            }
        }

        return string.Format(argLayerBaseName, maxLayerNumber + 1);
    }

    public static string NextDuplicateAdjustmentsLayerName(
        ILocalAdjustmentsLayerCollection argLayers,
        string argLayerToDuplicateName)
    {
        // Null layers and layers with null or empty names are skipped.
        IEnumerable<string> existingNames = argLayers
            .Where(static x => !string.IsNullOrEmpty(x?.Name))
            .Select(static x => x.Name!);
        // The plain source name has no parenthesized number and never matches, so duplicating
        // 'Sky' first yields 'Sky (1)', then 'Sky (2)'.
        string layerName = argLayerToDuplicateName + " ({0})";
        return NextDuplicateLayerName(existingNames, layerName);
    }

    /// <summary>Based on all layer names so far gets next name to use for new duplicate layer.
    /// Example: if already layer Layer (1) and Layer (2), Layer (sunset), gets called with Layer ({0}) returns Layer (3).</summary>
    public static string NextDuplicateLayerName(
        IEnumerable<string> argExistingLayerNames,
        string argLayerName)
    {
        // The whole name is escaped, then the escaped '({0})' is replaced by literal parentheses
        // around a digit group, so other regex characters in the name match literally.
        string rx = "^" + Regex.Escape(argLayerName).Replace(Regex.Escape("({0})"), Regex.Escape("(") + "(\\d+)" + Regex.Escape(")")) + "$";
        var maxLayerNumber = argExistingLayerNames.Select(name => Regex.Match(name, rx, RegexOptions.IgnoreCase))
                                                  .Where(match => match.Success)
                                                  .Select(match => int.TryParse(match.Groups[1].Value, out int number) ? number : 0)
                                                  .Prepend(0)
                                                  .Max();

        return string.Format(argLayerName, ++maxLayerNumber);
    }

    public static string NextSubmaskName(Submask argSubmaskType, List<string> argSubmaskNames)
    {
        // Unknown submask kinds fall back to a generic name. The result is then numbered against
        // the given submask names, not against layer names.
        string layerBaseName = argSubmaskType switch
        {
            Submask.Brush          => Localize.SUBMASK_BRUSH,
            Submask.MagicBrush     => Localize.SUBMASK_MAGIC_BRUSH,
            Submask.LinearGradient => Localize.SUBMASK_LINEAR_GRADIENT,
            Submask.RadialGradient => Localize.SUBMASK_RADIAL_GRADIENT,
            Submask.Luma           => Localize.SUBMASK_LUMA,
            Submask.Subject        => Localize.SUBJECT_MASK_LAYER_NAME,
            Submask.Background     => Localize.BACKGROUND_MASK_LAYER_NAME,
            Submask.People         => Localize.PEOPLE_MASK_LAYER_NAME,
            Submask.AISelect       => Localize.SUBMASK_AI_SELECT,
            _                      => Localize.SUBMASK_FALLBACK_NAME
        };

        return NextLayerName(argSubmaskNames, layerBaseName);
    }

    /// <summary>This method checks if the given layer name is same as the default layer name for any layer type.</summary>
    /// <param name="argLayerName">The string to be checked.</param>
    public static bool WasLayerNameRenamed(string argLayerName)
    {
        argLayerName = argLayerName.Trim();

        foreach (string defaultName in DefaultNamesForLayerTypes.Values)
        {
            // Empty templates and templates without {0} are skipped, so a name equal to a fixed
            // default name still counts as renamed.
            if (!string.IsNullOrEmpty(defaultName) && defaultName.Contains("{0}"))
            {
                string rx = "^" + defaultName.Replace("{0}", "(\\d+)") + "$";
                // Example: if a template reads 'Layer {0}', the trimmed ' layer 7 ' matches and
                // false is returned.
                if (Regex.IsMatch(argLayerName, rx, RegexOptions.IgnoreCase))
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Maps each default layer kind to its localized name template; WasLayerNameRenamed reads only
    /// the values.
    /// </summary>
    public static readonly IReadOnlyDictionary<DefaultLayerName, string> DefaultNamesForLayerTypes = new Dictionary<DefaultLayerName, string>
    {
        [DefaultLayerName.None]              = I18N.LOCAL_ADJUSTMENTS_NEW_LAYER_NAME,
        [DefaultLayerName.Clone]             = I18N.CLONE_NEW_LAYER_NAME,
        [DefaultLayerName.Heal]              = I18N.HEAL_NEW_LAYER_NAME,
        [DefaultLayerName.Brush]             = Localize.BRUSH_MASK_LAYER_NAME,
        [DefaultLayerName.MagicBrush]        = Localize.MAGIC_BRUSH_MASK_LAYER_NAME,
        [DefaultLayerName.AI]                = Localize.AI_MASK_LAYER_NAME,
        [DefaultLayerName.LinearGradient]    = Localize.LINEAR_GRADIENT_MASK_LAYER_NAME,
        [DefaultLayerName.RadialGradient]    = Localize.RADIAL_GRADIENT_MASK_LAYER_NAME,
        [DefaultLayerName.ColorRange]        = Localize.COLOR_RANGE_MASK_LAYER_NAME,
        [DefaultLayerName.Filled]            = Localize.FILLED_LAYER_NAME,
        [DefaultLayerName.FromImageLayer]    = Localize.MOVED_FROM_IMAGE_LAYER_NAME,
        [DefaultLayerName.Subject]           = Localize.SUBJECT_MASK_LAYER_NAME,
        [DefaultLayerName.Background]        = Localize.BACKGROUND_MASK_LAYER_NAME,
        [DefaultLayerName.People]            = Localize.SKIN_MASK_LAYER_NAME,
        [DefaultLayerName.Body]              = Localize.BODY_MASK_LAYER_NAME,
        [DefaultLayerName.Face]              = Localize.FACE_MASK_LAYER_NAME,
        [DefaultLayerName.IrisAndPupil]      = Localize.PUPILANDIRIS_MASK_LAYER_NAME,
        [DefaultLayerName.Sclera]            = Localize.SCLERA_MASK_LAYER_NAME,
        [DefaultLayerName.Eyebrows]          = Localize.EYEBROWS_MASK_LAYER_NAME,
        [DefaultLayerName.Lips]              = Localize.LIPS_MASK_LAYER_NAME,
        [DefaultLayerName.Hair]              = Localize.HAIR_MASK_LAYER_NAME,
        [DefaultLayerName.Clothes]           = Localize.CLOTHES_MASK_LAYER_NAME,
    };
}
