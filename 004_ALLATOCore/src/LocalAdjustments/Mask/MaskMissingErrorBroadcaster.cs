/*
 * Posts a mask-missing message, carrying the image file name, to a message bus set through SetBus;
 * one shared default instance is exposed.
 */
#pragma warning disable 1591
#pragma warning disable 1587

#region Usings

using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Framework.Messaging;
using GARTARO.ResharperAnnotations;

#endregion

namespace ALLATO.Core.LocalAdjustments.Mask
{
    ///<summary>Provides support in sending a global message regarding a missing mask</summary>
    public class MaskMissingErrorBroadcaster : IMaskMissingErrorBroadcaster
    {
        [NotNull]
        public static readonly MaskMissingErrorBroadcaster DefaultInstance = new MaskMissingErrorBroadcaster();

        [CanBeNull]
        private IMessageBus m_globalBus { get; set; }

        public void PostMaskMissingError(string argImageFileName)
        {
            // Until SetBus is called, or after it is given null, posting does nothing.
            m_globalBus?.Post(new MaskMissingErrorMessage(argImageFileName));
        }

        public void SetBus(IMessageBus argBus)
        {
            m_globalBus = argBus;
        }
    }
}
