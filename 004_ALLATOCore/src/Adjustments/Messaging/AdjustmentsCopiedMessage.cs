/*
 * An empty record used as a message that adjustments were copied.
 */
namespace ALLATO.Core.Adjustments.Messaging
{
    public record AdjustmentsCopiedMessage;
}
