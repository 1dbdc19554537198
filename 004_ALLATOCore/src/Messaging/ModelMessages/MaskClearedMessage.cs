/*
 * Empty marker message whose type alone reports a cleared mask.
 */
namespace ALLATO.Core.Messaging.ModelMessages
{
    public class MaskClearedMessage
    {
    }
}
