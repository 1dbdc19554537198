using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Xml.Serialization;
using System.Globalization;
using System.Linq;

using ALLATO.Core;
using ALLATO.Core.ModelEntities;

using ALLATO.Framework;

using ModelCore = GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.ModelEntities.Internals.Document.ImportExport
{
    public class SessionImporter
    {
        private const string c_Format = "yyyy-MM-dd HH.mm.ss";
        /// <summary>
        /// 19, the length of the timestamp format.
        /// </summary>
        private static int c_DateLength = c_Format.Length;

        public static int SuffixLength()
        {
            return c_DateLength;
        }

        /// <summary>
        /// Suggests a "safe" document name built from an existing name by appending a 19-character suffix 
        /// with the current system time in yyyy-MM-dd HH.mm.ss format.
        /// </summary>
        /// <param name="argDocumentName">Input document name</param>
        /// <returns>Suggested document name</returns>
        public static string SuggestedFilename(string argDocumentName)
        {
            string filename = argDocumentName;

            // When the last 19 characters parse as a date they are removed, so only the new
            // timestamp ends the name.
            if(!string.IsNullOrWhiteSpace(DateSuffix(argDocumentName, c_Format, c_DateLength)))
            {
                // Strip down the date suffix to recompose it later
                filename = argDocumentName.Remove(argDocumentName.Length - c_DateLength);
                if(filename.EndsWith(" - ", StringComparison.Ordinal))
                {
                    filename = filename.Remove(filename.Length - 3);
                }
            }

            // Add 19-char date-based suffix
            filename += " - " + DateTime.Now.ToString(c_Format, CultureInfo.InvariantCulture);
            return filename;
        }

        private static string DateSuffix(string argDocumentName, string format, int dateLength)
        {
            DateTime date;
            // The name must be longer than the suffix, so a name that is only a date is kept
            // whole. The parse uses the current culture. A null name throws.
            if(argDocumentName.Length > dateLength && DateTime.TryParse(argDocumentName.Substring(argDocumentName.Length - dateLength), out date))
            {
                return date.ToString(format);
            }
            return null;
        }
    }
}
