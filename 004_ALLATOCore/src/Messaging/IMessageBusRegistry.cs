/*
 * Extends the bus provider with creating and removing the message bus of one document.
 */
using ALLATO.Framework.Messaging;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Messaging
{
	public interface IMessageBusRegistry : IMessageBusProvider
	{
		IMessageBus CreateForDocument(IBriviVelDocument argDocument);
		void RemoveForDocument(IBriviVelDocument argDocument);
	}
}
