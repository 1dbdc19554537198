/*
 * Lets an object be handed both its previous and its new message bus.
 */
using ALLATO.Framework.Messaging;

namespace ALLATO.Core.Messaging
{
	public interface IDocumentMessageBusDependent
	{
		void SetMessageBus(IMessageBus argOldBus, IMessageBus argNewBus);
	}
}
