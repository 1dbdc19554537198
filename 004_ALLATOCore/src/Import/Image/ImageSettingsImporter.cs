using System;
using ALLATO.Framework;
using ALLATO.Common.ImageCore;
using System.Collections.Generic;
using ALLATO.Core.Adjustments;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.Import.Steps;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.FileSystem;
using ALLATO.ImageCoreWrapper;
using Log = ALLATO.Framework.Log;

namespace ALLATO.Core.Import.Image
{
  /// <summary>
  /// Provides methods to copy image settings.
  /// </summary>
  static class ImageSettingsImporter
  {
    /// <summary>
    /// Transfers the image settings for an image.
    /// </summary>
    /// <param name="argSourceImagePath">The path of the source image.</param>
    /// <param name="argDestinationImage">The destination image.</param>
    /// <param name="argMethod">The method.</param>
    /// <param name="argFileSystem">file system object to use</param>
    /// <param name="argCropAspectRatios">aspect ratios of custom crops to be added for current document</param>
    /// <param name="argCustomSettingsRootDir">root dir to store custom settings, XMP data</param>
    /// <param name="argSourceFileClassification">file classification of the source image (optional)</param>

    public static void CopyImageSettings(string argSourceImagePath,
      IImage argDestinationImage,
      SettingsCopyMethod argMethod,
      IFileSystem argFileSystem,
      Dictionary<string, float> argCropAspectRatios,
      string argCustomSettingsRootDir = null,
      uint? argSourceFileClassification = null)
    {
      // None means there is nothing to copy and nothing is loaded.
      if(argMethod == SettingsCopyMethod.None)
      {
        return;
      }

      if(argDestinationImage == null)
      {
        return;
      }

      uint sourceFileClassification;
      // When no classification is given, CanHandle must both accept the file and supply the
      // classification.
      if(argSourceFileClassification == null)
      {
        if(!ImageCoreImage.CanHandle(argSourceImagePath, out sourceFileClassification))
        {
          Log.LogLine(Log.TraceLevel.ERROR, Log.TraceTag.GENERAL, "Import Process : ERROR : Unable to copy settings for \"" + argSourceImagePath + "\" - can't handle");
          return;
        }
      }
      else
      {
        sourceFileClassification = (uint)argSourceFileClassification;
      }

      // The source is opened as a temporary image with no undo manager, so loading it leaves no
      // undo history.
      using(ICoreImage sourceImage = ALLATO.Core.Image.CreateTemporary(argSourceImagePath,
        (f) => argFileSystem.GetFile(f, IntPtr.Zero, true),
        sourceFileClassification,
        "TemporaryImage",
        true,
        NoUndoManager.CreateForNoUndo("CopyImageSettings"),argCustomSettingsRootDir))
      {
        if(sourceImage == null)
        {
          Log.LogLine(Log.TraceLevel.ERROR, Log.TraceTag.GENERAL, "Import Process : ERROR : Unable to copy settings for \"" + argSourceImagePath + "\" - can't handle");
          return;
        }

        if(!sourceImage.SettingsLoaded)
        {
          sourceImage.LoadSettings();
        }

        // A source with no variants copies nothing, and the destination settings are not loaded.
        if(sourceImage.CoreVariants.Count == 0)
        {
          return;
        }

        if(!argDestinationImage.SettingsLoaded)
        {
          argDestinationImage.LoadSettings();
        }

        // The destination variants stay locked for writing for the whole copy and removal.
        lock(argDestinationImage.VariantsSynchronizationObject.WriteLock)
        {
          List<IVariant> oldDestVariants = null;
          switch(argMethod)
          {
            case SettingsCopyMethod.Overwrite:
              // Overwrite takes a snapshot of the existing variants and then runs the Join copy.
              oldDestVariants = new List<IVariant>(argDestinationImage.Variants);
              goto case SettingsCopyMethod.Join;

            case SettingsCopyMethod.Join:
              AdjustmentsClipboard.CopyImageSettingsAndVariantSettingsCompletely(sourceImage, argDestinationImage, true, argCropAspectRatios);
              if(oldDestVariants == null)
              {
                return;
              }
              // The old variants are removed by index 0 once for each snapshot entry. This relies
              // on the copied variants being placed after them.
              foreach(var variant in oldDestVariants)
              {
                argDestinationImage.RemoveVariant(0, false);
              }
              return;
            default:
              throw new ArgumentOutOfRangeException("argMethod");
          }
        } // end: lock
      } // end: using TempImage
    } // end: Method CopyImageSettings
  } // end: Class ImageSettingsImporter
}
