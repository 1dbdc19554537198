using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ImgCore
{
	/// <summary>
	/// Hands the engines a pointer to process settings for the length of one call and takes back
	/// what they wrote there. The image engine here is managed, so the pointer is a GC handle to a
	/// StrongBox holding a copy of the settings.
	/// </summary>
	public static class IcProcessSettingsMarshaller
	{
		public static void MarshalWhileInCallback(ref IC_ProcessSettings argSettings, Action<IntPtr> argCallback)
		{
			var box = new StrongBox<IC_ProcessSettings>(argSettings);
			var handle = GCHandle.Alloc(box);
			try
			{
				argCallback(GCHandle.ToIntPtr(handle));
				argSettings = box.Value;
			}
			finally
			{
				handle.Free();
			}
		}
	}
}
