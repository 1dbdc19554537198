using ALLATO.Core.UndoSupport;
using ALLATO.Common;

namespace ALLATO.Core.Messaging
{
    /// <summary>
    /// A service that can broadcast messages.
    /// </summary>
    public interface IMessageBroadcaster
    {
        /// <summary>
        /// Generic so that listeners can subscribe per message type.
        /// </summary>
        void Broadcast<T>( T argMessage );
    }
}
