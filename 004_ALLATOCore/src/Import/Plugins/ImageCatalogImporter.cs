/*
 * Turns one file path into an image in a catalog document. It rejects documents that are not
 * catalogs and files whose extension is outside a fixed list of raw, bitmap, layered and video
 * formats. The result pairs a status with the image, and the image is non-null only with Ok. Files
 * flagged offline skip the image-core probe and are classed as embedded-preview files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.Plugins
{
  public class ImageCatalogImporter : IImageImporter
  {
    /// <summary>
    /// The classification reported for offline files instead of probing them.
    /// </summary>
    private const UInt32 FileClassEmbeddedPreview = 0x40000000u;

    /// <summary>
    /// Matched case-insensitively against Path.GetExtension, which includes the dot, so both ".cr3"
    /// and ".CR3" pass.
    /// </summary>
    private readonly HashSet<string> m_extensionsLookup = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        ".ARW",
        ".CAP",
        ".CAPTURE",
        ".CR2",
        ".CR3",
        ".CRW",
        ".DCR",
        ".DNG",
        ".DXO",
        ".EIP",
        ".ERF",
        ".GPR",
        ".IIQ",
        ".MEF",
        ".MOS",
        ".MRW",
        ".NEF",
        ".NRW",
        ".ORF",
        ".PEF",
        ".RAF",
        ".RAW",
        ".RW2",
        ".RWL",
        ".SR2",
        ".SRW",
        ".JPG",
        ".JPEG",
        ".PNG",
        ".PSB",
        ".PSD",
        ".TIF",
        ".TIFF",
        ".AVI",
        ".MOV",
        ".MKV",
        ".MP4",
        ".M2TS",
        ".MTS",
        ".HEIF",
        ".HEIC",
        ".HIF"
      };

    [CanBeNull]
    public (ImageImporterResult, IImage) ImportImage([NotNull] string argImagePath, [NotNull] IBriviVelDocument argDocument, [CanBeNull] GPSCoordinates argGpsLocation, Boolean argFileOffline)
    {
      if (!(argDocument is ICatalogDocument catalog))
        return (ImageImporterResult.InvalidTargetDocumentType, null);
      if (!m_extensionsLookup.Contains(Path.GetExtension(argImagePath)))
        return (ImageImporterResult.IncompatibleFileType, null);

      // A single timestamp is shared by the sidecar path and image creation.
      DateTime now = DateTime.Now;
      var sidecarpath = catalog.CreateSidecarPathForFile(argImagePath, now);

      // Offline files are never opened; for any other file, ImageCoreImage.CanHandle decides and
      // supplies the classification.
      CanHandle canHandle = (String argPath, out UInt32 argFileClassification) =>
        {
          if (argFileOffline)
          {
            argFileClassification = FileClassEmbeddedPreview;
            return true;
          }
          else
            return ImageCoreImage.CanHandle(argPath, out argFileClassification);
        };

      IImage image = argDocument.GetOrCreateImageForPath(argImagePath, ImageSettings.CreateEmpty,
                 canHandle, false, now, sidecarpath, argGpsLocation);

      if (image == null)
        return (ImageImporterResult.UnknownError, null);

      // An image that is already trashed is reported as such and not returned.
      if (image.IsImageTrashed)
        return (ImageImporterResult.ImageTrashed, null);

      // Only fills in a missing name, so an image that already has one keeps it. Example:
      // ".../IMG_1.CR3" gives "IMG_1".
      if (image.SourceFilename == null)
      {
        image.SourceFilename = Path.GetFileNameWithoutExtension(argImagePath);
      }
      return (ImageImporterResult.Ok, image);
    }
  }
}
