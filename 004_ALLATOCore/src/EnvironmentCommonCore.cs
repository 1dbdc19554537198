/*
 * Keeps one process-wide default instance that stores the temporary file manager and counts
 * Initialize calls atomically. Initialize replaces the manager before it checks the count, so a
 * repeated call still takes effect but also logs a warning.
 */
using ALLATO.Framework;
using ALLATO.Framework.IO;
using System;
using System.Threading;

namespace ALLATO.Core
{
	public class EnvironmentCommonCore
	{
		public static readonly EnvironmentCommonCore Default = new EnvironmentCommonCore();

		private Int32 m_initializeCount;

		/// <summary>
		/// The temporary file manager.
		/// </summary>
		public ITemporaryFileManager TemporaryFileManager
		{
			get;
			private set;
		}

		public void Initialize(ITemporaryFileManager argTemporaryFileManager)
		{
			InitializeTemporaryFileManager(argTemporaryFileManager);
			// The first call yields 1, and Interlocked keeps the count correct when threads call
			// concurrently.
			if (Interlocked.Increment(ref m_initializeCount) > 1)
			{
				Log.LogLineAndDebugFail("WARNING : Multiple calls to Common.Environment.Initialize");
				return;
			}
		}

		public void InitializeTemporaryFileManager(ITemporaryFileManager argTemporaryFileManager)
		{
			TemporaryFileManager = argTemporaryFileManager;
		}
	}
}
