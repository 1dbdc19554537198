/*
 * An exception for a failed session import. Along with the usual message and inner exception, it
 * carries a FailReasonType naming the failed stage; only code in this assembly can construct it.
 */
using System;

namespace ALLATO.Core.Import
{
    public class SessionImportFailedException : Exception
    {
        private readonly FailReasonType m_failReason;
        public FailReasonType FailReason => m_failReason;

        public enum FailReasonType
        {
            DatabaseInitialization,
            DatabaseReadout,
            DatabaseMapping,
            Unknown
        }

        internal SessionImportFailedException(FailReasonType reason, string message = null, Exception innerException = null)
        : base(message, innerException)
        {
            m_failReason = reason;
        }
    }
}
