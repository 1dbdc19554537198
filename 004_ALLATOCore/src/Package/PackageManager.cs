// Missing part: reading and writing image packages (.eip), written from its callers (import, export, side car
// handlers, file locations, stray hair maps).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace ALLATO.Core.Package
{
	/// <summary>
	/// An image package is a zip file: the raw file sits at its root, and beside it, in folders, the
	/// settings file, the ICC and LCC profiles (stored by name, without extension) and the stray hair
	/// map.
	/// </summary>
	public static partial class PackageManager
	{
		public const string PackageExtension = ".eip";

		private const string c_settingsFolder = "Settings/";
		private const string c_iccFolder = "ICC/";
		private const string c_lccFolder = "LCC/";
		private const string c_strayHairMapEntry = "StrayHairMap/map.cohair";

		public static bool IsEip(string argPath)
		{
			return !string.IsNullOrEmpty(argPath) &&
			       string.Equals(Path.GetExtension(argPath), PackageExtension, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// True for an existing file with the package extension.
		/// </summary>
		public static bool IsPackageFile(string argPath)
		{
			return IsEip(argPath) && File.Exists(argPath);
		}

		/// <summary>
		/// The name of the raw file inside the package; empty when there is none or the package
		/// cannot be read.
		/// </summary>
		public static string GetRawFileNameFromPackage(string argPackagePath)
		{
			try
			{
				using (ZipArchive archive = ZipFile.OpenRead(argPackagePath))
				{
					return GetRawEntry(archive)?.Name ?? string.Empty;
				}
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Writes the package's raw file to the destination, which must not exist yet.
		/// </summary>
		public static void UnpackRawFile(string argPackagePath, string argDestinationPath)
		{
			using (ZipArchive archive = ZipFile.OpenRead(argPackagePath))
			{
				ZipArchiveEntry raw = GetRawEntry(archive) ?? throw new InvalidDataException("No raw file in package " + argPackagePath);
				raw.ExtractToFile(argDestinationPath, false);
			}
		}

		/// <summary>
		/// Packs the source image, and its settings file when one is given, into a new package at the
		/// destination. An existing destination is replaced only when argOverwrite agrees; otherwise
		/// nothing is written and the result is false.
		/// </summary>
		public static bool PackImage(string argPackagePath, string argSourceImagePath, string argSettingsFilePath = null, Func<bool> argOverwrite = null)
		{
			if (File.Exists(argPackagePath))
			{
				if (argOverwrite == null || !argOverwrite())
				{
					return false;
				}

				File.Delete(argPackagePath);
			}

			using (ZipArchive archive = ZipFile.Open(argPackagePath, ZipArchiveMode.Create))
			{
				archive.CreateEntryFromFile(argSourceImagePath, Path.GetFileName(argSourceImagePath));
				if (!string.IsNullOrEmpty(argSettingsFilePath) && File.Exists(argSettingsFilePath))
				{
					archive.CreateEntryFromFile(argSettingsFilePath, c_settingsFolder + Path.GetFileName(argSettingsFilePath));
				}
			}

			return true;
		}

		/// <summary>
		/// The ICC profile stored in the package under the name; null when there is none.
		/// </summary>
		public static MemoryStream GetICCStream(string argPackagePath, string argProfileName)
		{
			return ReadEntry(argPackagePath, c_iccFolder + ProfileName(argProfileName, ".icc"));
		}

		/// <summary>
		/// The LCC profile stored in the package under the name; null when there is none. No flags
		/// are defined; callers pass 0.
		/// </summary>
		public static MemoryStream GetLCCStream(string argPackagePath, string argProfileName, uint argFlags = 0u)
		{
			return ReadEntry(argPackagePath, c_lccFolder + ProfileName(argProfileName, ".lcc"));
		}

		public static bool UpdateIccInPackage(string argPackagePath, byte[] argProfileData, string argProfileName)
		{
			return WriteEntry(argPackagePath, c_iccFolder + ProfileName(argProfileName, ".icc"), argProfileData);
		}

		/// <summary>
		/// Stores the profile file's content in the package under the name.
		/// </summary>
		public static bool UpdateLccInPackage(string argPackagePath, string argProfileFilePath, string argProfileName)
		{
			return WriteEntry(argPackagePath, c_lccFolder + ProfileName(argProfileName, ".lcc"), File.ReadAllBytes(argProfileFilePath));
		}

		public static bool RemoveICCFileFromPackage(string argPackagePath, string argProfileName)
		{
			return RemoveEntry(argPackagePath, c_iccFolder + ProfileName(argProfileName, ".icc"));
		}

		public static bool RemoveLCCFileFromPackage(string argPackagePath, string argProfileName)
		{
			return RemoveEntry(argPackagePath, c_lccFolder + ProfileName(argProfileName, ".lcc"));
		}

		public static bool HasStrayHairMapInPackage(string argPackagePath)
		{
			try
			{
				using (ZipArchive archive = ZipFile.OpenRead(argPackagePath))
				{
					return archive.GetEntry(c_strayHairMapEntry) != null;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Writes the package's stray hair map over the destination file; false when the package has
		/// none or cannot be read.
		/// </summary>
		public static bool ExtractStrayHairMapFromPackage(string argPackagePath, string argDestinationPath)
		{
			MemoryStream map = ReadEntry(argPackagePath, c_strayHairMapEntry);
			if (map == null)
			{
				return false;
			}

			File.WriteAllBytes(argDestinationPath, map.ToArray());
			return true;
		}

		public static bool UpdateStrayHairMapInPackage(string argPackagePath, string argMapFilePath)
		{
			return WriteEntry(argPackagePath, c_strayHairMapEntry, File.ReadAllBytes(argMapFilePath));
		}

		private static ZipArchiveEntry GetRawEntry(ZipArchive argArchive)
		{
			return argArchive.Entries.FirstOrDefault(argEntry => argEntry.FullName.IndexOf('/') < 0 && argEntry.Name.Length > 0);
		}

		private static string ProfileName(string argName, string argExtension)
		{
			return argName != null && argName.EndsWith(argExtension, StringComparison.OrdinalIgnoreCase)
				? argName.Substring(0, argName.Length - argExtension.Length)
				: argName;
		}

		private static MemoryStream ReadEntry(string argPackagePath, string argEntryName)
		{
			if (!File.Exists(argPackagePath))
			{
				return null;
			}

			using (ZipArchive archive = ZipFile.OpenRead(argPackagePath))
			{
				ZipArchiveEntry entry = archive.GetEntry(argEntryName);
				if (entry == null)
				{
					return null;
				}

				var result = new MemoryStream();
				using (Stream data = entry.Open())
				{
					data.CopyTo(result);
				}

				result.Position = 0;
				return result;
			}
		}

		private static bool WriteEntry(string argPackagePath, string argEntryName, byte[] argData)
		{
			if (!File.Exists(argPackagePath))
			{
				return false;
			}

			using (ZipArchive archive = ZipFile.Open(argPackagePath, ZipArchiveMode.Update))
			{
				archive.GetEntry(argEntryName)?.Delete();
				using (Stream data = archive.CreateEntry(argEntryName).Open())
				{
					data.Write(argData, 0, argData.Length);
				}
			}

			return true;
		}

		private static bool RemoveEntry(string argPackagePath, string argEntryName)
		{
			if (!File.Exists(argPackagePath))
			{
				return false;
			}

			using (ZipArchive archive = ZipFile.Open(argPackagePath, ZipArchiveMode.Update))
			{
				ZipArchiveEntry entry = archive.GetEntry(argEntryName);
				if (entry == null)
				{
					return false;
				}

				entry.Delete();
				return true;
			}
		}
	}
}
