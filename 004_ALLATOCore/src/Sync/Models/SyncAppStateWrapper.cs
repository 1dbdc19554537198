/*
 * Wraps a native app-state handle and turns native listener callbacks into the managed
 * SyncAppStateEventTriggered event. The constructor files each instance in a static table under a
 * sequential id and passes that id to native code as the callback context. The single static
 * callback looks the instance up by that id and raises its event. Releasing unmanaged resources
 * removes the listener, drops the table entry, then releases the native handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ALLATO.Framework;

namespace ALLATO.Core.Sync.Models;

public class SyncAppStateWrapper : Disposable, ISyncAppStateWrapper
{
	public event EventHandler<SyncAppState.EventArgs>? SyncAppStateEventTriggered;

	/// <summary>
	/// Maps each context id to a weak reference, so this table alone does not keep a wrapper alive.
	/// </summary>
	private static readonly Dictionary<nint, WeakReference<SyncAppStateWrapper>> s_allObjectsOfThisType = new();
	/// <summary>
	/// Held in a static field so the delegate given to native code stays referenced.
	/// </summary>
	private static readonly SyncAppStateModelEventHandler s_listenerCallback = ListenerCallback;

	private static nint s_identifierCount = 0;
	private readonly nint m_cAppState;
	private readonly nint m_thisIdentifier;
	private readonly long m_listenerIdentifier;
	public SyncAppStateWrapper(nint cAppState)
	{
		m_cAppState = cAppState;
		// Ids come from a counter that only increases: the first wrapper gets 0 and the next gets
		// 1, so removed ids are not reused.
		m_thisIdentifier = s_identifierCount;
		s_allObjectsOfThisType[m_thisIdentifier] = new WeakReference<SyncAppStateWrapper>(this);
		s_identifierCount += 1;
		// Registration comes after the table entry exists, because the callback resolves its
		// context id through that table.
		m_listenerIdentifier = SyncCoreSyncAppStateAddListener(m_cAppState, m_thisIdentifier, s_listenerCallback);
	}

	private static void ListenerCallback(nint argContext, SyncAppState.Event argEvent)
	{
		// If the wrapper has already been collected, the event is dropped.
		if (!s_allObjectsOfThisType[argContext].TryGetTarget(out var _This)) return;
		_This.SendEvent(new(argEvent));
	}
	private void SendEvent(SyncAppState.EventArgs argEvent)
	{
		if (SyncAppStateEventTriggered is null) return;
		SyncAppStateEventTriggered(this, argEvent);
	}

	[DllImport("SyncCoreIntegration.dll", CallingConvention = CallingConvention.Cdecl)]
	private static extern void SyncCoreAppStateRelease(nint syncAppState);

	protected override void ReleaseUnmanagedResources()
	{
		// The listener is unregistered first, then the table entry is dropped, and only then is
		// the handle it was registered on released.
		SyncCoreSyncAppStateRemoveListener(m_cAppState, m_listenerIdentifier);
		s_allObjectsOfThisType.Remove(m_thisIdentifier);
		SyncCoreAppStateRelease(m_cAppState);
		base.ReleaseUnmanagedResources();
	}

	[DllImport("SyncCoreIntegration.dll", CallingConvention = CallingConvention.Cdecl)]
	private static extern bool SyncCoreAppStateGetQuotaErrorWasNotified(nint syncAppState);

	bool ISyncAppStateWrapper.GetQuotaErrorWasNotified() => SyncCoreAppStateGetQuotaErrorWasNotified(m_cAppState);

	[DllImport("SyncCoreIntegration.dll", CallingConvention = CallingConvention.Cdecl)]
	private static extern nint SyncCoreSyncAppStateAddListener(nint argCModel, nint argContext, SyncAppStateModelEventHandler argCallback);

	[DllImport("SyncCoreIntegration.dll", CallingConvention = CallingConvention.Cdecl)]
	private static extern nint SyncCoreSyncAppStateRemoveListener(nint argCModel, long argIdentifier);

	private delegate void SyncAppStateModelEventHandler(nint argContext, SyncAppState.Event argEvent);
}
