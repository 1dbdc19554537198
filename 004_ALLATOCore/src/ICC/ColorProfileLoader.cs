/*
 * Resolves a variant's color profile to a marshaled name for the image library: the fixed
 * "EMBEDDED" name when there is no usable profile or loading fails, the library file path for
 * non-local profiles, or otherwise a SHA1 key under which the profile's raw bytes are first
 * registered with the native loader.
 */
using System;
using ALLATO.Framework.Utilities;
using ALLATO.Core.Utilities;
using GARTARO.ModelCoreWrapper;
using System.Runtime.InteropServices;
using static ALLATO.Framework.Log;

namespace ALLATO.Core.ICC
{
  /// <summary>
  /// This simple class transforms a McICCProfile into something ImageCore can process
  /// </summary>
  public class ColorProfileLoader
  {
    /// <summary>
    /// The embedded icc.
    /// </summary>
    public static readonly ImgCore.Utf8Marshaled_IC_MAX_PATH EmbeddedICC = ImgCore.Utf8Marshaled_IC_MAX_PATH.Create("EMBEDDED");

    /// <summary>
    /// Loads the icc.
    /// </summary>
    public static ImgCore.Utf8Marshaled_IC_MAX_PATH LoadICC(ICoreVariant argV)
    {
      McICCProfile profile = argV?.ColorProfile;
      if (argV == null || profile == null || profile.Empty)
      {
        LogLineApplication("Warning LoadICC called with no color profile - returning embedded");
        return EmbeddedICC; //==> early bail
      }

      if (!profile.isLocal)
      {
        return ImgCore.Utf8Marshaled_IC_MAX_PATH.Create(profile.FilePathInLibrary);
      }

      try
      {
        // Pinning keeps the byte array from moving while the native call reads it through the
        // pointer.
        GCHandle dataHandle = GCHandle.Alloc(profile.rawData!, GCHandleType.Pinned);
        IntPtr dataPtr = dataHandle.AddrOfPinnedObject();
        // The key comes from the content, so identical profile bytes always yield the same key.
        string key = HashGenerator.SHA1Hash(profile.rawData!);
        ImgCore.ImgCoreDll.IC_ColorProfileLoadBuffer(key, dataPtr, (uint)profile.rawData!.Length);
        dataHandle.Free();
        return ImgCore.Utf8Marshaled_IC_MAX_PATH.Create(key);
      }
      catch (Exception e)
      {
        // With the profile cleared, later calls for this variant take the embedded early return.
        argV.ColorProfile = null;
        LogException(TraceLevel.Info, TraceTag.Application, e, "Warning: LoadICC encountered an exception - returning embedded");
        return EmbeddedICC;
      }
    }
  }
}
