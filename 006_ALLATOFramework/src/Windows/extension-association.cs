/*
 * Collects the applications that Windows associates with a file extension, and offers lookups of
 * an executable's friendly name, command and path. AddApplicationByExtension merges several
 * sources into the Applications map, keyed by friendly name. First come the per-user Open With
 * entries in the registry, with progid commands read from the machine-wide classes. Then come the
 * shell's executable for the open verb and then for the edit verb, each queried through
 * AssocQueryString. Open With entries that the shell cannot resolve are retried through the
 * uninstall registry and FindExecutable. A later source overwrites an earlier entry that has the
 * same friendly name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using ALLATO.Framework.ExternalProcess;
using ALLATO.Framework.Native.Windows;
using GARTARO.ResharperAnnotations;
using Microsoft.Win32;

namespace ALLATO.Framework.Windows
{
    public class ExtensionAssociationHelper
    {
        /// <summary>
        /// Maps friendly name to executable path, kept sorted by name; a name seen again overwrites
        /// the earlier path.
        /// </summary>
        [NotNull]
        public SortedDictionary<string, string> Applications = new SortedDictionary<string, string>();

        public void AddApplicationByExtension(string argExtension)
        {
            // is there a registered app?
            List<AssociationInfo> associationInfoForExtension = GetAssociationsForExtension(argExtension);
            if (associationInfoForExtension != null)
            {
                foreach (var assoc in associationInfoForExtension)
                {
                    // Entries without a path or without a friendly name are left out, because the
                    // name is the key and the path is the value.
                    if (assoc != null && assoc.ExecutablePath != null && assoc.FriendlyAppName != null)
                    {
                        Applications[assoc.FriendlyAppName] = assoc.ExecutablePath;
                    }
                }
            }

            // AssocQueryString takes the buffer size in characters and writes back the length it
            // used, which is why cchOut is reset to 2000 before every call.
            uint cchOut = 2000;
            var exeOut = new StringBuilder((int)cchOut);
            var appFriendlyNameOut = new StringBuilder((int)cchOut);

            var assocstr = "open";

            // The friendly name is queried only once an executable has been found, and the pair is
            // stored only if both queries succeed.
            if (Win32Association.AssocQueryString(Win32Association.AssocF.None, Win32Association.AssocStr.Executable,
                    argExtension, assocstr, exeOut, ref cchOut) == Win32Association.S_OK)
            {
                cchOut = 2000;
                if (Win32Association.AssocQueryString(Win32Association.AssocF.None,
                        Win32Association.AssocStr.FriendlyAppName, argExtension, assocstr, appFriendlyNameOut,
                        ref cchOut) == Win32Association.S_OK)
                {
                    Applications[appFriendlyNameOut.ToString()] = exeOut.ToString();
                }
            }

            // add edit
            assocstr = "edit";
            cchOut = 2000;
            // The edit verb reuses both buffers; an edit result under the same friendly name as
            // the open result replaces the open executable.
            if (Win32Association.AssocQueryString(Win32Association.AssocF.None, Win32Association.AssocStr.Executable,
                    argExtension, assocstr, exeOut, ref cchOut) == Win32Association.S_OK)
            {
                cchOut = 2000;
                if (Win32Association.AssocQueryString(Win32Association.AssocF.None,
                        Win32Association.AssocStr.FriendlyAppName, argExtension, assocstr, appFriendlyNameOut,
                        ref cchOut) == Win32Association.S_OK)
                {
                    Applications[appFriendlyNameOut.ToString()] = exeOut.ToString();
                }
            }
        }

        public static string FindExecutable(string argExe, string argDir)
        {
            StringBuilder exeOut = new StringBuilder(2000);
            long result = Win32Association.FindExecutableA(argExe, argDir, exeOut);
            // Results of 32 and above are treated as success and return the buffer; lower values
            // return null.
            if (result >= 32)
            {
                return exeOut.ToString();
            }
            return null;
        }

        [CanBeNull]
        public static string GetApplicationFriendlyName([NotNull] string argExecutable)
        {
            uint cchOut = 2000;
            var appFriendlyNameOut = new StringBuilder((int)cchOut);

            // Init_ByExeName makes the shell treat the argument as an executable name rather than
            // an extension, and no verb is passed.
            if (Win32Association.AssocQueryString(Win32Association.AssocF.Init_ByExeName,
                    Win32Association.AssocStr.FriendlyAppName, argExecutable, null, appFriendlyNameOut, ref cchOut) == Win32Association.S_OK)
            {
                return appFriendlyNameOut.ToString();
            }
            return null;
        }

        [CanBeNull]
        public static string GetApplicationCommandFromName([NotNull] string argExecutable)
        {
            uint cchOut = 2000;
            var appCommandFromNameOut = new StringBuilder((int)cchOut);
            if (Win32Association.AssocQueryString(Win32Association.AssocF.Init_ByExeName, Win32Association.AssocStr.Command,
                    argExecutable, null, appCommandFromNameOut, ref cchOut) != Win32Association.S_OK)
            {
                return null;
            }
            return appCommandFromNameOut.ToString();
        }
        
        [CanBeNull]
        public static string GetExecutablePathFromName([NotNull] string argExecutableName)
        {
            uint cchOut = 2000;
            var appCommandFromNameOut = new StringBuilder((int)cchOut);
            if (Win32Association.AssocQueryString(Win32Association.AssocF.Init_ByExeName, Win32Association.AssocStr.Executable,
                    argExecutableName, null, appCommandFromNameOut, ref cchOut) != Win32Association.S_OK)
            {
                return null;
            }
            return appCommandFromNameOut.ToString();
        }

        [NotNull]
        private List<AssociationInfo> GetAssociationsForExtension([NotNull] string argExtension)
        {
            var associationInfos = new List<AssociationInfo>();
            // Empty input gives an empty list, never null.
            if (string.IsNullOrEmpty(argExtension))
            {
                return associationInfos;
            }

            // Normalized to a leading dot, so "txt" becomes ".txt", which is how the FileExts keys
            // are named.
            var extension = argExtension.StartsWith(".") ? argExtension : "." + argExtension;

            // When this key is missing, OpenPath returns null, the pair lookup returns null, and
            // the loop below is skipped, including the progid scan.
            using (var baseKey = OpenPath(Registry.CurrentUser, $"Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\{extension}\\OpenWithList"))
            {
                var keyValuePairs = GetRegistryKeyValuePairs(baseKey);
                if (keyValuePairs != null)
                {
                    foreach (var keyValuePair in keyValuePairs)
                    {
                        // MRUList holds the order of the other values rather than an application,
                        // so it is not resolved.
                        if (keyValuePair.Key == "MRUList") continue;

                        AddFromOpenWithProgids(associationInfos, extension);

                        // Three attempts in order: resolve the name through the shell; otherwise
                        // look for it under an installed program's location; otherwise keep the
                        // raw registry value as the path. Every value other than MRUList therefore
                        // yields one entry.
                        var associationInfo = CreateAssociationInfoFromExe(keyValuePair.Value);
                        if (string.IsNullOrEmpty(associationInfo.ExecutablePath))
                        {
                            associationInfo = CreateAssociationInfoFromExe(GetPathFromFallBack(keyValuePair.Value));
                        }
                        if (string.IsNullOrEmpty(associationInfo.ExecutablePath))
                        {
                            associationInfo.ExecutablePath = keyValuePair.Value;
                        }
                        associationInfos.Add(associationInfo);
                    }
                }
            }

            return associationInfos;
        }

        /// <summary>
        /// Captures a double-quoted path that starts with a drive letter and ends in .exe or .dll;
        /// for the command "C:\Tools\ed.exe" "%1", group 1 is C:\Tools\ed.exe.
        /// </summary>
        private static readonly Regex s_regexFindExeInCommand = new Regex("\"([A-z]:.+\\.(exe|dll))", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static void AddFromOpenWithProgids([NotNull] List<AssociationInfo> argListToAddTo, [NotNull] string argExtension)
        {
            using (var openWithProgids = OpenPath(Registry.CurrentUser, $"Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\{argExtension}\\OpenWithProgids"))
            {
                if (openWithProgids == null) return;
                // The value names under OpenWithProgids are the progids; their data is not read.
                foreach (var name in openWithProgids.GetValueNames())
                {
                    if (string.IsNullOrEmpty(name)) continue;

                    // The command is looked up only under the machine-wide classes.
                    using (var openKey = OpenPath(Registry.LocalMachine, $"SOFTWARE\\Classes\\{name}\\shell\\open\\command"))
                    {
                        // A progid without an open command under HKLM is skipped; the scan goes
                        // on with the next entry.
                        if (openKey == null) continue;
                        // An empty name reads the key's default value, which holds the command
                        // line.
                        var someString = openKey.GetValue("") as string;
                        if (someString is null) continue;

                        var match = s_regexFindExeInCommand.Match(someString);
                        if (match.Success && match.Groups.Count > 1)
                        {
                            var exePath = match.Groups[1].Value;

                            var foundAssociationInfo = new AssociationInfo
                            {
                                Command = someString,
                                ExecutablePath = exePath,
                                FriendlyAppName = GetApplicationFriendlyName(exePath) ?? exePath
                            };
                            argListToAddTo.Add(foundAssociationInfo);
                        }
                    }
                }
            }
        }

        [CanBeNull]
        public static string GetPathFromFallBack(string argExeName)
        {
            // Any exception during the lookup is swallowed and reported as null.
            try
            {
                // The uninstall lookup goes by bare name, so "ed.exe" becomes "ed".
                var exeWithoutDotExe = System.IO.Path.GetFileNameWithoutExtension(argExeName);
                var programInstallInfo =
                    InstalledPrograms.CheckIfProgramIsInstalled(new List<string> {exeWithoutDotExe},
                        "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
                if (programInstallInfo != null)
                {
                    // FindExecutable searches using the install location as the default directory.
                    return FindExecutable(argExeName, programInstallInfo.InstallLocation);
                }
            }
            catch
            {
                // ignored
            }
            return null;
        }


        public static AssociationInfo CreateAssociationInfoFromExe(string argExecutable)
        {
            // Each field comes from its own shell query and is null where that query fails.
            var foundAssociationInfo = new AssociationInfo
            {
                Command = GetApplicationCommandFromName(argExecutable),
                ExecutablePath = GetExecutablePathFromName(argExecutable),
                FriendlyAppName = GetApplicationFriendlyName(argExecutable)
            };
            return foundAssociationInfo;
        }

        /// <summary>
        /// https://docs.microsoft.com/en-us/windows/desktop/api/shlwapi/nf-shlwapi-assocquerystringa
        /// </summary>
        private static string GetAssociationInfo(string argExecutable, Win32Association.AssocStr argAssocstr)
        {
            uint outCount = 2000;
            var str = new StringBuilder((int)outCount);
            string arg = null;
            // Success needs both S_OK and a non-zero written length. RemapRunDll makes the shell
            // look past rundll32 to the program it hosts.
            if ((Win32Association.AssocQueryString(Win32Association.AssocF.Init_ByExeName | Win32Association.AssocF.RemapRunDll,
                     argAssocstr, argExecutable, arg, str, ref outCount) == Win32Association.S_OK) && (outCount > 0U))
                return str.ToString();
            return null;
        }

        private static Dictionary<string, string> GetRegistryKeyValuePairs(RegistryKey baseKey)
        {
            Dictionary<string, string> patchEntries = new Dictionary<string, string>();
            // A missing key gives null rather than an empty dictionary, and callers check for
            // that.
            if (baseKey == null)
                return null;

            var valueNames = baseKey.GetValueNames();
            if (valueNames != null) 
            {
                foreach (var valueName in valueNames)
                {
                    // The cast expects string data; a value of any other kind throws
                    // InvalidCastException out of this method.
                    patchEntries.Add(valueName, (string)baseKey.GetValue(valueName));
                }
            }

            return patchEntries;
        }

        private static RegistryKey OpenPath(RegistryKey startKey, string path)
        {
            try
            {

                var ret = startKey;
                // Opens one level at a time, read-only: "A\B\C" opens A, then B, then C. A missing
                // level yields null and ends the walk.
                foreach (var name in path.Split('\\'))
                {
                    if (ret == null) break;
                    ret = ret.OpenSubKey(name);
                }
                return ret;
            }
            catch
            {
                // ignored
            }
            return null;
        }
    }

    public class AssociationInfo
    {
        public string Command { get; set; }

        public string ExecutablePath { get; set; }

        public string FriendlyAppName { get; set; }

        public override string ToString()
        {
            // The friendly name goes on the first line, with the command and the path on
            // tab-indented lines below it.
            return FriendlyAppName + "\n\t" + Command + "\n\t" + ExecutablePath;
        }
    }
}
