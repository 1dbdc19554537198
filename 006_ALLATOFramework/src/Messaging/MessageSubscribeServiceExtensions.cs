using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ALLATO.Framework.Messaging
{
	/// <summary>
	/// Subscribes an object to every message it handles: once per IHandleKeyedMessage&lt;T, TKey&gt;
	/// it implements (with its key filter) and once per other IHandleMessage&lt;T&gt;.
	/// </summary>
	public static class MessageSubscribeServiceExtensions
	{
		public static void SubscribeAll(this IMessageSubscribeService argBus, object argSubscriber) =>
			Apply(argBus, argSubscriber, nameof(IMessageSubscribeService.Subscribe));

		public static void UnsubscribeAll(this IMessageSubscribeService argBus, object argSubscriber) =>
			Apply(argBus, argSubscriber, nameof(IMessageSubscribeService.Unsubscribe));

		private static void Apply(IMessageSubscribeService argBus, object argSubscriber, string argMethodName)
		{
			var interfaces = argSubscriber.GetType().GetInterfaces().Where(i => i.IsGenericType).ToList();
			var keyed = interfaces.Where(i => i.GetGenericTypeDefinition() == typeof(IHandleKeyedMessage<,>)).ToList();
			var keyedMessageTypes = new HashSet<Type>(keyed.Select(i => i.GetGenericArguments()[0]));
			var plain = interfaces.Where(i => i.GetGenericTypeDefinition() == typeof(IHandleMessage<>)
											  && !keyedMessageTypes.Contains(i.GetGenericArguments()[0]));

			foreach (var handlerInterface in keyed.Concat(plain))
			{
				var typeArguments = handlerInterface.GetGenericArguments();
				var method = typeof(IMessageSubscribeService).GetMethods()
					.Single(m => m.Name == argMethodName
								 && m.GetGenericArguments().Length == typeArguments.Length
								 && m.GetParameters().Length == 1);
				method.MakeGenericMethod(typeArguments).Invoke(argBus, new[] { argSubscriber });
			}
		}
	}
}
