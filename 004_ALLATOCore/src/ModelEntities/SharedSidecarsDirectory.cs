using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using ALLATO.Core.ModelEntities.Persistency;

namespace ALLATO.Core.ModelEntities
{
	/// <summary>
	/// The catalog's shared ICC and LCC profiles: one file per distinct profile content in the
	/// catalog's sidecar folder, registered in the document's side car table. A profile's id is the
	/// hash of its bytes; the same bytes registered twice give the same id.
	/// </summary>
	internal class SharedSidecarsDirectory
	{
		/// <summary>
		/// Where a registered profile lives, and the name it is shown under.
		/// </summary>
		public sealed class SideCarDetails
		{
			public SideCarDetails(string argFile, string argDisplayName)
			{
				File = argFile;
				DisplayName = argDisplayName;
			}

			public string File { get; }

			public string DisplayName { get; }
		}

		private readonly object m_lock = new object();
		private readonly string m_directory;
		private readonly ISideCarStore m_store;
		private readonly List<SideCarEntry> m_entries;

		public SharedSidecarsDirectory(string argDirectory, ISideCarStore argStore)
		{
			m_directory = argDirectory;
			m_store = argStore;
			m_entries = argStore.GetSidecars().ToList();
		}

		public string Directory => m_directory;

		/// <summary>
		/// Registers the profile bytes under the display name and returns the profile's id.
		/// </summary>
		public string RegisterSidecarDisplayName(byte[] argBuffer, SideCarEntry.SideCarType argType, string argDisplayName)
		{
			string hash = Hash(argBuffer);
			lock (m_lock)
			{
				var entry = m_entries.FirstOrDefault(e => e.Type == argType && e.Hash == hash);
				if (entry == null)
				{
					entry = m_store.InsertSideCar(hash, hash, argDisplayName, argType);
					m_entries.Add(entry);
				}
				return entry.FileName;
			}
		}

		/// <summary>
		/// The file and display name of a registered id (with or without its file extension), or
		/// null for an id that is not registered.
		/// </summary>
		public SideCarDetails GetSideCarDetails(string argId, SideCarEntry.SideCarType argType)
		{
			var entry = SideCarEntryFromFileName(argId, argType);
			return entry == null ? null : new SideCarDetails(FilePath(entry), entry.DisplayName);
		}

		public SideCarEntry SideCarEntryFromFileName(string argFileName, SideCarEntry.SideCarType argType)
		{
			if (string.IsNullOrWhiteSpace(argFileName))
			{
				return null;
			}

			string name = Path.GetFileNameWithoutExtension(argFileName);
			lock (m_lock)
			{
				return m_entries.FirstOrDefault(e => e.Type == argType && string.Equals(e.FileName, name, StringComparison.OrdinalIgnoreCase));
			}
		}

		/// <summary>
		/// Writes the bytes of a profile that was registered before (by its content) to its file,
		/// unless the file is there already.
		/// </summary>
		public void WriteAlreadyRegisteredSideCar(byte[] argBuffer, SideCarEntry.SideCarType argType, string argDisplayName)
		{
			string hash = Hash(argBuffer);
			SideCarEntry entry;
			lock (m_lock)
			{
				entry = m_entries.FirstOrDefault(e => e.Type == argType && e.Hash == hash);
			}

			if (entry == null)
			{
				throw new InvalidOperationException("The side car " + argDisplayName + " was not registered.");
			}

			string file = FilePath(entry);
			if (!System.IO.File.Exists(file))
			{
				System.IO.Directory.CreateDirectory(Path.GetDirectoryName(file));
				System.IO.File.WriteAllBytes(file, argBuffer);
			}
		}

		private string FilePath(SideCarEntry argEntry)
		{
			string extension = argEntry.Type == SideCarEntry.SideCarType.ICC ? ".icm" : ".lcc";
			return Path.Combine(m_directory, argEntry.Type.ToString(), argEntry.FileName + extension);
		}

		private static string Hash(byte[] argBuffer)
		{
			using (var md5 = MD5.Create())
			{
				return BitConverter.ToString(md5.ComputeHash(argBuffer ?? new byte[0])).Replace("-", string.Empty);
			}
		}
	}
}
