/*
 * Reports whether the NVIDIA API library for the process bitness loaded, unless a registry switch
 * disables the attempt.
 */
using System;
using System.Runtime.InteropServices;

namespace ALLATO.Framework
{
public static class NvidiaOptimusEnabler
{
  [DllImport("kernel32.dll")]
  private static extern IntPtr LoadLibrary(string argDllFile);
  public static bool UseNvidiaGraphicsCard()
  {
    if (RegistryManager.DisableNvidiaOptimusSupport.Value)
    {
      Log.LogLineApplication("Nvidia Optimus support disabled by registry switch");
      return false;
    }

    // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one; any other size returns false.
    switch (IntPtr.Size)
    {
      case 4:
        return LoadLibrary(@"nvapi.dll") != IntPtr.Zero;
      case 8:
        return LoadLibrary(@"nvapi64.dll") != IntPtr.Zero;
    }

    return false;
  }
}
}
