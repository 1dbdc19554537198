/*
 * Shows an abort message built from a main text and an additional text, both marked as requiring
 * localization.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Interfaces;

public interface IAbortErrorMessageHandler
{
    void ShowAbortMessage([LocalizationRequired]string argMainText, [LocalizationRequired]string argAdditionalText);
}
