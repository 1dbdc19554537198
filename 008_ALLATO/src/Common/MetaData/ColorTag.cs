namespace ALLATO.Common.MetaData
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using ALLATO.Common.Resources;

    /// <summary>
    /// Data class to map color tag colors and names.
    /// </summary>
    public class ColorTag
    {
        private const int c_alpha = 180;
        /// <summary>
        /// Index is the C1 id, value the Adobe id: C1 2 and 3 map to 6 and 7, and C1 4 to 7 map to
        /// 2 to 5. The table must stay a permutation so the reverse lookup in ColorTagToC1 is
        /// unique.
        /// </summary>
        private static readonly int[] s_colorTagMapping = { 0, 1, 6, 7, 2, 3, 4, 5 };

        /// <summary>
        /// Gets the Id to be used for Adobe et cetera
        /// </summary>
        public ColorTagsEnum Id { get; }

        /// <summary>
        /// Gets the color assigned to the color tag
        /// </summary>
        public Color Color { get; }

        /// <summary>
        /// Gets the name of the color tag
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Returns a sequence of tuples, mapping the Id of the color tag to its text label,
        /// just like in C1
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Tuple<int, string>> GetIndexToLabelMapper()
        {
            // Evaluated lazily over AllColorTags, so the order follows that array.
            return ColorTag.AllColorTags.Select(a => new Tuple<int, string>((int)a.Id, a.Name));
        }

        /// <summary>
        /// Holds the list of all avaiable color tags [Value, Color, Name], should be always be in sync with ALLATO.Common.Resources.I18N.COLORTAG_COLOR_*
        /// </summary>
        public static readonly ColorTag[] AllColorTags =
            {
                new ColorTag(ColorTagsEnum.None, Color.Transparent, I18N.COLORTAG_COLOR_NONE),
                new ColorTag(ColorTagsEnum.Red, Color.FromArgb(c_alpha, Color.Red), I18N.COLORTAG_COLOR_RED),
                new ColorTag(ColorTagsEnum.Orange, Color.FromArgb(c_alpha, Color.Orange), I18N.COLORTAG_COLOR_ORANGE),
                new ColorTag(ColorTagsEnum.Yellow, Color.FromArgb(c_alpha, Color.Yellow), I18N.COLORTAG_COLOR_YELLOW),
                new ColorTag(ColorTagsEnum.Green, Color.FromArgb(c_alpha, Color.LimeGreen), I18N.COLORTAG_COLOR_GREEN),
                new ColorTag(ColorTagsEnum.Blue, Color.FromArgb(c_alpha, Color.DodgerBlue), I18N.COLORTAG_COLOR_BLUE),
                new ColorTag(ColorTagsEnum.Pink, Color.FromArgb(c_alpha, Color.DeepPink), I18N.COLORTAG_COLOR_PINK),
                new ColorTag(ColorTagsEnum.Purple, Color.FromArgb(c_alpha, Color.BlueViolet), I18N.COLORTAG_COLOR_PURPLE)
            };

        /// <summary>
        /// Private so only the fixed set in AllColorTags exists.
        /// </summary>
        private ColorTag(ColorTagsEnum argId, Color argColor, string argName)
        {
            this.Id = argId;
            this.Color = argColor;
            this.Name = argName;
        }

        /// <summary>
        /// Method returning an Adobe conform color tag ID for C1 ones.
        /// If a None or unknown ColorTag is given, 0 is returned
        /// </summary>
        /// <param name="argC1ColorTag"></param>
        /// <returns></returns>
        public static int ColorTagToAdobe(int argC1ColorTag)
        {
            // Negative ids are treated as None.
            if (argC1ColorTag < 0)
            {
                argC1ColorTag = 0;
            }

            // Ids past the table map to 0 (None) instead of throwing.
            if (argC1ColorTag >= s_colorTagMapping.Length)
            {
                return 0;
            }

            return s_colorTagMapping[argC1ColorTag];
        }

        /// <summary>
        /// Method returning a C1 conform color tag ID from Adobe ones.
        /// If a None ColorTag is given, <see cref="ColorTagsEnum.None"/>returned
        /// </summary>
        /// <param name="argAdobeColorTag"></param>
        /// <returns></returns>
        public static int ColorTagToC1(int argAdobeColorTag)
        {
            // Linear reverse lookup, e.g. Adobe 6 gives C1 2; an unknown Adobe id gives 0.
            for (var i = 0; i < s_colorTagMapping.Length; i++) 
            {
                if (s_colorTagMapping[i] == argAdobeColorTag) {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Converts from Adobe, but if the flag that is set is set by C1, then return actual color tag, not Flag (which is the same).
        /// If however the previous flag has been set by adobe to None, then it will stay none (as C1 cannot differentiate between Red and None).
        /// </summary>
        /// <param name="argAdobeColorTag"></param>
        /// <param name="argLabel"></param>
        /// <returns></returns>
        public static int ColorTagToC1IfSetByC1(int argAdobeColorTag, string argLabel)
        {
            // Without a label there is nothing to disambiguate, so the plain reverse mapping is
            // used.
            if (string.IsNullOrEmpty(argLabel))
            {
                return ColorTagToC1(argAdobeColorTag);
            }

            int firstIndex = 0;
            // A C1 index is returned early only when the label contains that tag's enum name;
            // otherwise the last index whose mapping matches is returned, or 0 if none does.
            for (var i = 0; i < s_colorTagMapping.Length; i++)
            {
                if (s_colorTagMapping[i] == argAdobeColorTag)
                {
                    // Guards against the mapping table being longer than AllColorTags.
                    if (i < AllColorTags.Length)
                    {
                        if (argLabel.Contains(AllColorTags[i].Id.ToString()))
                        {
                            return i;
                        }
                    }
                    firstIndex = i;
                }
            }

            return firstIndex;
        }
    }
}
