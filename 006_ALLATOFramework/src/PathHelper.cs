using System;
using System.IO;
using System.Linq;

namespace ALLATO.Framework
{
	/// <summary>File system path helpers; paths compare as on Windows, ignoring case and trailing separators.</summary>
	public static class PathHelper
	{
		private static readonly char[] s_separators = { '\\', '/' };

		public class PathInfo
		{
			public string[] Directories { get; set; }
			public string FileNameWithExtension { get; set; }
			public string FullPath => Path.Combine(Directories.Concat(new[] { FileNameWithExtension ?? string.Empty }).ToArray());
		}

		public static bool PathEquals(this string argPath1, string argPath2)
		{
			if (argPath1 == null || argPath2 == null)
			{
				return argPath1 == argPath2;
			}

			return string.Equals(Normalize(argPath1), Normalize(argPath2), StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsEqualOrDescendantPath(this string argParentPath, string argPath)
		{
			if (argParentPath == null || argPath == null)
			{
				return false;
			}

			var parent = Normalize(argParentPath);
			var path = Normalize(argPath);
			return string.Equals(parent, path, StringComparison.OrdinalIgnoreCase)
				|| (path.StartsWith(parent, StringComparison.OrdinalIgnoreCase)
					&& (s_separators.Contains(parent[parent.Length - 1]) || s_separators.Contains(path[parent.Length])));
		}

		/// <summary>The path itself when nothing exists there, else the first free "name (n).ext" beside it.</summary>
		public static string FindFreeFilename(string argPath)
		{
			var directory = Path.GetDirectoryName(argPath) ?? string.Empty;
			var name = Path.GetFileNameWithoutExtension(argPath);
			var extension = Path.GetExtension(argPath);
			var candidate = argPath;
			for (var i = 1; File.Exists(candidate) || Directory.Exists(candidate); i++)
			{
				candidate = Path.Combine(directory, $"{name} ({i}){extension}");
			}

			return candidate;
		}

		public static bool TryDelete(string argPath)
		{
			try
			{
				File.Delete(argPath);
				return true;
			}
			catch (Exception ex)
			{
				Log.LogException(Log.TraceLevel.Warning, Log.TraceTag.FileSystem, ex, "Unable to delete " + argPath);
				return false;
			}
		}

		/// <summary>The characters Windows refuses in a path, on every platform.</summary>
		public static char[] GetInvalidPathChars() =>
			Path.GetInvalidPathChars().Concat(new[] { '"', '<', '>', '|', '*', '?' }).Distinct().ToArray();

		public static bool IsPathValid(string argPath)
		{
			if (string.IsNullOrWhiteSpace(argPath) || argPath.IndexOfAny(GetInvalidPathChars()) >= 0)
			{
				return false;
			}

			try
			{
				return Path.GetFullPath(argPath) != null;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>True for a path inside a folder's own cache and settings folder ("BriviVel").</summary>
		public static bool IsCacheSettingsFolder(string argPath) =>
			argPath != null && argPath.Split(s_separators).Any(part => string.Equals(part, "BriviVel", StringComparison.OrdinalIgnoreCase));

		/// <summary>The last part is the file name; with argPreserveLeadingSlash the first directory keeps leading separators (UNC paths).</summary>
		public static PathInfo SplitPath(string argPath, bool preserveLeadingSlash)
		{
			var parts = argPath.Split(s_separators, StringSplitOptions.RemoveEmptyEntries);
			var leading = argPath.Substring(0, argPath.Length - argPath.TrimStart(s_separators).Length);
			if (preserveLeadingSlash && leading.Length > 0 && parts.Length > 0)
			{
				parts[0] = leading + parts[0];
			}

			return new PathInfo
			{
				Directories = parts.Take(Math.Max(parts.Length - 1, 0)).ToArray(),
				FileNameWithExtension = parts.LastOrDefault() ?? string.Empty,
			};
		}

		private static string Normalize(string argPath)
		{
			var path = argPath;
			try
			{
				path = Path.GetFullPath(argPath);
			}
			catch (Exception)
			{
			}

			return path.Length > 1 ? path.TrimEnd(s_separators) : path;
		}
	}
}
