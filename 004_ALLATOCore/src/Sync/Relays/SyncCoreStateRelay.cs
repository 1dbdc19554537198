/*
 * Builds a SyncCoreState from the document's sync-core document manager. It does this at
 * construction if the manager already exists, or else when a SyncCoreDocumentManagerCreatedMessage
 * arrives on the document's bus. After building the state, it takes ShowEventLog from the manager
 * and raises Initialized.
 */
using System;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Sync.Interfaces;
using ALLATO.Framework;
using ALLATO.Framework.Messaging;

namespace ALLATO.Core.Sync.Relays;

public class SyncCoreStateRelay :
	ISyncCoreStateProvider,
	IHandleMessage<SyncCoreDocumentManagerCreatedMessage>,
	IIdentifiable,
	IDisposable
{
	private readonly IMessageBus m_messageBus;
	private readonly IBriviVelDocument m_document;

	public event Action<SyncCoreState>? Initialized;
	/// <summary>
	/// Defaults to a no-op so callers can invoke it before initialization.
	/// </summary>
	public Action ShowEventLog { get; private set; } = () => { };
	public Guid Id { get; } = Guid.NewGuid();
	public SyncCoreStateRelay(IBriviVelDocument argDocument)
	{
		m_document = argDocument;
		m_messageBus = argDocument.MessageBus;
		// With the manager already present, the relay never subscribes.
		if (m_document.SyncCoreDocumentManager != null)
		{
			InitializeSyncModels();
			return;
		}
		m_messageBus.Subscribe<SyncCoreDocumentManagerCreatedMessage>(this);
	}
	public SyncCoreState? SyncCoreState { get; private set; }
	public void Handle(SyncCoreDocumentManagerCreatedMessage argMessage)
	{
		// Unsubscribing first means later creation messages do not rebuild the state.
		m_messageBus.Unsubscribe<SyncCoreDocumentManagerCreatedMessage>(this);
		InitializeSyncModels();
	}

	private void InitializeSyncModels()
	{
		var _SyncCoreDocumentManager = m_document.SyncCoreDocumentManager;
		// Leaves SyncCoreState null and raises nothing when the manager is still missing.
		if (_SyncCoreDocumentManager is null) return;
		var _appStateWrapper = _SyncCoreDocumentManager.AppStateWrapper;
		var _stateModelWrapper = _SyncCoreDocumentManager.StateModelWrapper;
		SyncCoreState = new SyncCoreState(_stateModelWrapper, _appStateWrapper);
		ShowEventLog = _SyncCoreDocumentManager.ShowEventLog;
		Initialized?.Invoke(SyncCoreState);
	}

	public void Dispose()
	{
		// Covers relays still waiting for the creation message.
		m_messageBus.Unsubscribe<SyncCoreDocumentManagerCreatedMessage>(this);
	}
}
