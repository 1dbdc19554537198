/*
 * A string set that compares its entries ordinally and ignores case.
 */
using System;
using System.Collections.Generic;

namespace ALLATO.Core.Import
{
    internal class CaseInsensitiveHashset : HashSet<string>
    {
        public CaseInsensitiveHashset() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
