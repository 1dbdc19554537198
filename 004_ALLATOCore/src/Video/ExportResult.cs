/*
 * Outcome of an export: a success flag and a message for the user.
 */
namespace ALLATO.Core.Video;

public record ExportResult(bool IsSuccess, string UserMessage)
{
    public static ExportResult Success = new(true, string.Empty);

    public bool IsFailed => !IsSuccess;
}
