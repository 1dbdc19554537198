/*
 * Keeps an ordered array of corrections behind value equality and a cached hash, and serializes
 * them as one string made by joining each correction's own text. New lists come from
 * CreateNewList, which asks a cache for an equal known list so common lists such as Empty and the
 * default list can share one instance. The default list is built from the engine's predefined
 * slices with a whole-image Basic correction added at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Security.Permissions;

namespace ALLATO.Common.OpenCore
{
    [Serializable]
    public class ColorCorrectionList : IEnumerable<ColorCorrection>, ISerializable
    {
        #region Static members

        /// <summary>
        /// When set, GetDefaultBasicColorCorrectionList returns Empty without calling the engine,
        /// and deserialization supplies the default HSV converter instance.
        /// </summary>
        public static bool UnitTestMode = false;

        /// <summary>
        /// Built on first access only, which is also when the cache's static list first reads it.
        /// </summary>
        private static readonly Lazy<ColorCorrectionList> s_default6SliceBasicCorrection = new Lazy<ColorCorrectionList>(
            () => GetDefaultBasicColorCorrectionList(6));

        public static readonly ColorCorrectionList Empty = new ColorCorrectionList(null);

        #endregion Static members

        #region Fields and properties

        private const string c_corrections = "Corrections";

        /// <summary>
        /// Nullable so that a combined hash of 0 is cached too.
        /// </summary>
        private int? m_hashCode;

        private readonly ColorCorrection[] m_list;

        public static ColorCorrectionList Default6SliceBasicCorrection
        {
            get { return s_default6SliceBasicCorrection.Value; }
        }

        #endregion Fields and properties

        #region Constructor(s)

        private ColorCorrectionList(IEnumerable<ColorCorrection> argCorrections)
        {
            // A null sequence gives an empty array, and ToArray takes its own array so the
            // caller's sequence is read only once.
            m_list = argCorrections == null ?
                new ColorCorrection[0] :
                argCorrections.ToArray();
        }

        private ColorCorrectionList(SerializationInfo argInfo, StreamingContext argContext)
            : this(DeserializeCorrectionsFromSerializationInfo(argInfo))
        {
        }

        #endregion Constructor(s)

        #region Object overrides

        public override int GetHashCode()
        {
            if (!m_hashCode.HasValue)
            {
                m_hashCode = CombineHashes(m_list.Select(cc => cc.GetHashCode()));
            }

            return m_hashCode.Value;
        }

        /// <summary>
        /// Order-sensitive fold: result = 33 * result XOR hash, wrapping on overflow. Example:
        /// hashes 1 then 2 give 1, then 33 XOR 2 = 35. A null or empty sequence gives 0.
        /// </summary>
        internal static int CombineHashes(IEnumerable<int> argHashes)
        {
            if (argHashes == null)
            {
                return 0;
            }

            var result = 0;
            foreach (var hash in argHashes)
            {
                unchecked
                {
                    result = (33 * result) ^ hash;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks length and then the cached hashes as cheap rejections before the
        /// element-by-element comparison, so the same items in a different order are unequal.
        /// </summary>
        public override bool Equals(object argObj)
        {
            var other = argObj as ColorCorrectionList;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            if (other.m_list.Length != m_list.Length)
            {
                return false;
            }

            if (other.GetHashCode() != GetHashCode())
            {
                return false;
            }

            for (var i = 0; i < m_list.Length; ++i)
            {
                var otherCc = other.m_list[i];
                if (!otherCc.Equals(m_list[i]))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Object overrides

        #region Static methods

        /// <summary>
        /// The 20.0f is passed to the engine unchanged. The result holds the engine's count of
        /// predefined slices, all enabled, plus one whole-image Basic correction.
        /// </summary>
        public static ColorCorrectionList GetDefaultBasicColorCorrectionList(uint argPresetSlices)
        {
            if (UnitTestMode)
            {
                return Empty;
            }

            var cList = new ImgCore.OC_ColorCorrectionList{count = argPresetSlices};
            OpenCore.ColorCorrection_GetPredefinedSlices(ref cList, argPresetSlices, 20.0f);

            IEnumerable<ColorCorrection> list = cList.corrections.Take((int)cList.count).Select(x => new ColorCorrection(x, true));

            // Also add a whole-image basic correction
            var ColorSense = new ColorCorrection(ColorCorrection.CorrectionType.Basic);

            list = list.Concat(new [] { ColorSense });

            var result = new ColorCorrectionList(list);

            return result;
        }

        #endregion Static methods

        #region Methods

        /// <summary>
        /// Returns Empty for missing info or a missing string. If any single entry fails to parse,
        /// the whole list comes back empty rather than partial.
        /// </summary>
        private static IEnumerable<ColorCorrection> DeserializeCorrectionsFromSerializationInfo(SerializationInfo argInfo)
        {
            if (argInfo == null)
            {
                return Empty;
            }

            var strSettingsArray = argInfo.GetString(c_corrections);
            if (strSettingsArray == null)
            {
                return Empty;
            }

            // RemoveEmptyEntries drops the empty piece after the final ';'.
            var arrSplit = strSettingsArray.Split(new[] { ColorCorrection.COLOR_CORRECTION_LIST_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);

            var colorConverter = UnitTestMode ? MultiColor.ColorHelperHsvColorConverter.DefaultInstance : null;
            IEnumerable<ColorCorrection> correctionList;
            try
            {
                // ToArray inside the try forces every Deserialize call to run here, so failures
                // are caught here and not when the list is enumerated later.
                correctionList = arrSplit.Select(s => ColorCorrection.Deserialize(s, colorConverter)).ToArray();
            }
            catch
            {
                correctionList = new ColorCorrection[0];
            }

            return correctionList;
        }

        #endregion Methods

        #region IEnumerable<ColorCorrection> Implementation

        public int Length
        {
            get { return m_list.Length; }
        }

        public ColorCorrection this[int argIndex]
        {
            get { return m_list[argIndex]; }
        }

        public IEnumerator<ColorCorrection> GetEnumerator()
        {
            return ((IEnumerable<ColorCorrection>)m_list).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        #endregion IEnumerable<ColorCorrection> Implementation

        #region ISerializable Members

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo argInfo, StreamingContext argContext)
        {
            // Joined with no separator because each entry already ends in ';', which the
            // deserializing constructor splits on.
            argInfo.AddValue(
                c_corrections,
                string.Join(
                    string.Empty,
                    this.Select(cc => cc.Serialize())));
        }

        #endregion ISerializable Members

        /// <summary>
        /// Returns the cached instance when an equal known list exists, otherwise the new list
        /// itself.
        /// </summary>
        public static ColorCorrectionList CreateNewList(IEnumerable<ColorCorrection> argCorrections,
            IColorCorrectionListsCache argCache = null)
        {
            var newList = new ColorCorrectionList(argCorrections);
            var cache = argCache ?? ColorCorrectionListsCache.DefaultInstance;
            var res = cache.TryToGetFromCache(newList);
            return res;
        }

        public ColorCorrectionList CreateNewListWithItemReplaced(ColorCorrection argCc, int argIndex)
        {
            // Works on a copy so this list stays unchanged; an index outside the array throws from
            // the assignment.
            var newList = m_list.ToArray();
            newList[argIndex] = argCc;
            return CreateNewList(newList);
        }

        public ColorCorrectionList CreateNewListWithItemAdded(ColorCorrection argCc)
        {
            return CreateNewList(m_list.Concat(new[]{argCc}));
        }
    }
}
