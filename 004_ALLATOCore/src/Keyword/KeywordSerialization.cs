using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core.Keyword
{
    /// <summary>
    /// File flags used in Master.ktl within .brivivel
    /// </summary>
    public class KeywordSerialization
    {
        /// <summary>
        /// Separator found while serializing in MasterData.
        /// </summary>
        internal const char LevelSeparator = '|';
        /// <summary>
        /// '&lt;' lists levels child first; normalization reverses them into '|' order.
        /// </summary>
        internal const char ChildOfSeparator = '<';
        internal const char ParentOfSeparator = '>';
        /// <summary>
        /// ',' and ';' separate whole keywords, while the other three separate levels within one
        /// keyword.
        /// </summary>
        internal const char KeywordSeparator = ',';
        internal const char AlternativeKeywordSeparator = ';';

        /// <summary>
        /// Separator found while serializing in MasterData.
        /// </summary>
        public const char LevelSeparatorPublic = '|';

        /// <summary>
        /// All keyword separators that the normalization function should/will use to normalize the imported keywords.
        /// </summary>
        internal static IReadOnlyList<char> KeywordSeparators = new List<char>
        {
            KeywordSeparator,
            AlternativeKeywordSeparator
        };

        /// <summary>
        /// Used by IsValidKeywordValue to reject a single level containing any separator.
        /// </summary>
        internal static IReadOnlyList<char> AllKeywordSeparators = KeywordSeparators
            .Concat(new[] { LevelSeparator, ChildOfSeparator, ParentOfSeparator }).ToList();

        /// <summary>
        /// This exposes the same list instance, not a copy.
        /// </summary>
        public static IReadOnlyList<char> AllKeywordSeparatorsPublic = AllKeywordSeparators;
    }
}
