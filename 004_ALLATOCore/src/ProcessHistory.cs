/*
 * A serializable value type that pairs a processing date with a URL. Both properties are
 * read-write, and because it is a struct, each copy changes independently.
 */
using System;

namespace ALLATO.Core {
    [Serializable]
    public struct ProcessHistory {
        public ProcessHistory(DateTime processDate, string url) {
            this.processDate = processDate;
            this.url = url;
        }

        private DateTime processDate;
        private string url;
        
        public string Url {
            get { return url; }
            set { url = value; }
        }
        public DateTime ProcessDate {
            get { return processDate; }
            set { processDate = value; }
        }
    }
}
