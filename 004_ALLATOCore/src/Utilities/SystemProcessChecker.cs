/*
 * Checks whether any running process has a name from a fixed list of other tethering or editing
 * programs, and reports the matching names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ALLATO.Framework.Collections;

namespace ALLATO.Core.Utilities
{
    public class SystemProcessChecker
    {
        /// <summary>
        /// Matching is exact and case-sensitive, which is why both Lightroom spellings are listed;
        /// process names carry no .exe extension.
        /// </summary>
        private static List<string> s_competingTetherSoftwares = new List<string>()
        {
            "EOS Utility",
            "XAcquire",
            "Remote",  // Nikon software
            "Viewer", // Nikon software
            "NXTether", // Nikon software
            "LUMIXTether", // Panasonic software
            "Lightroom", // Lightroom const
            "lightroom", // Lightroom const
            "SmartShooter5", // SmartShooter software
            "SmartShooter4", // SmartShooter software
            "Evoto", // Evoto editing software
        };

        public static bool IsCompetingTetherSoftwareRunning([NotNullWhen(true)] out IEnumerable<string> competingProcesses)
        {
            var allProcessNames = Process.GetProcesses().Select(p => p.ProcessName);
            // The result is a deferred query over the process snapshot, so each enumeration
            // filters the snapshot again.
            competingProcesses = allProcessNames.Where(s_competingTetherSoftwares.Contains);
            return !competingProcesses.IsNullOrEmpty();
        }
    }
}
