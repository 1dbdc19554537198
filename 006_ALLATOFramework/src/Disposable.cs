using System;

namespace ALLATO.Framework
{
	/// <summary>
	/// Base for classes that own resources: Dispose runs ReleaseManagedResources and
	/// ReleaseUnmanagedResources once; the finalizer runs only ReleaseUnmanagedResources.
	/// </summary>
	public abstract class Disposable : IDisposableEx
	{
		public bool IsDisposing { get; private set; }
		public bool IsDisposed { get; private set; }
		public event EventHandler Disposed;

		public void Dispose()
		{
			lock (m_disposeLock)
			{
				if (IsDisposed || IsDisposing)
				{
					return;
				}

				IsDisposing = true;
			}

			try
			{
				ReleaseManagedResources();
				ReleaseUnmanagedResources();
			}
			finally
			{
				IsDisposed = true;
				IsDisposing = false;
				GC.SuppressFinalize(this);
			}

			Disposed?.Invoke(this, EventArgs.Empty);
		}

		~Disposable()
		{
			ReleaseUnmanagedResources();
		}

		protected virtual void ReleaseManagedResources()
		{
		}

		protected virtual void ReleaseUnmanagedResources()
		{
		}

		private readonly object m_disposeLock = new object();
	}
}
