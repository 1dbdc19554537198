// Stand-in for COPEEnvironment of the COPE processing engine library (GARTARO.COPE.Core): starts the image
// engine (its stand-in, ImgCore.ImgCoreDll) once per process with its colour profiles folder and logs.
using System;
using ImgCore;

namespace GARTARO.COPE.Core
{
	public static class COPEEnvironment
	{
		private static readonly object s_lock = new object();

		public static bool IsInitialized { get; private set; }

		public static string ResourceDirectory { get; private set; }

		public static string LogPath { get; private set; }

		/// <summary>
		/// argHeapSize -1 lets the engine choose its heap. Throws InitializationFailedException when the
		/// engine does not start.
		/// </summary>
		public static void Initialize(string argResourceDirectory, string argEngineLogPath, string argLogPath, int argHeapSize)
		{
			lock (s_lock)
			{
				if (IsInitialized)
				{
					return;
				}
				var result = argHeapSize < 0 ? ImgCoreDll.IC_StaticInit() : ImgCoreDll.IC_StaticInit((uint)argHeapSize);
				if (result != IC_Result.resOK)
				{
					throw new InitializationFailedException("The image engine did not start: " + result);
				}
				if (argEngineLogPath != null)
				{
					ImgCoreDll.IC_InitializeLogging(argEngineLogPath, true, true);
				}
				ResourceDirectory = argResourceDirectory;
				LogPath = argLogPath;
				IsInitialized = true;
			}
		}
	}
}
