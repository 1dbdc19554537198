/*
 * Maps an image file to the paths of its sidecar files (settings, LCC and ICC profiles, masks,
 * XMP, cached proxies and thumbnails). These live in settings and cache folders next to the image
 * or, for package files, in the package itself. The constructor splits the image path once into
 * fields, and the path properties combine those fields with fixed relative folders. Profile writes
 * and removals go either to disk or through PackageManager, depending on the package flag. Rename,
 * move, copy and delete build lists of atomic file-system operations for the base class to run,
 * and static helpers compute the same paths without an instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Package;
using ALLATO.Framework;
using ALLATO.FileSystem;
using GARTARO.DataCore;
using GARTARO.ResharperAnnotations;
using ImgCore;
using GARTARO.ModelCoreWrapper;
using Session = ALLATO.Core.ModelEntities.Internals.Document.Session;
using ALLATO.Core.Interfaces;
using ALLATO.ModelEntities;
using LogTag = ALLATO.Framework.Log.TraceTag;
using File = System.IO.File;

namespace ALLATO.Core;

/// <summary>
/// Each instance is bound to one image path, one package flag and one settings folder version, all
/// fixed at construction; the factory in SessionFileLocationsProviderFactory creates instances for
/// the newest version.
/// </summary>
public class SessionFileLocationsProvider : FileLocationsProvidersBase
{
    /// <summary>
    /// Relative folders are written with backslashes and converted once, so
    /// "BriviVel\Cache\Proxies" becomes "BriviVel/Cache/Proxies" where the separator is '/'.
    /// </summary>
    private static readonly string c_relativeProxyPath = "BriviVel\\Cache\\Proxies".Replace('\\', Path.DirectorySeparatorChar);
    private static readonly string c_relativeThumbnailsPath = "BriviVel\\Cache\\Thumbnails".Replace('\\', Path.DirectorySeparatorChar);
    public const string NEWEST_SETTINGS_FOLDER_LOCATION = "BriviVel\\Settings1690";

    /// <summary>
    /// Settings folders keyed by version, newest first; the newest and legacy lists below are read
    /// from this entry order, so a new folder must be inserted at the top.
    /// </summary>
    [NotNull]
    private static readonly Dictionary<SettingsLocationVersion, string> s_knownSettingsLocations = new Dictionary<SettingsLocationVersion, string>
    {
        { SettingsLocationVersion.Settings1690, "BriviVel\\Settings1690" },
        { SettingsLocationVersion.Settings1680, "BriviVel\\Settings1680" },
        { SettingsLocationVersion.Settings1674, "BriviVel\\Settings1674" },
        { SettingsLocationVersion.Settings1670, "BriviVel\\Settings1670" },
        { SettingsLocationVersion.Settings1665, "BriviVel\\Settings1665" },
        { SettingsLocationVersion.Settings1664, "BriviVel\\Settings1664" },
        { SettingsLocationVersion.Settings166, "BriviVel\\Settings166" },
        { SettingsLocationVersion.Settings165, "BriviVel\\Settings165" },
        { SettingsLocationVersion.Settings153, "BriviVel\\Settings153" },
        { SettingsLocationVersion.Settings152, "BriviVel\\Settings152" },
        { SettingsLocationVersion.Settings141, "BriviVel\\Settings141" },
        { SettingsLocationVersion.Settings140, "BriviVel\\Settings140" },
        { SettingsLocationVersion.Settings131, "BriviVel\\Settings131" },
        { SettingsLocationVersion.Settings130, "BriviVel\\Settings130" },
        { SettingsLocationVersion.Settings120, "BriviVel\\Settings120" },
        { SettingsLocationVersion.Settings110, "BriviVel\\Settings110" },
        { SettingsLocationVersion.Settings100, "BriviVel\\Settings100" },
        { SettingsLocationVersion.Settings91, "BriviVel\\Settings91" },
        { SettingsLocationVersion.Settings90, "BriviVel\\Settings90" },
        { SettingsLocationVersion.Settings82, "BriviVel\\Settings82" },
        { SettingsLocationVersion.Settings81, "BriviVel\\Settings81" },
        { SettingsLocationVersion.Settings80, "BriviVel\\Settings80" },
        { SettingsLocationVersion.Settings70, "BriviVel\\Settings70" },
        { SettingsLocationVersion.Settings50, "BriviVel\\Settings50" },
        { SettingsLocationVersion.Settings45, "BriviVel\\Settings45" },
        { SettingsLocationVersion.Older, "BriviVel\\Settings" }
    }.ToDictionary(p => p.Key, p => p.Value.Replace('\\', Path.DirectorySeparatorChar)); // the folders' separator is the system's

    /// <summary>
    /// The first key of the table, so with the entries as listed this is Settings1690.
    /// </summary>
    public static readonly SettingsLocationVersion NewestSettingsLocationVersion = s_knownSettingsLocations.Keys.First();

    /// <summary>
    /// Every key after the first, in table order, ending with Older.
    /// </summary>
    private static readonly SettingsLocationVersion[] s_legacySettingsVersionsNewestFirst = s_knownSettingsLocations.Keys.Skip(1).ToArray();

    public static IEnumerable<SettingsLocationVersion> LegacySettingsVersionsNewestFirst => s_legacySettingsVersionsNewestFirst;

    /// <summary>
    /// When true, most sidecar paths collapse to the package file itself, because the package holds
    /// those sidecars.
    /// </summary>
    private readonly bool m_isPackage;

    // Parts of the raw file path, hopefully so we don't have to constantly rebuild them from argRawFileFullPath.
    private readonly string m_rawFileDirectory;
    /// <summary>
    /// Holds the path after the constructor has replaced a null or blank argument with an empty
    /// string.
    /// </summary>
    private readonly string m_rawFileFullPath;
    private readonly string m_rawFileName;
    private readonly Session m_session;
    /// <summary>
    /// Either the caller's custom root, used as is, or the image directory combined with the
    /// versioned settings folder; it stays null when the image path fails IsPathValid.
    /// </summary>
    private readonly string m_settingsFileDirectory;
    private readonly SettingsLocationVersion m_settingsLocationVersion;

    /// <summary>
    /// Created once per process and used only to measure thumbnail path length; any Guid gives a
    /// string of the same length.
    /// </summary>
    private static readonly Guid s_fakeUuid = Guid.NewGuid();
    public SettingsLocationVersion SettingsLocationVersionOfThisInstance => m_settingsLocationVersion;
    private Session Session => m_session;
    public string ImageFile => m_rawFileFullPath;
    /// <summary>
    /// Keeps the image extension in the name: for image "a.cr2" this gives
    /// "&lt;dir&gt;/BriviVel/Cache/Proxies/a.cr2.cop", and the two properties below differ only by
    /// suffix.
    /// </summary>
    public string ProxyFile => Path.Combine(Path.Combine(m_rawFileDirectory, c_relativeProxyPath), m_rawFileName + ".cop");
    public string DenoiseFile => Path.Combine(Path.Combine(m_rawFileDirectory, c_relativeProxyPath), $"{m_rawFileName}.conoisereduced");
    public string FocusMaskFile => Path.Combine(Path.Combine(m_rawFileDirectory, c_relativeProxyPath), m_rawFileName + ".cof");
    /// <summary>
    /// Unlike the cache files, the local adjustments and stray hair files go in the settings
    /// folder, so they follow the settings version or custom root.
    /// </summary>
    public string LocalAdjustmentsFile => m_isPackage ? m_rawFileFullPath : Path.Combine(m_settingsFileDirectory, m_rawFileName + ".comask");
    public string StrayHairRemovalFile => m_isPackage ? m_rawFileFullPath : Path.Combine(m_settingsFileDirectory, m_rawFileName + ".cohair");

    /// <summary>
    /// Unlike the other sidecars, this drops the image extension: "a.cr2" gives
    /// "&lt;dir&gt;/a.xmp", so "a.cr2" and "a.nef" in one folder map to the same XMP path.
    /// </summary>
    public string SidecarXMPFile => Path.Combine(m_rawFileDirectory, Path.GetFileNameWithoutExtension(m_rawFileFullPath) + ".xmp");

    public string SettingsDirectory => m_settingsFileDirectory;

    internal SessionFileLocationsProvider(string argRawFileFullPath, bool argIsPackage, Session argSession, SettingsLocationVersion argSettingsLocationVersion, string argCustomSettingsRootDir = null)
    {
        // A blank path is normalized to empty and logged instead of throwing, so the instance can
        // still be built for images without a backing file.
        if (string.IsNullOrWhiteSpace(argRawFileFullPath))
        {
            argRawFileFullPath = string.Empty;
            Log.LogLine(Log.TraceLevel.Error, LogTag.User, "argRawFileFullPath was null or white space, substituted with empty");
        }

        // An unknown version is logged with a stack trace and falls back to Older, whose folder is
        // plain "BriviVel/Settings".
        if (!s_knownSettingsLocations.TryGetValue(argSettingsLocationVersion, out string targetSettingsDir))
        {
            Log.LogLine(Log.TraceLevel.Error, LogTag.Always, $"{nameof(SessionFileLocationsProvider)} was constructed with invalid settingsLocationVersion: {argSettingsLocationVersion}. {Environment.StackTrace}");
            argSettingsLocationVersion = SettingsLocationVersion.Older;
            targetSettingsDir = s_knownSettingsLocations[argSettingsLocationVersion];
        }

        m_settingsLocationVersion = argSettingsLocationVersion;
        m_session = argSession;
        m_rawFileFullPath = argRawFileFullPath;
        m_isPackage = argIsPackage;

        // An empty path makes Path.GetFullPath throw, so for images without a file the directory,
        // name and settings folder all stay null.
        if (IsPathValid(m_rawFileFullPath))
        {
            m_rawFileDirectory = Path.GetDirectoryName(m_rawFileFullPath);
            m_rawFileName = Path.GetFileName(m_rawFileFullPath);
            // The custom root replaces the whole settings folder rather than being combined with
            // the versioned subfolder.
            m_settingsFileDirectory = argCustomSettingsRootDir ?? Path.Combine(m_rawFileDirectory, targetSettingsDir);
        }
    }

    /// <summary>
    /// Only asks Path.GetFullPath whether it accepts the string; it does not check that the file
    /// exists.
    /// </summary>
    private bool IsPathValid(string argPath)
    {
        try
        {
            Path.GetFullPath(argPath);
        }
        catch
        {
            Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.User, "Ivalid path in SessionFileLocationsProvider.IsPathValid");
            return false;
        }
        return true;
    }

    public override string RegisterLCCProfileDisplayName(byte[] argBuffer, string argDisplayName)
    {
        return argDisplayName;
    }

    /// <summary>
    /// The extension check here is case-sensitive and tests only the last three characters: "Foo"
    /// becomes "Foo.icm", "Foo.icc" stays as is, and "Foo.ICC" becomes "Foo.ICC.icm".
    /// </summary>
    public override string RegisterICCProfileDisplayName(byte[] argBuffer, string argDisplayName)
    {
        string extension = ".icm";
        if (argDisplayName.EndsWith("icm") || argDisplayName.EndsWith("icc"))
        {
            extension = string.Empty;
        }
        // unlike LCCs we don't *currently* warn about ICC profile file overwrites. LCCs do _not_ embed their display name, thus no ambiguity upon file overwrite
        // An ICC file does embed its display name (if it is well-formed), and thus there _is_ ambiguity if two ICC profiles are fed with different display names but identical buffers.
        return argDisplayName + extension;
    }

    /// <summary>
    /// For non-package images this prefixes the image name and adds ".icm" unless the id already
    /// ends in icm or icc, ignoring case. For image "a.cr2", "P.icc" gives
    /// "&lt;settings&gt;/a.cr2.P.icc" and "P" gives "&lt;settings&gt;/a.cr2.P.icm".
    /// </summary>
    public override string IccFile(string argId)
    {
        // Checked before the null checks, so a package always gets its own path back, even for an
        // empty id.
        if (m_isPackage)
        {
            return m_rawFileFullPath;
        }

        if ( string.IsNullOrEmpty(m_rawFileFullPath) || string.IsNullOrEmpty(argId))
        {
            return null;
        }

        string fileName = m_rawFileName;
        string extension = ".icm";
        if (argId.EndsWith("icm", StringComparison.InvariantCultureIgnoreCase) ||
            argId.EndsWith("icc", StringComparison.InvariantCultureIgnoreCase))
        {
            extension = string.Empty;
        }

        return Path.Combine(SettingsDirectory, fileName + "." + argId + extension);
    }

    /// <summary>
    /// Reverses the naming above: a stored id "SomeProfile.icm" displays as "SomeProfile".
    /// </summary>
    public override string GetICCDisplayName(string argSideCarPersistableId)
    {
        // for local ICC profiles we store the filename, e.g. SomeProfile.icm but we want the display name to be SomeProfile.
        return Path.GetFileNameWithoutExtension(argSideCarPersistableId);
    }

    public override string GetLCCDisplayName(string argSideCarPersistableId)
    {
        return argSideCarPersistableId;
    }

    /// <summary>
    /// Resolves the path through the image's own FileLocationInfo rather than this instance, and
    /// swallows every failure, including a missing file.
    /// </summary>
    public override void RemoveLocalLCCProfile(ICoreImage image, string argLccId)
    {
        if (image == null || string.IsNullOrEmpty(argLccId))
        {
            return;
        }

        try
        {
            if (!image.IsPackageFile)
            {
                File.Delete(image.FileLocationInfo.LccFile(argLccId));
            }
            else
            {
                PackageManager.RemoveLCCFileFromPackage(image.FullpathFilename, argLccId);
            }
        }
        catch (Exception)
        {
            // Swallow this exception
        }
    }

    public override void RemoveLocalICCProfile(ICoreImage image, string argIccId)
    {
        if (image == null || string.IsNullOrEmpty(argIccId))
        {
            return;
        }
        
        try
        {
            if (!image.IsPackageFile)
            {
                File.Delete(image.FileLocationInfo.IccFile(argIccId));
            }
            else
            {
                // The package is addressed by the profile name without extension, while the disk
                // branch keeps the full id.
                PackageManager.RemoveICCFileFromPackage(image.FullpathFilename, Path.GetFileNameWithoutExtension(argIccId));
            }
        }
        catch (Exception)
        {
            // Swallow this exception
        }
    }

    /// <summary>
    /// Returns true only when the bytes reach disk or the package update reports success; a null or
    /// empty profile, a failed write or any exception gives false, and exceptions are also logged.
    /// </summary>
    public override bool WriteLocalLCCProfile(McLCCProfile argSidecar)
    {
        if (argSidecar == null || argSidecar.Empty)
        {
            return false;
        }

        // For a package this is the package path, which then serves as the target for
        // UpdateLccInPackage.
        var targetFilePath = LccFile(argSidecar.displayName);

        try
        {
            if (!m_isPackage)
            {
                return FileHelpers.TryWriteAllBytesRecursive(targetFilePath, argSidecar.rawData);
            }
            // The package update for LCCs takes a file, so the bytes are first written to a fresh
            // temporary file.
            var tempFile = Path.GetTempFileName();
            if (!FileHelpers.TryWriteAllBytesRecursive(tempFile, argSidecar.rawData))
            {
                return false;
            }
            return PackageManager.UpdateLccInPackage(targetFilePath, tempFile, argSidecar.displayName);
        }
        catch (Exception e)
        {
            Log.LogLineAndDebugFail("Session: Failed WriteLocalLCCProfile: " + e);
        }

        return false;
    }

    public override bool WriteLocalICCProfile(McICCProfile argSidecar)
    {
        if (argSidecar == null || argSidecar.Empty)
        {
            return false;
        }

        // Non-local profiles are reported as written without touching disk or package.
        if (!argSidecar.isLocal)
        {
            // we don't need ot make sure embedded profiles are present since the image was just encoded by us from 'any color' to embedded 'sRGB'
            // this is because we're updating the image with a ResetColorProfiles step.
            return true;
        }

        string targetFilePath = IccFile(argSidecar.displayName);

        try
        {
            if (!m_isPackage)
            {
                return FileHelpers.TryWriteAllBytesRecursive(targetFilePath, argSidecar.rawData);
            }
            // Unlike the LCC path, the ICC package update takes the bytes directly, with no
            // temporary file.
            return PackageManager.UpdateIccInPackage(targetFilePath, argSidecar.rawData, argSidecar.displayName);
        }
        catch (Exception e)
        {
            Log.LogLineAndDebugFail("Session: Failed WriteLocalICCProfile: " + e);
        }

        return false;
    }

    /// <summary>
    /// For image "a.cr2" and id "L" this gives "&lt;settings&gt;/a.cr2.L.lcc"; the ".lcc" suffix is
    /// always added, and null is returned when either the image path or the id is empty.
    /// </summary>
    public override string LccFile(string argLccid)
    {
        if (m_isPackage)
        {
            return m_rawFileFullPath;
        }

        if (string.IsNullOrEmpty(m_rawFileFullPath) || string.IsNullOrEmpty(argLccid))
        {
            return null;
        }

        string fileName = m_rawFileName;
        return Path.Combine(SettingsDirectory, fileName + "." + argLccid + ".lcc");
    }

    /// <summary>
    /// For image "a.cr2" the settings file is "&lt;settings&gt;/a.cr2.cos"; for a package it is the
    /// package itself.
    /// </summary>
    public override string SettingsFile => m_isPackage ? m_rawFileFullPath : Path.Combine(SettingsDirectory, m_rawFileName + ".cos");

    /// <summary>
    /// Yields the relative folder names newest first, for the caller to combine with an image
    /// directory; for package files it yields nothing, since their settings are inside the package.
    /// </summary>
    public static IEnumerable<string> GetPossibleSettingsFolderLocations(bool argIsPackageFile)
    {
        if (!argIsPackageFile)
        {
            foreach (string folderLocation in s_knownSettingsLocations.Values)
            {
                yield return folderLocation;
            }
        }
    }

    /// <summary>
    /// Unknown sidecar types are logged as a debug failure and give null.
    /// </summary>
    public override string GetPrivateSideCarPath(IImage argImg, PrivateSideCarType argType)
    {
        switch (argType)
        {
            case PrivateSideCarType.ProxyFile:
                return ProxyFile;
            case PrivateSideCarType.FocusMaskFile:
                return FocusMaskFile;
            case PrivateSideCarType.LocalAdjustmentsFile:
                return LocalAdjustmentsFile;
            case PrivateSideCarType.StrayHairRemovalFile:
                return StrayHairRemovalFile;
            case PrivateSideCarType.XMPFile:
                return SidecarXMPFile;
            case PrivateSideCarType.DenoiseFile:
                return DenoiseFile;
        }
        Log.LogLineAndDebugFail("GetPrivateSideCarPath can't handle type: " + argType.ToString());
        return null;
    }

    public override string GetSharedSidecarDisplayName(string argLccid, SideCarEntry.SideCarType argType)
    {
        return argLccid;
    }

    /// <summary>
    /// A rename is a move within the image's own directory: the new name is combined with
    /// PathToImageDirectory, and the source path is set only when at least one operation was built.
    /// </summary>
    protected override bool RenameCore(IImage argImg, string argNewNameWithExtension, out IFileSystemAtomicOperation[] argOperations, out string argRawFileSourcePath)
    {
        argOperations = null;
        argRawFileSourcePath = string.Empty;

        if (!CanPerformOperation(argImg))
        {
            return false;
        }

        string dirPath = ((ICoreImage)argImg).PathToImageDirectory;
        if (string.IsNullOrWhiteSpace(dirPath))
        {
            return false;
        }
        string targetRawFilePath = Path.Combine(dirPath, argNewNameWithExtension);

        // An empty or null operation list counts as failure, so the caller never runs a no-op
        // rename.
        argOperations = MoveCopyDeleteOperations(argImg, targetRawFilePath, false, false, false);

        if (argOperations == null || argOperations.Length == 0)
        {
            return false;
        }

        argRawFileSourcePath = ((IPathProvider)argImg).AbsoluteFileSystemPath;

        return true;

    }

    /// <summary>
    /// The same operation builder as rename, with a caller-chosen full target path.
    /// </summary>
    protected override bool MoveCore(IImage argImg, string argNewRawFilePath, out IFileSystemAtomicOperation[] argOperations, out string argRawFileSourcePath)
    {
        argOperations = null;
        argRawFileSourcePath = string.Empty;

        if (!CanPerformOperation(argImg))
        {
            return false;
        }

        argOperations = MoveCopyDeleteOperations(argImg, argNewRawFilePath, false, false, false);

        if (argOperations == null || argOperations.Length == 0)
        {
            return false;
        }

        argRawFileSourcePath = ((IPathProvider)argImg).AbsoluteFileSystemPath;

        return true;
    }

    /// <summary>
    /// Builds its operations with the same flags as move; the source path is reported only on
    /// success.
    /// </summary>
    protected override bool CopyCore(IImage argImg, string argNewRawFilepath, out IFileSystemAtomicOperation[] argOperations, out string argRawFileSourcePath)
    {
        argOperations = null;
        argRawFileSourcePath = string.Empty;

        if (!CanPerformOperation(argImg))
        {
            return false;
        }

        argOperations = MoveCopyDeleteOperations(argImg, argNewRawFilepath, false, false, false);
        if (argOperations == null || argOperations.Length == 0)
        {
            return false;
        }

        argRawFileSourcePath = ((IPathProvider)argImg).AbsoluteFileSystemPath;

        return true;
    }

    /// <summary>
    /// Deletion passes an empty target and sets the deleting flag; the result is true only if
    /// operations were produced.
    /// </summary>
    protected override bool DeleteCore(IImage argImg, out IFileSystemAtomicOperation[] argOperations)
    {
        argOperations = null;
        if (!CanPerformOperation(argImg))
        {
            return false;
        }

        argOperations = MoveCopyDeleteOperations(argImg, string.Empty, true, false, false);
        return argOperations != null && argOperations.Length != 0;
    }

    /// <summary>
    /// Every file operation requires an image whose path has been resolved; a null image fails
    /// here.
    /// </summary>
    private static bool CanPerformOperation(IImage argImg)
    {
        return argImg != null && ((IPathProvider)argImg).IsPathResolved;
    }

    /// <summary>
    /// The base handler always runs first, and the session hears about the deletion only when it
    /// succeeded; images that are not BriviVelImage reach the session as null.
    /// </summary>
    protected override void OnImageDeleteComplete(bool argResult, IImage argImage)
    {
        base.OnImageDeleteComplete(argResult, argImage);
        if (!argResult)
        {
            return;
        }
        Session?.OnImageDeleted(argImage as BriviVelImage);
    }

    /// <summary>
    /// Temporary task images load their LCC directly, without the session; otherwise the session
    /// supplies the handle, and a missing session gives SafeLCCSideCarHandle.Empty.
    /// </summary>
    public override SafeLCCSideCarHandle GetLccHandle(ICoreVariant argVariant)
    {
        if (argVariant.CoreImage.TempImageForTask)
        {
            return Core.Lens.LccLoader.LoadFullLCC(argVariant.LCCSideCar, argVariant.CoreImage);
        }
        return m_session?.GetLccHandle(argVariant) ?? SafeLCCSideCarHandle.Empty;
    }
    
    public override Utf8Marshaled_IC_MAX_PATH GetIccDescriptor(ICoreVariant argVariant)
    {
        if (argVariant.CoreImage.TempImageForTask)
        {
            return ICC.ColorProfileLoader.LoadICC(argVariant);
        }
        
        // The null-conditional yields no value both when there is no session and when the session
        // has no descriptor; both cases fall back to the embedded profile below.
        Utf8Marshaled_IC_MAX_PATH? iccId = m_session?.GetIccDescriptor(argVariant);
        
        if (!iccId.HasValue)
        {
            Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.Always, "Warning: GetIccDescriptor has nothing to return - returning embedded");
            iccId = ICC.ColorProfileLoader.EmbeddedICC;
        }

        return iccId.Value;
    }

    /// <summary>
    /// Builds a throwaway image without undo support and loads its settings, so the operation list
    /// covers its sidecars; the image is disposed when the method returns.
    /// </summary>
    public static IFileSystemAtomicOperation[] MoveCopyDeleteOperations(string argSourceFile, string argDestinationFile, bool argIsDeleting, Func<string, IFileInfo> argIFileInfoCreationFunction,
        string argVersionInfo)
    {
        using var image = Image.CreateTemporary(argSourceFile, argIFileInfoCreationFunction, 0, argVersionInfo, true, UndoSupport.NoUndoManager.CreateForNoUndo("MoveCopyDeleteOperations"), null, null, null);
        image.LoadSettings();
        return MoveCopyDeleteOperations(image, argDestinationFile, argIsDeleting, false, false);
    }

    public static string GetPrecachedThumbnailPath(string argRawFileDirectory, string argRawFileNameWithExt, Guid argVariantUuid)
    {
        // type2: <rawFileNameWithExtension>.[<variant uuid>].cot
        if (string.IsNullOrWhiteSpace(argRawFileDirectory) || string.IsNullOrWhiteSpace(argRawFileNameWithExt) || argVariantUuid == Guid.Empty)
        {
            // Returns null for a blank directory or name, or an empty Guid, rather than building a
            // partial path.
            return null;
        }
        // Example: "a.cr2" and uuid U give "<dir>\BriviVel\Cache\Thumbnails\a.cr2.[U].cot".
        return Path.Combine(Path.Combine(argRawFileDirectory, c_relativeThumbnailsPath), argRawFileNameWithExt + @".[" + argVariantUuid + @"].cot");
    }

    /// <summary>
    /// Scan for existing pre-cached thumbnails for the image
    /// </summary>
    [NotNull]
    public static IList<ThumbnailAndUuid> GetPrecachedThumbsForImage(ICoreImage argImg)
    {
        // Never returns null: with no image, no variants or no cached files on disk the list is
        // simply empty.
        var result = new List<ThumbnailAndUuid>();
        if (argImg == null)
        {
            return result;
        }
        var variants = argImg.CoreVariants;
        if (variants == null)
        {
            return result;
        }

        foreach (var variant in variants)
        {
            if (variant == null)
            {
                continue;
            }
            // File.Exists is wrapped so that a failure for one variant skips only that variant.
            var thumbNail = GetPrecachedThumbnailPath(argImg.PathToImageDirectory, argImg.FileName, variant.UUID);
            try
            {
                if (File.Exists(thumbNail))
                {
                    result.Add(new ThumbnailAndUuid(thumbNail, variant.UUID));
                }
            }
            catch
            {
                // swallow
            }
        }

        return result;
    }

    /// <summary>
    /// Rebuilds the settings file path without an instance. A package returns its own path, and a
    /// blank custom root falls back to the versioned folder next to the image. For example,
    /// "&lt;dir&gt;/a.cr2" with Settings1690 gives "&lt;dir&gt;/BriviVel/Settings1690/a.cr2.cos".
    /// </summary>
    public static string GetLocalSettingsFilePath(string argImageFilePath, bool argIsPackageFile, SettingsLocationVersion argSettingsVersion, string argCustomSettingsRootDir)
    {
        if (argIsPackageFile)
        {
            return argImageFilePath;
        }
        // The table lookup uses the indexer, so a version missing from the table throws here
        // instead of falling back to Older.
        string actualSettingsDir = string.IsNullOrWhiteSpace(argCustomSettingsRootDir) ? Path.Combine(Path.GetDirectoryName(argImageFilePath), s_knownSettingsLocations[argSettingsVersion]) : argCustomSettingsRootDir;
        return Path.Combine(actualSettingsDir, Path.GetFileName(argImageFilePath) + ".cos");
    }

    /// <summary>
    /// Checks if the absolute path is within the limits of maximum filesystem names
    /// </summary>
    public static bool VerifyPathShortEnoughToCreateThumbnail([NotNull] string argRootFileFullPath)
    {
        if (argRootFileFullPath == string.Empty)
        {
            // Image without a backing file
            return true;
        } 
        // Measures the full thumbnail file path, not just its folder. On top of the image
        // directory and file name it adds 70 characters (two separators, the 25-character cache
        // folder, ".[", a 36-character Guid and "].cot"), so those two together must stay under
        // 190 characters.
        var thumbnailsDir = GetPrecachedThumbnailPath(Path.GetDirectoryName(argRootFileFullPath), Path.GetFileName(argRootFileFullPath), s_fakeUuid);
        // Windows limits path lengths to 260 characters.
        return thumbnailsDir.Length < 260;
    }

    /// <summary>
    /// Pairs a cached thumbnail that exists on disk with the variant it belongs to.
    /// </summary>
    public class ThumbnailAndUuid  {
        public readonly string ThumbnailFileFullPath;
        public readonly Guid Uuid;

        public ThumbnailAndUuid(string argThumbnailFileFullPath, Guid argUuid)
        {
            ThumbnailFileFullPath = argThumbnailFileFullPath;
            Uuid = argUuid;
        }
    }

    /// <summary>
    /// Each member's numeric value equals the suffix of its folder name in the table above, except
    /// Older = 1, whose folder has no suffix.
    /// </summary>
    public enum SettingsLocationVersion
    {
        Settings1690 = 1690,
        Settings1680 = 1680,
        Settings1674 = 1674,
        Settings1670 = 1670,
        Settings1665 = 1665,
        Settings1664 = 1664,
        Settings166 = 166,
        Settings165 = 165,
        Settings153 = 153,
        Settings152 = 152,
        Settings141 = 141,
        Settings140 = 140,
        Settings131 = 131,
        Settings130 = 130,
        Settings120 = 120,
        Settings110 = 110,
        Settings100 = 100,
        Settings91 = 91,
        Settings90 = 90,
        Settings82 = 82,
        Settings81 = 81,
        Settings80 = 80,
        Settings70 = 70,
        Settings50 = 50,
        Settings45 = 45,
        Older = 1
    }
}
