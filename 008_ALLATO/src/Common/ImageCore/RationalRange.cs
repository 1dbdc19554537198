/*
 * Pairs two Rational values as start and end and formats them as "start-end", passing format and
 * provider to both; 1/2 and 3 print "1/2-3".
 */
using System;

namespace ALLATO.Common.ImageCore
{   
    public struct RationalRange: IFormattable
    {
        public Rational start;
        public Rational end;

        public override string ToString()
        {
            return ToString(null, null);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format(formatProvider, "{0}-{1}", 
                start.ToString(format, formatProvider),
                end.ToString(format, formatProvider));
        }
    }
}
