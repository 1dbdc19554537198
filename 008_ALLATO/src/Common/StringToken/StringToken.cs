using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ALLATO.Common.DestinationNaming;

namespace ALLATO.Common.StringToken
{
    /// <summary>
    /// Reads a naming template back into tokens. A template is the TokenNameRepresentation of a
    /// name: each token's bracketed StringToken (for example "[Counter]") with the user's own text
    /// between them.
    /// </summary>
    public static class StringToken
    {
        private static readonly Regex s_pieces = new Regex(@"\[[^\[\]]*\]|[^\[]+|\[", RegexOptions.Compiled);

        /// <summary>
        /// Splits the template into bracketed pieces and the text runs between them.
        /// </summary>
        public static IEnumerable<string> SplitToTokens(string argTemplate)
        {
            if (string.IsNullOrEmpty(argTemplate))
                return Enumerable.Empty<string>();
            return s_pieces.Matches(argTemplate).Cast<Match>().Select(m => m.Value).ToArray();
        }

        /// <summary>
        /// The token whose StringToken is this piece. A piece that names no token, or one that is
        /// not among argAllowedTokens when those are given, stays the user's text.
        /// </summary>
        public static NameTokenBase GetToken(string argPiece, IEnumerable<string> argAllowedTokens)
        {
            if (argPiece.StartsWith("[") && argPiece.EndsWith("]") && (argAllowedTokens == null || argAllowedTokens.Contains(argPiece)))
            {
                var token = AllTokens().FirstOrDefault(t => t.StringToken == argPiece);
                if (token != null)
                    return token;
            }
            return new NameTokenUserString(argPiece);
        }

        private const int c_maxCounterDigits = 10;

        private static IEnumerable<NameTokenBase> AllTokens()
        {
            foreach (NameTokenType type in Enum.GetValues(typeof(NameTokenType)))
            {
                if (type == NameTokenType.UserString || type == NameTokenType.Counter || type == NameTokenType.DateTime)
                    continue;
                NameToken token;
                try
                {
                    token = new NameToken(type);
                }
                catch (ArgumentOutOfRangeException)
                {
                    continue;
                }
                yield return token;
            }
            for (int digits = 1; digits <= c_maxCounterDigits; digits++)
                yield return new NameTokenCounter(digits);
            foreach (NameTokenDateTimeOrigin origin in Enum.GetValues(typeof(NameTokenDateTimeOrigin)))
            {
                foreach (NameTokenDateTime.DateTimeFormat format in Enum.GetValues(typeof(NameTokenDateTime.DateTimeFormat)))
                {
                    if (!string.IsNullOrEmpty(NameTokenDateTime.CreateStringToken(format, origin)))
                        yield return new NameTokenDateTime(format, origin);
                }
            }
        }
    }
}
