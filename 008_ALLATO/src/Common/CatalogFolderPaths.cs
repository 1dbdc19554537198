/*
 * Builds the fixed folder layout under a catalog directory: Originals, Adjustments with ICC, LAM
 * and LCC subfolders, and Cache with Previews and Thumbnails. The path methods only combine
 * strings and never touch the disk, and CreateAllCatalogFolders uses them to create the whole tree
 * in one call.
 */
using System.IO;


namespace ALLATO.Common
{
  public static class CatalogFolderPaths
  {
    /// <summary>
    /// These parent folder names are shared by several path methods, while the leaf names are
    /// written inline.
    /// </summary>
    const string RelativeAdjustmentsPath = "Adjustments";
    const string RelativeCachePath = "Cache";
    const string RelativeOriginalsPath = "Originals";


    public static string OriginalsDirectory(string catalogDirectoryPath)
    {
      return Path.Combine(catalogDirectoryPath, RelativeOriginalsPath);
    }


    public static string AdjustmentsDirectory(string catalogDirectoryPath)
    {
      return Path.Combine(catalogDirectoryPath, RelativeAdjustmentsPath);
    }


    public static string ICCDirectory(string catalogDirectoryPath)
    {
      return Path.Combine(catalogDirectoryPath, RelativeAdjustmentsPath, "ICC");
    }


    public static string LocalAdjustmentsDirectory(string catalogDirectoryPath)
    {
      return Path.Combine(catalogDirectoryPath, RelativeAdjustmentsPath, "LAM");
    }


    public static string LCCDirectory(string catalogDirectoryPath)
    {
      return Path.Combine(catalogDirectoryPath, RelativeAdjustmentsPath, "LCC");
    }


    public static string PreviewsDirectory(string catalogDirectoryPath)
    {
      return Path.Combine(catalogDirectoryPath, RelativeCachePath, "Previews");
    }


    public static string ThumbnailsDirectory(string catalogDirectoryPath)
    {
      return Path.Combine(catalogDirectoryPath, RelativeCachePath, "Thumbnails");
    }


    /// <summary>
    /// Directory.CreateDirectory also creates missing parents and accepts folders that already
    /// exist. Creating the leaves is therefore enough to make Adjustments and Cache, and calling
    /// this again on a complete catalog still returns true.
    /// </summary>
    public static bool CreateAllCatalogFolders(string catalogDirectoryPath)
    {
      try
      {
        Directory.CreateDirectory(OriginalsDirectory(catalogDirectoryPath));

        Directory.CreateDirectory(ICCDirectory(catalogDirectoryPath));
        Directory.CreateDirectory(LocalAdjustmentsDirectory(catalogDirectoryPath));
        Directory.CreateDirectory(LCCDirectory(catalogDirectoryPath));

        Directory.CreateDirectory(PreviewsDirectory(catalogDirectoryPath));
        Directory.CreateDirectory(ThumbnailsDirectory(catalogDirectoryPath));

        return true;
      }
      catch (System.Exception e)
      {
        // A failure partway through leaves the folders made so far in place and returns false. A
        // null path makes Path.Combine throw, which ends up here and is logged as 'null'.
        Framework.Log.LogLineAndDebugFail(Framework.Log.TraceLevel.Release, Framework.Log.TraceTag.CatalogTool,
          "Couldn't create all directories for the catalog in path: '" + (catalogDirectoryPath ?? "null") + "' - " + e);
        return false;
      }
    }
  }
}
