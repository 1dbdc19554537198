/*
 * Message record carrying one flag saying whether importing is running.
 */
namespace ALLATO.Core.Import.Messaging
{
    public record IsImportingChangedMessage(bool IsImporting);
}
