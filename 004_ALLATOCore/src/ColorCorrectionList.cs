/*
 * Wraps a native McColorCorrectionList so it can be read as a sequence of ColorCorrection values
 * and serialized by .NET. Reads never store items: the indexer and the enumerator build a new
 * ColorCorrection from the native entry on each access. The "with item" helpers never change this
 * list; they copy its items, change the copy, and pass a new candidate list through CreateNewList,
 * which returns whatever the cache's TryToGetFromCache gives back. Serialization writes all
 * corrections as one string and reads it back by splitting on ';'. A lazily built default list
 * holds the predefined preset slices followed by one Basic correction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ALLATO.Common;
using ALLATO.Common.OpenCore;
using static ALLATO.Common.OpenCore.MultiColor;
using ALLATO.Framework.Collections;
using GARTARO.ModelCoreWrapper;
using ALLATO.Framework;

namespace ALLATO.Core {
    [Serializable]
    public class ColorCorrectionList : IEnumerable<ColorCorrection>, ISerializable {
        #region private members

        private const string c_corrections = "Corrections";

        /// <summary>
        /// Filled from the wrapped list on the first GetHashCode call and reused after that; it is
        /// never recomputed.
        /// </summary>
        private int? m_hashCode;

        private readonly McColorCorrectionList m_list;

        #endregion

        #region properties

        public McColorCorrectionList McList { get { return m_list; } }

        #endregion

        #region ctors

        private ColorCorrectionList(IEnumerable<ColorCorrection> argCorrections)
            : this(new McColorCorrectionList(argCorrections == null ? new McColorCorrection[0] : argCorrections.Select(c => c.McCorrection))) { }

        public ColorCorrectionList(McColorCorrectionList argList)
        {
            // A null argument is replaced by an empty native list, and every constructor chains
            // here, so m_list is never null.
            m_list = argList ?? new McColorCorrectionList();
        }

        #endregion

        #region pregenerated

        /// <summary>
        /// When true, GetDefaultBasicColorCorrectionList returns Empty and deserialization uses a
        /// fixed HSV color converter instead of null.
        /// </summary>
        public static bool UnitTestMode = false;

        public static ColorCorrectionList Default6SliceBasicCorrection { get { return s_default6SliceBasicCorrection.Value; } }

        /// <summary>
        /// Built on the first read of Default6SliceBasicCorrection and kept from then on, so if
        /// UnitTestMode is true at that moment the cached default stays Empty.
        /// </summary>
        private static readonly Lazy<ColorCorrectionList> s_default6SliceBasicCorrection = new Lazy<ColorCorrectionList>(() => GetDefaultBasicColorCorrectionList(6));

        public static readonly ColorCorrectionList Empty = new ColorCorrectionList(new ColorCorrection[0]);

        public override int GetHashCode()
        {
            if (!m_hashCode.HasValue)
            {
                m_hashCode = m_list.GetHashCode();
            }
            return m_hashCode.Value;
        }

        public override bool Equals(object argObj)
        {
            var o = argObj as ColorCorrectionList;
            if (o == null)
            {
                return false;
            }
            if (ReferenceEquals(o, this))
            {
                return true;
            }

            // The cheap checks run first: lists of 3 and 4 items are unequal without hashing, and
            // the full comparison of the wrapped lists runs only when both the length and the
            // cached hash match.
            if (o.m_list.Length != m_list.Length)
            {
                return false;
            }

            if (o.GetHashCode() != GetHashCode())
            {
                return false;
            }

            return o.m_list.Equals(m_list);
        }

        public static ColorCorrectionList GetDefaultBasicColorCorrectionList(uint argPresetSlices)
        {
            if (UnitTestMode)
            {
                return Empty;
            }

            // The count is read back after the native call takes the list by ref, so only as many
            // entries as the call reports are wrapped, each marked as coming from a preset.
            var list = new ImgCore.OC_ColorCorrectionList { count = argPresetSlices };
            OpenCore.ColorCorrection_GetPredefinedSlices(ref list, argPresetSlices, 20f);
            IEnumerable<ColorCorrection> preset = list.corrections.Take((int)list.count).Select(x => new ColorCorrection(x, isFromPreset: true));

            // One Basic correction is appended after the presets; if the count stays at 6, the
            // result holds 7 entries with the Basic one last.
            var colorSpace = new ColorCorrection(ColorCorrection.CorrectionType.Basic);
            preset = preset.Concat(new[] { colorSpace });

            // The constructor is called directly rather than CreateNewList, so default lists are
            // not passed through the cache.
            return new ColorCorrectionList(preset);
        }

        #endregion

        #region serialization

        private ColorCorrectionList(SerializationInfo argInfo, StreamingContext argContext)
            : this(DeserializeCorrectionsFromSerializationInfo(argInfo)) { }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo argInfo, StreamingContext argContext)
        {
            // The strings are joined with no separator, while the reader splits on ';' and drops
            // empty entries, so a round trip depends on each Serialize result carrying its own ';'
            // delimiter.
            argInfo.AddValue(c_corrections, string.Join(string.Empty, this.Select(cc => cc.Serialize())));
        }

        private static IEnumerable<ColorCorrection> DeserializeCorrectionsFromSerializationInfo(SerializationInfo argInfo)
        {
            if (argInfo == null)
            {
                // Empty is returned as a plain sequence here; the constructor wraps its items
                // again in a new list.
                return Empty;
            }

            var str = argInfo.GetString(c_corrections);
            if (str == null)
            {
                return Empty;
            }

            var splitted = str.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var colorConverter = UnitTestMode ? ColorHelperHsvColorConverter.DefaultInstance : null;
            try
            {
                // The result is materialized here so that Deserialize exceptions are caught by
                // this try.
                return splitted.Select(s => ColorCorrection.Deserialize(s, colorConverter)).ToArray();
            }
            catch
            {
                // A failure in any one entry discards every entry, so a single bad correction
                // yields an empty list.
                return new ColorCorrection[0];
            }
        }

        #endregion

        #region IList implementation

        public int Length { get { return (int)m_list.Length; } }

        public ColorCorrection this[int argIndex]
        {
            // The index is cast to uint before it reaches the native list, and the entry is
            // wrapped anew on every read.
            get { return new ColorCorrection(m_list.GetValue((uint)argIndex)); }
        }

        #endregion

        #region IEnumerable implementation

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<ColorCorrection> GetEnumerator()
        {
            // Length is read again on each step, and nothing is read until the caller iterates.
            for (var i = 0U; i < m_list.Length; i++)
            {
                yield return new ColorCorrection(m_list.GetValue(i));
            }
        }

        #endregion

        #region helpers

        public static ColorCorrectionList CreateNewList(IEnumerable<ColorCorrection> argCorrections, IColorCorrectionListsCache argCache = null)
        {
            var candidate = new ColorCorrectionList(argCorrections);

            var cache = argCache ?? ColorCorrectionListsCache.DefaultInstance;

            return cache.TryToGetFromCache(candidate);
        }

        public ColorCorrectionList CreateNewListWithItemReplaced(ColorCorrection argCc, int argIndex)
        {
            // The items are copied into an array, so an index outside 0..Length-1 throws from the
            // array assignment.
            var newCorrections = this.ToArray();
            newCorrections[argIndex] = argCc;
            return CreateNewList(newCorrections);
        }

        public ColorCorrectionList CreateNewListWithItemAdded(ColorCorrection argCc)
        {
            return CreateNewList(this.Concat(new[] { argCc }));
        }

        #endregion
    }
}
