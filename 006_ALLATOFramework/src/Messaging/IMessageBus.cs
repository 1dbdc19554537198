namespace ALLATO.Framework.Messaging
{
	public interface IMessageBus : IMessagePostService, IMessageSubscribeService
	{
	}
}
