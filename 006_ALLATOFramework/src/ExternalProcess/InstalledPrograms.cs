using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace ALLATO.Framework.ExternalProcess
{
	/// <summary>Looks programs up in the uninstall entries of the registry.</summary>
	public static class InstalledPrograms
	{
		/// <summary>
		/// The first entry under argUninstallKeyPath (local machine) whose display name contains one of
		/// argProgramNames, ignoring case; null when none does.
		/// </summary>
		public static ProgramInstallationInformation CheckIfProgramIsInstalled(List<string> argProgramNames, string argUninstallKeyPath)
		{
			using (var uninstallKey = Registry.LocalMachine.OpenSubKey(argUninstallKeyPath))
			{
				if (uninstallKey == null)
				{
					return null;
				}

				foreach (var subKeyName in uninstallKey.GetSubKeyNames())
				{
					using (var programKey = uninstallKey.OpenSubKey(subKeyName))
					{
						var displayName = programKey?.GetValue("DisplayName") as string;
						if (displayName == null || !argProgramNames.Any(name => displayName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0))
						{
							continue;
						}

						return new ProgramInstallationInformation
						{
							DisplayName = displayName,
							InstallLocation = programKey.GetValue("InstallLocation") as string,
							InstallDate = programKey.GetValue("InstallDate") as string,
							InnoSetup_AppPath = programKey.GetValue("Inno Setup: App Path") as string,
							InnoSetup_User = programKey.GetValue("Inno Setup: User") as string,
							Version = programKey.GetValue("DisplayVersion") as string,
						};
					}
				}
			}

			return null;
		}
	}
}
