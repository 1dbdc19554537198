/*
 * Adapts CompareHelper.NumericCompare to IComparer<string> for sorting APIs.
 */
using System.Collections.Generic;

namespace ALLATO.Common
{
    public class NumericComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return CompareHelper.NumericCompare(x, y);
        }
    }
}
