/*
 * Wraps a native collection list model handle, forwarding each member to SyncCoreIntegration.dll
 * through P/Invoke and turning native notifications into a managed event. Each instance registers
 * itself in a static table under a sequential identifier, and that identifier is passed to the
 * native listener as its context. The single static callback uses the context to find the instance
 * and raise CollectionListModelChanged on it. Disposal unregisters the listener, removes the table
 * entry and then releases the native model.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ALLATO.Framework;

namespace ALLATO.Core.Sync.Models
{
	public class CollectionListModelEventArgs : EventArgs
	{
		/// <summary>
		/// Tells whether the items or the state changed, so handlers know which of ItemsCount,
		/// ItemAtIndex or State to read again.
		/// </summary>
		public CollectionListModelEvent arg;

		public CollectionListModelEventArgs(CollectionListModelEvent arg)
		{
			this.arg = arg;
		}
	}

	public class CollectionListModelCs : Disposable, ICollectionListModel
	{
		private delegate void SyncCoreCollectionListModelEventFn(IntPtr argContext, CollectionListModelEvent argEvent);

		[DllImport("SyncCoreIntegration.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SyncCoreCollectionListModelRelease(IntPtr argCModel);

		[DllImport("SyncCoreIntegration.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern long SyncCoreCollectionListModelAddListener(IntPtr argCModel, IntPtr argContext, SyncCoreCollectionListModelEventFn argCallback);

		[DllImport("SyncCoreIntegration.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SyncCoreCollectionListModelRemoveListener(IntPtr argCModel, long argIdentifier);

		[DllImport("SyncCoreIntegration.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SyncCoreCollectionListModelLoadMoreItems(IntPtr argCModel);

		[DllImport("SyncCoreIntegration.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern CollectionListModelState SyncCoreCollectionListModelGetState(IntPtr argCModel);

		[DllImport("SyncCoreIntegration.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern ulong SyncCoreCollectionListModelGetItemsCount(IntPtr argCModel);

		[DllImport("SyncCoreIntegration.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr SyncCoreCollectionListModelGetItemAtIndex(IntPtr argCModel, long argIndex);

		[DllImport("SyncCoreIntegration.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr SyncCoreCollectionListModelGetUuidAtIndex(IntPtr argCModel, long argIndex);

		[DllImport("SyncCoreIntegration.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr SyncCoreCollectionListModelCreateCollectionNamed(IntPtr argCModel, string argName);

		/// <summary>
		/// Weak references let the callback map a context back to its instance without this table
		/// keeping the instance reachable.
		/// </summary>
		private static readonly Dictionary<IntPtr, WeakReference<CollectionListModelCs>> s_allObjectsOfThisType = new Dictionary<IntPtr, WeakReference<CollectionListModelCs>>();

		// kept alive for the lifetime of the process, the native side holds on to it
		private static readonly SyncCoreCollectionListModelEventFn s_listenerCallback = ListenerCallback;

		private readonly IntPtr m_cModel;

		/// <summary>
		/// A counter value stored as IntPtr, not an address: the first instance gets 0, the next 1,
		/// and so on.
		/// </summary>
		private readonly IntPtr m_thisIdentifier;

		private static IntPtr s_identifierCount = (IntPtr)0;

		private readonly long m_listenerIdentifier;
	

		private static void ListenerCallback(IntPtr argContext, CollectionListModelEvent argEvent)
		{
			// TryGetTarget fails once the instance has been collected, and the event is then
			// dropped.
			if (s_allObjectsOfThisType[argContext].TryGetTarget(out var  collectionListModel ))
			{
				collectionListModel.SendEvent(new CollectionListModelEventArgs(argEvent));
			}
		}

		private void SendEvent(CollectionListModelEventArgs argEvent)
		{
			CollectionListModelChanged?.Invoke(this, argEvent);
		}



		public CollectionListModelCs(IntPtr cModel)
		{

			m_cModel = cModel;
			m_thisIdentifier = s_identifierCount;
			s_allObjectsOfThisType[m_thisIdentifier] = new WeakReference<CollectionListModelCs>(this);
			// The table entry is added before the listener, so a callback that arrives at once
			// already finds its instance.
			m_listenerIdentifier = SyncCoreCollectionListModelAddListener(m_cModel, m_thisIdentifier, s_listenerCallback);

			// Advanced only after registration, so each instance keeps a distinct key, for example
			// 0 and then 1 for the next.
			s_identifierCount = s_identifierCount + 1;
		}
	

		protected override void ReleaseUnmanagedResources()
		{
			// The listener is removed before the native model is released, because removing it
			// needs the still-valid handle.
			SyncCoreCollectionListModelRemoveListener(m_cModel, m_listenerIdentifier);
			s_allObjectsOfThisType.Remove(m_thisIdentifier);
			SyncCoreCollectionListModelRelease(m_cModel);
			base.ReleaseUnmanagedResources();
		}

		/// <summary>
		/// Occurs when list changed.
		/// </summary>
		public event EventHandler<CollectionListModelEventArgs>? CollectionListModelChanged;

		public void LoadMoreItems()
		{
			SyncCoreCollectionListModelLoadMoreItems(m_cModel);
		}

		public CollectionListModelState State
		{
			get { return SyncCoreCollectionListModelGetState(m_cModel); }
		}

		public ulong ItemsCount
		{
			get { return SyncCoreCollectionListModelGetItemsCount(m_cModel); }
		}

		public string ItemAtIndex(long argIndex)
		{
			// The native ANSI string is copied into a managed string; a null pointer gives null.
			return Marshal.PtrToStringAnsi(SyncCoreCollectionListModelGetItemAtIndex(m_cModel, argIndex));
		}

		public string UuidAtIndex(long argIndex)
		{
			return Marshal.PtrToStringAnsi(SyncCoreCollectionListModelGetUuidAtIndex(m_cModel, argIndex));
		}

		public void CreateCollection(string argName)
		{
			// The pointer returned by the native call is discarded.
			SyncCoreCollectionListModelCreateCollectionNamed(m_cModel, argName);
		}
	}

}
