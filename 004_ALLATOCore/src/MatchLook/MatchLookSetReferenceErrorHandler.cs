using ALLATO.Core.Interfaces;
using ALLATO.Localization;

namespace ALLATO.Core.MatchLook
{
    /// <summary>
    /// Concrete implementation that handles logging failed matches or looks to event log.
    /// Each object is expected to be used just for one single operation. If used for another operation, the internal list of failed cases should be cleared before new operation starts.
    /// </summary>
    public class MatchLookSetReferenceErrorHandler : IMatchLookErrorHandler
    {
        private readonly IUserLog m_userLog;
        private readonly IMessageBoxPresenter m_messageBoxPresenter;
        /// <summary>
        /// Never cleared in this class. Reusing an instance for a second operation also counts the
        /// failures from the first.
        /// </summary>
        private List<FailureInfo> m_failedFiles = new List<FailureInfo>();
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="argUserLog">User log instance to write logs to</param>
        /// <param name="argMessageBoxPresenter">Message Box Presenter to show message box</param>
        public MatchLookSetReferenceErrorHandler(IUserLog argUserLog, IMessageBoxPresenter argMessageBoxPresenter)
        {
            m_userLog = argUserLog;
            m_messageBoxPresenter = argMessageBoxPresenter;
        }

        /// <inheritdoc/>
        public void VariantFailed(string argFile, string argDetails, SpecialCausesOfError argCauseOfError)
        {
            // Each failure goes to the user log at once. The message box waits for
            // OperationCompletedShowErrorSummary.
            m_userLog.LogError(string.Format(Localize.MATCH_LOOK_FAILED_TO_SET_ONE_REFERENCE_ERROR_MESSAGE, argFile), argDetails, false);
            // The same file failing twice is recorded twice and counted twice in the summary.
            m_failedFiles.Add(new FailureInfo(argFile, argCauseOfError == SpecialCausesOfError.UnsupportedFile ));
        }

        /// <inheritdoc/>
        public void OperationCompletedShowErrorSummary()
        {
            // One unsupported file among many switches the whole summary to the unsupported-file
            // description.
            bool causedByUnsupportedFileIsFound = m_failedFiles.Any(f => f.CausedByUnsupportedFile);

            // No failures shows nothing. One failure names the file, while two or more show only
            // the count.
            if (m_failedFiles.Count == 1)
            {
                m_messageBoxPresenter.Show(String.Format(Localize.MATCH_LOOK_FAILED_TO_SET_ONE_REFERENCE_ERROR_MESSAGE, m_failedFiles.Single().File),
                    causedByUnsupportedFileIsFound ? Localize.GENERIC_UNSUPPORTED_ONE_FILE_FAILURE_REFERRING_TO_EVENT_LOG_ERROR_DESCRIPTION : Localize.GENERIC_PROCESSING_FAILURE_REFERRING_TO_EVENT_LOG_ERROR_DESCRIPTION);
            }
            else if (m_failedFiles.Count > 1)
            {
                m_messageBoxPresenter.Show(String.Format(Localize.MATCH_LOOK_FAILED_TO_SET_MULTIPLE_REFERENCES_ERROR_MESSAGE, m_failedFiles.Count),
                    causedByUnsupportedFileIsFound ? Localize.GENERIC_UNSUPPORTED_MULTIPLE_FILES_FAILURE_REFERRING_TO_EVENT_LOG_ERROR_DESCRIPTION : Localize.GENERIC_PROCESSING_FAILURE_REFERRING_TO_EVENT_LOG_ERROR_DESCRIPTION);
            }
        }

        private record FailureInfo(string File, bool CausedByUnsupportedFile);
    }
}
