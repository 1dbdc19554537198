/*
 * Carries the image file name lacking a mask; the internal constructor limits creation to this
 * assembly.
 */
namespace ALLATO.Core.Messaging.ModelMessages
{
    public class MaskMissingErrorMessage
    {
        public string ImageFileName { get; }

        internal MaskMissingErrorMessage(string argImageFileName)
        {
            ImageFileName = argImageFileName;
        }
    }
}
