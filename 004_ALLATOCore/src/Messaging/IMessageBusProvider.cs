using ALLATO.Framework.Messaging;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Messaging
{
	/// <summary>
	/// Looks up the message bus that belongs to one document, and can also broadcast.
	/// </summary>
	public interface IMessageBusProvider : IMessageBroadcaster
	{
		IMessageBus GetForDocument(IBriviVelDocument argDocument);

		/// <summary>
		/// The bus of messages that belong to no document.
		/// </summary>
		IMessageBus GlobalBus { get; }
	}
}
