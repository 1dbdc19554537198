/*
 * An exception that carries a reason category for a failed session import, along with an optional
 * message and inner exception.
 */
using System;

namespace ALLATO.Core.ModelEntities
{
  public class SessionImportFailedException : Exception
  {
    public enum FailReasonType
    {
      DatabaseInitialization,
      DatabaseReadout,
      DatabaseMapping,
      Unknown
    }

    private readonly FailReasonType m_failReason;

    public FailReasonType FailReason => m_failReason;

    /// <summary>
    /// Internal, so only code in this assembly can raise it; a reason is required, and the message
    /// and inner exception may be omitted.
    /// </summary>
    internal SessionImportFailedException(FailReasonType reason, string message = null, Exception innerException = null)
      : base(message, innerException)
    {
      m_failReason = reason;
    }
  }
}
