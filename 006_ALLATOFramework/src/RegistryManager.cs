/*
 * Reads and writes application settings in the Windows registry through an IRegistry abstraction.
 * Most settings are per-user values under the application key, read by GetValueFromRegistry, which
 * returns a caller-given default when a value is missing. A few are machine-wide under
 * LocalMachine. The class also switches the folder context menu by adding or removing a
 * LegacyDisable value, keeps a GPU preference per executable path, and lists the paths named in
 * the Session Manager's pending rename list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using ALLATO.Framework.Core.Extensions;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.NativeInterop;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework
{
  [Obfuscation(ApplyToMembers = true, Exclude = false, Feature = "+ctrl flow;+rename")]
  public sealed class RegistryManager
  {
    #region OperationType enum

    public enum OperationType
    {
      Move,
      Delete
    }

    #endregion

    private const RegistryRoot c_explorerContextMenuRegistryRoot = RegistryRoot.ClassesRoot;
    private const string c_registryLegacyDisable = "LegacyDisable";
    /// <summary>
    /// Read only by GetValueFromOldRegistry; every other per-user setting uses c_briviVelPath.
    /// </summary>
    private const string c_oldBriviVelPath = @"Software\IxdeVik\BriviVel";
    private const string c_briviVelPath = @"Software\BriviVel\BriviVel";
    /// <summary>
    /// Values here are named by an executable's full file path, not by a fixed setting name.
    /// </summary>
    private const string c_userGpuPreferencesPath = @"Software\Microsoft\DirectX\UserGpuPreferences";
    private const string c_disableDellBackupAndRecoveryCheckName = "DisableDellBackupAndRecoveryCheck";
    private const string c_openSingleImageInNewAlbum = "OpenSingleImageInNewAlbum";
    private const string c_registryPendingFileRenameOperations = "PendingFileRenameOperations";
    private const string c_explorerContextMenuPath = @"Directory\shell\BriviVel";
    private const string c_windowsSessionManagerPath = @"SYSTEM\CurrentControlSet\Control\Session Manager";
    public const string EnableExplorerContextMenuCommandLineArg = "/EnableExplorerContextMenu";
    public const string DisableExplorerContextMenuCommandLineArg = "/DisableExplorerContextMenu";

    /// <summary>
    /// Every read and write in this class goes through this object; root, key path and value name
    /// are passed on each call.
    /// </summary>
    private readonly IRegistry m_registry;

    public RegistryManager([NotNull] IRegistry argRegistry)
    {
      m_registry = argRegistry;
    }

    /// <summary>
    /// Read as a string, so only the exact text "1" enables it; a missing value gives null and so
    /// false.
    /// </summary>
    public bool FramedWindow => GetValueFromRegistry<string>("FramedWindow", null) == "1";

    /// <summary>
    /// Read from the older key path and true only on an exact match with the fixed string.
    /// </summary>
    public bool RunInPrivilegedMode => GetValueFromOldRegistry<string>("RIPM", null) == "ljkhawf897fv";

    public bool RestrictedWorkspace
    {
      // A machine-wide setting; a missing value or anything other than 1 (for example 2) gives
      // false.
      get => m_registry.TryGetValue(RegistryRoot.LocalMachine, c_briviVelPath, "RestrictedWorkspace", out int isRestricted) && isRestricted == 1;
    }

    public string RestrictedWorkspaceName
    {
      get
      {
        if (m_registry.TryGetValue(RegistryRoot.LocalMachine, c_briviVelPath, "Workspace", out string workspaceName))
        {
          // A name that is empty or only whitespace is treated as if no name were set.
          return !string.IsNullOrWhiteSpace(workspaceName) ? workspaceName : null;
        }

        return null;
      }
    }

    public bool OpenSessionOnFirstRun
    {
      get => m_registry.TryGetValue(RegistryRoot.LocalMachine, c_briviVelPath, "OpenSessionOnFirstRun", out int openSessionOnFirstRun) && openSessionOnFirstRun == 1;
    }

    /// <summary>
    /// Defaults to 1, so support stays on unless the value is explicitly 0; a value of 2 does not
    /// disable it.
    /// </summary>
    public bool DisableOpenCLSupport => GetValueFromRegistry("UseOpenCL", 1) == 0;

    public bool DisableAiHardwareSupport => GetValueFromRegistry("UseAiHw", 1) == 0;

    public int ForceAiHardwareDevice => GetValueFromRegistry("AiHwDevice", 0);

    public bool IgnoreAiHardwareBenchmark => GetValueFromRegistry("IgnoreAiHwBenchmark", 0) == 1;

    /// <summary>
    /// Any positive value enables this, unlike the settings that require exactly 1; zero or a
    /// negative value gives false.
    /// </summary>
    public bool DisableWpfHw => GetValueFromRegistry("DisableWpfHw", 0) > 0;

    public bool IsDumpOnCrashEnabled => GetValueFromRegistry("DumpOnCrash", 0) > 0;

    public bool DisableIcCrashHandler => GetValueFromRegistry("DisableIcCrashHandler", 0) == 1;

    public bool NotifyUserOnUnknownShutdownDetection => GetValueFromRegistry("NotifyUserOnUnknownShutdownDetection", 0) > 0;

    public bool IsDellBackupAndRecoveryCheckDisabled => GetValueFromRegistry(c_disableDellBackupAndRecoveryCheckName, 0) == 1;

    /// <summary>
    /// The cast fixes T as string, so a missing value returns null.
    /// </summary>
    public string WinSparkleAppcastHostname => GetValueFromRegistry("WinSparkleAppcastHostname", (string)null);
  
    public bool IsOpenSingleImageInNewAlbumEnabled => GetValueFromRegistry(c_openSingleImageInNewAlbum, 0) == 1;
    
    /// <summary>
    /// Reads per-user values only; the default is returned whenever TryGetValue fails for that name
    /// and type T.
    /// </summary>
    private T GetValueFromRegistry<T>(string argValueName, T argDefaultValue)
    {
      if (m_registry.TryGetValue(RegistryRoot.CurrentUser, c_briviVelPath, argValueName, out T value))
      {
        return value;
      }

      return argDefaultValue;
    }

    private T GetValueFromOldRegistry<T>(string argValueName, T argDefaultValue)
    {
      if (m_registry.TryGetValue(RegistryRoot.CurrentUser, c_oldBriviVelPath, argValueName, out T value))
      {
        return value;
      }

      return argDefaultValue;
    }

    public bool IsExplorerContextMenuEnabled()
    {
      string subkey = c_explorerContextMenuPath;
      string valueName = c_registryLegacyDisable;

      //By default, the registry value is not present, so the context menu is not disabled. 
      //In the same way, when a user enables context menu, the registry value related 
      //to context menu is removed from registry.
      if (!m_registry.ContainsKey(c_explorerContextMenuRegistryRoot, subkey, valueName) ||
          !m_registry.TryGetValue(c_explorerContextMenuRegistryRoot, subkey, valueName, out string _))
      {
        return true;
      }

      return false;
    }

    public bool TryToggleExplorerContextMenu(bool argEnable)
    {
      string subkey = c_explorerContextMenuPath;
      string valueName = c_registryLegacyDisable;
      if (argEnable)
      {
        // Already enabled when the value is absent, so success is reported without writing.
        if (!m_registry.ContainsKey(c_explorerContextMenuRegistryRoot, subkey, valueName))
        {
          return true;
        }

        return m_registry.TryDeleteValue(c_explorerContextMenuRegistryRoot, subkey, valueName);
      }

      // Disabling writes an empty string; only the value's presence matters, as
      // IsExplorerContextMenuEnabled shows.
      return m_registry.TrySetValueString(c_explorerContextMenuRegistryRoot, subkey, valueName, string.Empty, RegistryEntryType.String);
    }

    public void DisableDellBackupAndRecoveryCheck()
    {
      // Writes the DWORD 1 that IsDellBackupAndRecoveryCheckDisabled compares against; the write's
      // result is ignored.
      m_registry.TrySetValueString(RegistryRoot.CurrentUser, c_briviVelPath, c_disableDellBackupAndRecoveryCheckName, 1, RegistryEntryType.DWord);
    }

    public bool ContainsGraphicsPreference(string argExecutingAssemblyFullFilePath)
    {
      // The executable path is passed as the value name, so this checks for that one value under
      // the preferences key.
      return m_registry.ContainsKey(RegistryRoot.CurrentUser, c_userGpuPreferencesPath, argExecutingAssemblyFullFilePath);
    }

    public string GetFormattedGraphicsPreference(string argExecutingAssemblyFullFilePath)
    {
      if (!TryGetGraphicsPreference(argExecutingAssemblyFullFilePath, out string value))
      {
        // Lets a caller show a text even when no preference has been stored for this path.
        return "Unknown";
      }

      return GraphicsPreferenceFormatter.FormatGraphicsPreference(value);
    }

    public bool TryGetGraphicsPreference(string argExecutingAssemblyFullFilePath, out string argGraphicsPreferenceRegistryValue)
    {
      return m_registry.TryGetValue(RegistryRoot.CurrentUser, c_userGpuPreferencesPath,
                                  argExecutingAssemblyFullFilePath, out argGraphicsPreferenceRegistryValue);
    }

    /// <summary>
    /// Returns the source and destination entries as one flat list in stored order, not as pairs;
    /// blank entries (deletions) are dropped, so four entries with one blank give three paths.
    /// </summary>
    public IEnumerable<string> GetFilesInvolvedInPendingRenameOrDeleteOperations()
    {
      var fileNames = new List<string>();
      if (!m_registry.TryGetValue(RegistryRoot.LocalMachine, c_windowsSessionManagerPath, 
                                  c_registryPendingFileRenameOperations, out string[] pendingFileRenameOperations))
      {
        // A missing value means nothing is pending, so an empty sequence is returned rather than
        // null.
        return Array.Empty<string>();
      }

      //PendingFileRenameOperations registry key stores two types of Move operations. One type moves 
      //the file from paths[x + 1] to paths[x]. The second type of move operation has a blank paths[x] 
      //value which deletes the file.

      foreach (string pendingFileRenameOperation in pendingFileRenameOperations)
      {
        if (!string.IsNullOrWhiteSpace(pendingFileRenameOperation))
        {
          // The "!\??\" form is trimmed first, and the plain "\??\" form is then trimmed from that
          // result.
          string trimmedFileName = pendingFileRenameOperation.TrimStart(@"!\??\");
          trimmedFileName = trimmedFileName.TrimStart(@"\??\");
          fileNames.Add(trimmedFileName);
        }
      }

      return fileNames;
    }

    public void SetGraphicsPreferenceToHighPerformance(string argExecutingAssemblyFullFilePath)
    {
      string stringValueGpuPreferenceHighPerformance = GraphicsPreferenceFormatter.FormatRegistryValue(GraphicsPreferenceFormatter.GpuOptionHighPerformance);
      // Overwrites any earlier preference for this path; the write's result is ignored.
      m_registry.TrySetValueString(RegistryRoot.CurrentUser, c_userGpuPreferencesPath,
                                  argExecutingAssemblyFullFilePath, stringValueGpuPreferenceHighPerformance, RegistryEntryType.String);
    }
  }
}
