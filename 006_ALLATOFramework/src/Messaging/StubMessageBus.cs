/*
 * Implements the message bus contract with no effect: posts are dropped, subscriptions and
 * unsubscriptions are ignored, and subscriber counts are always zero.
 */
using System;
using ALLATO.Framework.Collections;

namespace ALLATO.Framework.Messaging
{
	public sealed class StubMessageBus :
		IMessageBus
	{
		/// <summary>
		/// The private constructor makes the static Instance the only object of this type.
		/// </summary>
		private StubMessageBus()
		{
		}

		/// <summary>
		/// No handler is ever called, whether or not the message is keyed.
		/// </summary>
		void IMessagePostService.Post<T>(T argMessage)
		{
		}

		void IMessagePostService.Post<T,TKey>(T argMessage, TKey argKey)
		{
		}

		void IMessageSubscribeService.Subscribe<T>(IHandleMessage<T> argSubscriber)
		{
		}

		void IMessageSubscribeService.Subscribe<T,TKey>(IHandleKeyedMessage<T,TKey> argSubscriber)
		{
		}

		void IMessageSubscribeService.Subscribe<T,TKey>(IHandleMessage<T> argSubscriber, params TKey[] argKeyFilter)
		{
		}

		void IMessageSubscribeService.Unsubscribe<T>(IHandleMessage<T> argSubscriber)
		{
		}

		void IMessageSubscribeService.Unsubscribe<T,TKey>(IHandleKeyedMessage<T,TKey> argSubscriber)
		{
		}

		void IMessageSubscribeService.Unsubscribe<T,TKey>(IHandleMessage<T> argSubscriber, params TKey[] argKeyFilter)
		{
		}

		/// <summary>
		/// Always zero, because subscribe calls store nothing.
		/// </summary>
		int IMessageSubscribeService.SubscribersFor<T>()
		{
			return 0;
		}

		int IMessageSubscribeService.SubscribersFor<T,TKey>(TKey argKey)
		{
			return 0;
		}


		public void ClearAll()
		{
		}

		public static readonly IMessageBus Instance =
			new StubMessageBus();
	}
}
