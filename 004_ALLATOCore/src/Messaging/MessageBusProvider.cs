using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework.Messaging;

namespace ALLATO.Core.Messaging;

/// <summary>Implementation for <see cref="IMessageBusProvider"/></summary>
public sealed class MessageBusProvider : IMessageBusRegistry, IMessageBusProvider, IMessageBroadcaster
{
	/// <summary>Global providers instance</summary>
	public static readonly MessageBusProvider DefaultInstance =
		new(() => new StandardMessageBus());

	/// <summary>
	/// Kept so each document gets its own new bus from the same factory used for the global bus.
	/// </summary>
	private readonly Func<IMessageBus> m_busFactory;

	/// <summary>
	/// Documents open, close and broadcast from several threads, so the map is a concurrent one.
	/// </summary>
	private readonly ConcurrentDictionary<IBriviVelDocument, IMessageBus> m_documentBusses;

	/// <summary>Initializes new instance</summary>
	internal MessageBusProvider(Func<IMessageBus> argBusFactory)
	{
		m_busFactory = argBusFactory;
		// The global bus is made once here and is never replaced, so it lives as long as the
		// provider.
		GlobalBus = argBusFactory();
		m_documentBusses = new ConcurrentDictionary<IBriviVelDocument, IMessageBus>();
	}

	/// <inheritdoc />
	public IMessageBus GlobalBus { get; }

	/// <inheritdoc />
	public void Broadcast<T>(T argMessage)
	{
		// Document buses get the message before the global bus; a subscriber on both receives it
		// twice.
		foreach (var documentBus in m_documentBusses.Values)
		{
			documentBus.Post(argMessage);
		}

		GlobalBus.Post(argMessage);
	}

	/// <inheritdoc />
	public void Broadcast<T, TKey>(T argMessage, TKey argKey)
	{
		foreach (var documentBus in m_documentBusses.Values)
		{
			documentBus.Post(argMessage, argKey);
		}

		GlobalBus.Post(argMessage, argKey);
	}

	/// <inheritdoc />
	public void RegisterForDocument(IBriviVelDocument argDocument, IMessageBus argBus)
	{
		// Registering a document again replaces its bus without any notice, and the previous bus
		// just stops getting broadcasts.
		m_documentBusses[argDocument] = argBus;
	}

	/// <inheritdoc />
	public IMessageBus CreateForDocument(IBriviVelDocument argDocument)
	{
		var messageBus = m_busFactory();
		// The new bus replaces any bus already registered for this document.
		RegisterForDocument(argDocument, messageBus);
		return messageBus;
	}

	/// <inheritdoc />
	public IMessageBus GetForDocument(IBriviVelDocument argDocument)
	{
		// An unknown document yields null rather than an exception; callers are expected to check
		// for it.
		m_documentBusses.TryGetValue(argDocument, out var bus);
		return bus;
	}

	/// <inheritdoc />
	public void RemoveForDocument(IBriviVelDocument argDocument)
	{
		// Removing an unknown document does nothing; the bus that is removed is not disposed here.
		m_documentBusses.TryRemove(argDocument, out _);
	}
}

/// <summary>Adds some useful extension methods to message bus provider</summary>
public static class MessageBusProviderExtensions
{
	/// <summary>Post message to document channel</summary>
	/// <param name="argProvider">Provider</param>
	/// <param name="argDocument">Document</param>
	/// <param name="argMessage">Message</param>
	/// <typeparam name="T">Type of message being posted</typeparam>
	public static void PostForDocument<T>(this IMessageBusProvider argProvider, IBriviVelDocument argDocument, T argMessage)
	{
		// A null document is ignored because a dictionary key can not be null and would throw.
		if (argDocument == null)
		{
			return;
		}

		argProvider.GetForDocument(argDocument)
			?.Post(argMessage);
	}

	/// <summary>Post message to document channel and global channel</summary>
	/// <param name="argProvider">Provider</param>
	/// <param name="argDocument">Document</param>
	/// <param name="argMessage">Message</param>
	/// <typeparam name="T">Type of message being posted</typeparam>
	public static void PostForDocumentAndGlobal<T>(this IMessageBusProvider argProvider, IBriviVelDocument argDocument, T argMessage)
	{
		// The global post happens even when the document is null or has no registered bus.
		PostForDocument(argProvider, argDocument, argMessage);
		argProvider.GlobalBus.Post(argMessage);
	}

	/// <summary>Post message to document channel</summary>
	/// <param name="argProvider">Provider</param>
	/// <param name="argDocument">Document</param>
	/// <param name="argMessage">Message</param>
	/// <param name="argKey">Message key</param>
	/// <typeparam name="T">Type of message being posted</typeparam>
	/// <typeparam name="TKey">Type of message key being posted</typeparam>
	public static void PostForDocument<T, TKey>(this IMessageBusProvider argProvider, IBriviVelDocument argDocument, T argMessage, TKey argKey)
	{
		if (argDocument == null)
		{
			return;
		}

		argProvider.GetForDocument(argDocument)
			?.Post(argMessage, argKey);
	}
	/// <summary>Post message to document channel and global channel</summary>
	/// <param name="argProvider">Provider</param>
	/// <param name="argDocument">Document</param>
	/// <param name="argMessage">Message</param>
	/// <param name="argKey">Message key</param>
	/// <typeparam name="T">Type of message being posted</typeparam>
	/// <typeparam name="TKey">Type of message key being posted</typeparam>
	public static void PostForDocumentAndGlobal<T, TKey>(this IMessageBusProvider argProvider, IBriviVelDocument argDocument, T argMessage, TKey argKey)
	{
		PostForDocument(argProvider, argDocument, argMessage, argKey);
		argProvider.GlobalBus.Post(argMessage, argKey);
	}
}
