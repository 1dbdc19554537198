/*
 * Immutable message wrapping one of three SignalR event kinds with an untyped payload; both may be
 * null, so handlers must check and cast.
 */
namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed class COLiveSignalrEventMessage
    {
        public enum SignalrEvent { OnMessage, OnError, OnReconnect}

        public COLiveSignalrEventMessage(SignalrEvent? argEvent, object argObject)
        {
            Event = argEvent;
            EventObject = argObject;
        }

        public SignalrEvent? Event { get; }

        public object EventObject { get; }
    }
}
