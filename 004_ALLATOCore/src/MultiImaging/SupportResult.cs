/*
 * OK is value zero, so default(SupportResult) is OK.
 */
namespace ALLATO.Core.MultiImaging
{
    public enum SupportResult
    {
        OK,
        FromTrash,
        Offline,
        InProgress,
        NotRaw
    }
}
