/*
 * Computes a string hash with a fixed algorithm, two interleaved multiply-by-33-and-xor streams
 * seeded with 5381, so the value stays the same between runs.
 */
using System.Xml.Serialization;
using ALLATO.Framework;

namespace ALLATO.Core.Utilities
{
    public static class LegacyNetFrameworkHelper
    {
        /// <summary>
        /// For R5, classic .Net Releases (GetHashCode for string was randomized in .Net Core)
        /// </summary>
        unsafe public static int GetHashCode(string argString)
        {
            fixed (char* src = argString)
            {
                int hash1 = 5381;
                int hash2 = hash1;

                char* s = src;

                int c;
                // Even-index chars feed hash1 and odd-index chars feed hash2. Reading stops at the
                // terminating null char or at the first embedded one.
                while ((c = *s) != 0)
                {
                    hash1 = ((hash1 << 5) + hash1) ^ c;
                    int c2 = s[1];
                    if (c2 == 0)
                        break;
                    hash2 = ((hash2 << 5) + hash2) ^ c2;
                    s += 2;
                }

                return hash1 + (hash2 * 1566083941);
            }
        }
    }
}
