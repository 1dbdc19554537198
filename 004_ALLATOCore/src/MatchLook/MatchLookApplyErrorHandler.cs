/*
 * Logs each Match Look file failure as it is reported and shows one summary message box when the
 * operation completes. VariantFailed is called once per failed file and records it in a shared
 * list. OperationCompletedShowErrorSummary then reads that list to choose the message and its
 * description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.Interfaces;
using ALLATO.Localization;

namespace ALLATO.Core.MatchLook
{
    // Handles errors for Match Look.
    public class MatchLookApplyErrorHandler : IMatchLookErrorHandler
    {
        private readonly IUserLog m_userLog;
        private readonly IMessageBoxPresenter m_messageBoxPresenter;
        /// <summary>
        /// Nothing in this class clears this list, so a second summary call repeats every earlier
        /// failure.
        /// </summary>
        private List<FailureInfo> m_failedFiles = new List<FailureInfo>();

        public MatchLookApplyErrorHandler(IUserLog argUserLog, IMessageBoxPresenter argMessageBoxPresenter)
        {
            m_userLog = argUserLog;
            m_messageBoxPresenter = argMessageBoxPresenter;
        }

        public void VariantFailed(string argFile, string argDetails, SpecialCausesOfError argCauseOfError)
        {
            // A failure marked only ReadOnlyVariant is neither logged nor counted. ReadOnlyVariant
            // together with ConsistentLookVariantFailed is kept.
            if (argCauseOfError.HasFlag(SpecialCausesOfError.ReadOnlyVariant) && !argCauseOfError.HasFlag(SpecialCausesOfError.ConsistentLookVariantFailed))
            {
                return;
            }
            m_userLog.LogError(string.Format(Localize.MATCH_LOOK_FAILED_TO_APPLY_TO_ONE_IMAGE_ERROR_MESSAGE, argFile), argDetails, false);
            m_failedFiles.Add(new FailureInfo(argFile, argCauseOfError));
        }

        public void OperationCompletedShowErrorSummary()
        {
            // No recorded failures means no message box.
            if (m_failedFiles.Count == 0)
            {
                return;
            }

            // These flags may come from different failures: any primary failure plus any read-only
            // failure picks the specific description; the primary layer-limit one needs both on one failure.
            bool isPrimaryImageVariant = m_failedFiles.Any(f => f.CauseOfError.HasFlag(SpecialCausesOfError.ConsistentLookVariantFailed));
            // This checks MaxLayersReached on any failure, and it matters only when no failure has
            // ConsistentLookVariantFailed.
            bool primaryVariantHasReachedLayersLimit = m_failedFiles.Any(f => f.CauseOfError.HasFlag(SpecialCausesOfError.MaxLayersReached));
            
            // Message
            string message = m_failedFiles.Count == 1
                                    ? string.Format(Localize.MATCH_LOOK_FAILED_TO_APPLY_TO_ONE_IMAGE_ERROR_MESSAGE, m_failedFiles.Single().File)
                                    : string.Format(Localize.MATCH_LOOK_FAILED_TO_APPLY_TO_MULTIPLE_IMAGES_ERROR_MESSAGE, m_failedFiles.Count);
            // Description
            string description = Localize.GENERIC_PROCESSING_FAILURE_REFERRING_TO_EVENT_LOG_ERROR_DESCRIPTION;
            if (isPrimaryImageVariant)
            {
                // Read-only-only failures were dropped in VariantFailed, so any ReadOnlyVariant
                // entry here also carries ConsistentLookVariantFailed.
                if (m_failedFiles.Any(f => f.CauseOfError.HasFlag(SpecialCausesOfError.ReadOnlyVariant)))
                {
                    description = Localize.PRIMARY_VARIANT_IS_READ_ONLY_ERROR_DESCRIPTION;
                }
                else if (m_failedFiles.Any(f => f.CauseOfError.HasFlag(SpecialCausesOfError.ConsistentLookVariantFailed) && f.CauseOfError.HasFlag(SpecialCausesOfError.MaxLayersReached)))
                {
                    description = Localize.PRIMARY_VARIANT_HAS_REACHED_MAXIMUM_NUMBER_OF_LAYERS_ERROR_DESCRIPTION;
                }
            }
            else if (primaryVariantHasReachedLayersLimit)
            {
                // For example, two failures where one has MaxLayersReached and neither is primary
                // give the general layer-limit text.
                description = Localize.MAXIMUM_NUMBER_OF_LAYERS_HAS_BEEN_REACHED_ERROR_MESSAGE;
            }
            // With no presenter the box is skipped, and the errors remain only in the user log.
            m_messageBoxPresenter?.Show(message, description);
        }

        private record FailureInfo(string File, SpecialCausesOfError CauseOfError);
    }
}
