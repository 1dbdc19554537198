// Stand-in for the database engine inside the native DataCore library: one open document, session or
// keyword library database, worked on with SQLite. The schema it creates ships with the main code
// (004_ALLATOCore/src/ALLATO/Core/Database/Schema/*.sql, embedded in ALLATO.dll).
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GARTARO.DataCore.Implementation.Sqlite
{
	internal sealed class DataCoreEngine : IDisposable
	{
		/// <summary>
		/// The version this engine writes; older files need a migration, newer ones are not supported.
		/// </summary>
		public const int CurrentVersion = 1000;

		private const long KeywordEntity = 32;

		private readonly SQLiteConnection m_connection;

		private readonly bool m_readonly;

		private readonly Action<string, double, EnumProgressSource> m_progress;

		private readonly long m_version;

		private readonly EnumDatabaseType m_type;

		public sealed class VersionRecord
		{
			public VersionRecord(string author, string compatibility, string format)
			{
				this.Author = author;
				this.Compatibility = compatibility;
				this.Format = format;
			}

			public string Author { get; }

			public string Compatibility { get; }

			public string Format { get; }
		}

		public sealed class PathRecord
		{
			public string WinRoot;
			public string MacRoot;
			public string RelativePath;
			public bool IsRelative;
			public string Volume;
			public string WinAttribute;
		}

		public sealed class ImageRecord
		{
			public string FileName;
			public PathRecord Location;
		}

		public sealed class CollectionRecord
		{
			public NativeModule.SessionCollectionKind Kind;
			public string Name;
			public PathRecord Location;
			public string Search;
			public string Filter;
			public string Smart;
			public bool Valid;
			public List<ImageRecord> Images = new List<ImageRecord>();
		}

		public sealed class SessionRecord
		{
			public List<CollectionRecord> Collections = new List<CollectionRecord>();
			public PathRecord Capture;
			public PathRecord Output;
			public PathRecord Selects;
			public PathRecord Trash;
		}

		public sealed class KeywordLibraryRecord
		{
			public string Name;
			public string UUID;
			public List<string> Keywords;
		}

		private DataCoreEngine(string path, bool @readonly, Action<string, double, EnumProgressSource> progress)
		{
			this.m_readonly = @readonly;
			this.m_progress = progress;
			this.m_connection = Connect(path, @readonly);
			try
			{
				using (SQLiteCommand command = new SQLiteCommand("SELECT ZVERSION, ZDOCUMENTTYPE FROM ZVERSIONINFO JOIN ZDOCUMENTCONTENT ORDER BY ZVERSIONINFO.ROWID DESC LIMIT 1", this.m_connection))
				using (SQLiteDataReader reader = command.ExecuteReader())
				{
					if (!reader.Read())
					{
						throw Error(EnumDataCoreError.kDataCoreError_DocumentTypeInvalid, path);
					}
					this.m_version = Convert.ToInt64(reader[0]);
					this.m_type = (EnumDatabaseType)Convert.ToInt32(reader[1]);
				}
			}
			catch (SQLiteException e)
			{
				this.m_connection.Dispose();
				throw Error(EnumDataCoreError.kDataCoreError_CouldNotConnectToDatabase, path + ": " + e.Message);
			}
			catch
			{
				this.m_connection.Dispose();
				throw;
			}
		}

		public static DataCoreException Error(EnumDataCoreError number, string detail)
		{
			return new DataCoreException(EnumErrorType.kErrorType_DataCore, (uint)number, number.ToString(), detail);
		}

		private static SQLiteConnection Connect(string path, bool @readonly)
		{
			SQLiteConnection connection = new SQLiteConnection("Data Source=" + path + ";FailIfMissing=True" + (@readonly ? ";Read Only=True" : string.Empty));
			connection.Open();
			return connection;
		}

		private static string Schema(EnumDatabaseType type)
		{
			string name = type == EnumDatabaseType.DatabaseTypeKeywordLibrary ? "KeywordLibrary.sql" : "Document.sql";
			using (Stream stream = typeof(DataCoreEngine).Assembly.GetManifestResourceStream("ALLATO.Core.Database.Schema." + name))
			using (StreamReader reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		private int Execute(string sql, params object[] values)
		{
			using (SQLiteCommand command = new SQLiteCommand(sql, this.m_connection))
			{
				for (int i = 0; i < values.Length; i++)
				{
					command.Parameters.AddWithValue("@p" + i, values[i]);
				}
				return command.ExecuteNonQuery();
			}
		}

		private object Scalar(string sql, params object[] values)
		{
			using (SQLiteCommand command = new SQLiteCommand(sql, this.m_connection))
			{
				for (int i = 0; i < values.Length; i++)
				{
					command.Parameters.AddWithValue("@p" + i, values[i]);
				}
				return command.ExecuteScalar();
			}
		}

		#region Documents

		public static bool Create(string path, EnumDatabaseType type, string uuid, VersionRecord version)
		{
			if (File.Exists(path))
			{
				throw Error(EnumDataCoreError.kDataCoreError_DocumentAlreadyExists, path);
			}
			if (type == EnumDatabaseType.DatabaseTypeUnknown || !Enum.IsDefined(typeof(EnumDatabaseType), type))
			{
				throw Error(EnumDataCoreError.kDataCoreError_DocumentTypeInvalid, path);
			}
			try
			{
				using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + path))
				{
					connection.Open();
					using (SQLiteTransaction transaction = connection.BeginTransaction())
					{
						using (SQLiteCommand command = new SQLiteCommand(Schema(type), connection, transaction))
						{
							command.ExecuteNonQuery();
						}
						using (SQLiteCommand command = new SQLiteCommand("INSERT INTO ZDOCUMENTCONTENT (Z_ENT, Z_OPT, ZDOCUMENTTYPE, ZUUID) VALUES (1, 1, @type, @uuid)", connection, transaction))
						{
							command.Parameters.AddWithValue("@type", (int)type);
							command.Parameters.AddWithValue("@uuid", uuid);
							command.ExecuteNonQuery();
						}
						if (type == EnumDatabaseType.DatabaseTypeKeywordLibrary)
						{
							using (SQLiteCommand command = new SQLiteCommand("UPDATE ZDOCUMENTCONTENT SET ZNAME = @name", connection, transaction))
							{
								command.Parameters.AddWithValue("@name", Path.GetFileNameWithoutExtension(path));
								command.ExecuteNonQuery();
							}
						}
						InsertVersion(connection, version);
						transaction.Commit();
					}
				}
				return true;
			}
			catch (SQLiteException e)
			{
				SQLiteConnection.ClearAllPools();
				File.Delete(path);
				throw Error(EnumDataCoreError.kDataCoreError_DocumentDocumentSqlCreation, e.Message);
			}
		}

		private static void InsertVersion(SQLiteConnection connection, VersionRecord version)
		{
			using (SQLiteCommand command = new SQLiteCommand("INSERT INTO ZVERSIONINFO (Z_ENT, Z_OPT, ZVERSION, ZAUTHOR, ZCOMPATIBILITY, ZCOMPATIBLEVERSION, ZFORMAT, ZDATE) VALUES (2, 1, @version, @author, @compatibility, @version, @format, @date)", connection))
			{
				command.Parameters.AddWithValue("@version", CurrentVersion);
				command.Parameters.AddWithValue("@author", version.Author);
				command.Parameters.AddWithValue("@compatibility", version.Compatibility);
				command.Parameters.AddWithValue("@format", version.Format);
				command.Parameters.AddWithValue("@date", DateTime.UtcNow);
				command.ExecuteNonQuery();
			}
		}

		public static DataCoreEngine Open(string path, bool @readonly, Action<string, double, EnumProgressSource> progress)
		{
			if (!File.Exists(path))
			{
				throw Error(EnumDataCoreError.kDataCoreError_DocumentDoesNotExist, path);
			}
			progress("Opening " + Path.GetFileName(path), 0, EnumProgressSource.Loader);
			DataCoreEngine engine = new DataCoreEngine(path, @readonly, progress);
			progress("Opened " + Path.GetFileName(path), 100, EnumProgressSource.Loader);
			return engine;
		}

		public static bool CreateTemplate(string documentPath, string templatePath)
		{
			using (DataCoreEngine document = Open(documentPath, true, (message, progress, source) => { }))
			{
				document.Execute("VACUUM INTO @p0", templatePath);
			}
			using (DataCoreEngine template = Open(templatePath, false, (message, progress, source) => { }))
			{
				foreach (string table in new[] { "ZIMAGE", "ZSIDECAR", "ZSTACK", "ZSTACKIMAGELINK", "ZIMAGEINCOLLECTIONPROPERTIES", "ZVARIANT", "ZVARIANTMETADATA", "ZVARIANTLAYER", "ZVARIANTKEYWORDS" })
				{
					template.Execute("DELETE FROM " + table);
				}
			}
			return true;
		}

		/// <summary>
		/// The version gate of every check and mend: older files need a migration first, newer ones cannot be read.
		/// </summary>
		private void CheckVersion()
		{
			if (this.m_version > CurrentVersion)
			{
				throw Error(EnumDataCoreError.kDataCoreError_DatabaseVersionIsNotSupported, "version " + this.m_version);
			}
			if (this.m_version < CurrentVersion)
			{
				throw Error(EnumDataCoreError.kDataCoreError_DatabaseNeedsMigration, "version " + this.m_version);
			}
		}

		private void CheckWritable()
		{
			if (this.m_readonly)
			{
				throw Error(EnumDataCoreError.kDataCoreError_DatabaseIsReadOnly, this.m_connection.FileName);
			}
		}

		private IEnumerable<string> MissingTables()
		{
			HashSet<string> tables = new HashSet<string>();
			using (SQLiteCommand command = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", this.m_connection))
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					tables.Add(reader.GetString(0));
				}
			}
			return Regex.Matches(Schema(this.m_type), @"CREATE TABLE (\w+)").Cast<Match>()
				.Select(m => m.Groups[1].Value).Where(t => !tables.Contains(t)).ToList();
		}

		public bool Check(EnumCheckStages stages)
		{
			this.CheckVersion();
			this.m_progress("Checking database", 0, EnumProgressSource.Checker);
			bool ok = true;
			if ((stages & EnumCheckStages.kCheckStage_Integrity) != 0)
			{
				string pragma = stages == EnumCheckStages.kCheckStage_Integrity ? "PRAGMA quick_check" : "PRAGMA integrity_check";
				ok &= (string)this.Scalar(pragma) == "ok";
			}
			this.m_progress("Checking database", 50, EnumProgressSource.Checker);
			if ((stages & EnumCheckStages.kCheckStage_Structure) != 0)
			{
				ok &= !this.MissingTables().Any();
			}
			if (ok && (stages & EnumCheckStages.kCheckStage_Content) != 0)
			{
				ok &= Convert.ToInt64(this.Scalar("SELECT COUNT(*) FROM ZDOCUMENTCONTENT")) == 1;
			}
			this.m_progress("Checking database", 100, EnumProgressSource.Checker);
			return ok;
		}

		/// <summary>
		/// Rebuilds the indexes, makes the tables that are missing and rewrites the file, then checks it again.
		/// </summary>
		public bool Fix()
		{
			if (this.m_readonly)
			{
				throw Error(EnumDataCoreError.kDataCoreError_CannotFixDatabaseIsReadOnly, this.m_connection.FileName);
			}
			this.CheckVersion();
			this.m_progress("Repairing database", 0, EnumProgressSource.Fixer);
			string schema = Schema(this.m_type);
			foreach (string table in this.MissingTables())
			{
				this.Execute(Regex.Match(schema, @"CREATE TABLE " + table + @" \([^;]*\);").Value);
			}
			this.Execute("REINDEX");
			this.Execute("VACUUM");
			this.m_progress("Repairing database", 100, EnumProgressSource.Fixer);
			return this.Check(EnumCheckStages.kCheckStage_Integrity | EnumCheckStages.kCheckStage_Structure | EnumCheckStages.kCheckStage_Content);
		}

		/// <summary>
		/// This engine knows one schema version: a file of that version gets the new version record; older
		/// files have no migration here.
		/// </summary>
		public bool Migrate(VersionRecord version)
		{
			this.CheckWritable();
			if (this.m_version > CurrentVersion)
			{
				throw Error(EnumDataCoreError.kDataCoreError_DatabaseVersionIsNotSupported, "version " + this.m_version);
			}
			if (this.m_version < CurrentVersion)
			{
				throw Error(EnumDataCoreError.kDataCoreError_DatabaseCannotBeMigratedVersionNotSupported, "version " + this.m_version);
			}
			this.m_progress("Migrating database", 100, EnumProgressSource.Migrator);
			return this.UpdateVersionInfo(version);
		}

		public bool UpdateVersionInfo(VersionRecord version)
		{
			this.CheckWritable();
			InsertVersion(this.m_connection, version);
			return true;
		}

		/// <summary>
		/// Copies the database to backupPath: the database itself is checked and optimized first when asked
		/// (PrimaryDatabase), then copied (DatabaseBackup), then the copy is checked (SecondaryDatabase).
		/// </summary>
		public bool Backup(string backupPath, bool checkIntegrity, bool optimize)
		{
			this.m_progress("Checking database", 0, EnumProgressSource.PrimaryDatabase);
			if (checkIntegrity && (string)this.Scalar("PRAGMA integrity_check") != "ok")
			{
				return false;
			}
			if (optimize && !this.m_readonly)
			{
				this.Execute("PRAGMA optimize");
			}
			this.m_progress("Checking database", 100, EnumProgressSource.PrimaryDatabase);
			this.m_progress("Copying database", 0, EnumProgressSource.DatabaseBackup);
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(backupPath)));
			if (File.Exists(backupPath))
			{
				File.Delete(backupPath);
			}
			this.Execute("VACUUM INTO @p0", backupPath);
			this.m_progress("Copying database", 100, EnumProgressSource.DatabaseBackup);
			this.m_progress("Checking backup", 0, EnumProgressSource.SecondaryDatabase);
			bool ok;
			using (SQLiteConnection copy = Connect(backupPath, true))
			using (SQLiteCommand command = new SQLiteCommand("PRAGMA quick_check", copy))
			{
				ok = (string)command.ExecuteScalar() == "ok";
			}
			this.m_progress("Checking backup", 100, EnumProgressSource.SecondaryDatabase);
			return ok;
		}

		#endregion

		#region Sessions

		private static PathRecord ReadPath(SQLiteDataReader reader, string prefix)
		{
			if (reader[prefix + "Z_PK"] is DBNull)
			{
				return null;
			}
			return new PathRecord
			{
				WinRoot = reader[prefix + "ZWINROOT"] as string,
				MacRoot = reader[prefix + "ZMACROOT"] as string,
				RelativePath = reader[prefix + "ZRELATIVEPATH"] as string,
				IsRelative = !(reader[prefix + "ZISRELATIVE"] is DBNull) && Convert.ToBoolean(reader[prefix + "ZISRELATIVE"]),
				Volume = reader[prefix + "ZVOLUME"] as string,
				WinAttribute = reader[prefix + "ZWINATTRIBUTE"] as string
			};
		}

		private PathRecord CollectionLocation(object collection)
		{
			if (collection is DBNull || collection == null)
			{
				return null;
			}
			using (SQLiteCommand command = new SQLiteCommand("SELECT P.* FROM ZCOLLECTION C JOIN ZPATHLOCATION P ON P.Z_PK = C.ZLOCATION WHERE C.Z_PK = @collection", this.m_connection))
			{
				command.Parameters.AddWithValue("@collection", collection);
				using (SQLiteDataReader reader = command.ExecuteReader())
				{
					return reader.Read() ? ReadPath(reader, string.Empty) : null;
				}
			}
		}

		/// <summary>
		/// The favourites (folder collections other than the standard locations), session folders, albums
		/// (with their images) and smart albums of a session, and its capture, output (process), selects and
		/// trash locations.
		/// </summary>
		public SessionRecord ReadSession()
		{
			if (this.m_type != EnumDatabaseType.DatabaseTypeSession)
			{
				throw Error(EnumDataCoreError.kDataCoreError_DocumentTypeInvalid, this.m_connection.FileName);
			}
			SessionRecord session = new SessionRecord();
			HashSet<long> standard = new HashSet<long>();
			using (SQLiteCommand command = new SQLiteCommand("SELECT ZCAPTURECOLLECTION, ZPROCESSCOLLECTION, ZSELECTSCOLLECTION, ZTRASHCOLLECTION FROM ZCOLLECTION WHERE ZCAPTURECOLLECTION IS NOT NULL LIMIT 1", this.m_connection))
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				if (reader.Read())
				{
					for (int i = 0; i < 4; i++)
					{
						if (!(reader[i] is DBNull))
						{
							standard.Add(Convert.ToInt64(reader[i]));
						}
					}
					session.Capture = this.CollectionLocation(reader[0]);
					session.Output = this.CollectionLocation(reader[1]);
					session.Selects = this.CollectionLocation(reader[2]);
					session.Trash = this.CollectionLocation(reader[3]);
				}
			}
			List<KeyValuePair<long, CollectionRecord>> collections = new List<KeyValuePair<long, CollectionRecord>>();
			using (SQLiteCommand command = new SQLiteCommand(
				@"SELECT C.Z_PK AS CPK, E.Z_NAME, C.ZNAME, C.ZSEARCHCRITERIA, C.ZFILTERCRITERIA, C.ZSMARTCRITERIA, P.*
				  FROM ZCOLLECTION C JOIN Z_PRIMARYKEY E ON E.Z_ENT = C.Z_ENT LEFT JOIN ZPATHLOCATION P ON P.Z_PK = C.ZLOCATION
				  WHERE E.Z_NAME IN ('FolderCollection', 'SessionFolderCollection', 'AlbumCollection', 'SmartCollection') ORDER BY C.ZINDEX, C.Z_PK", this.m_connection))
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					long pk = Convert.ToInt64(reader["CPK"]);
					string entity = (string)reader["Z_NAME"];
					if (standard.Contains(pk))
					{
						continue;
					}
					CollectionRecord record = new CollectionRecord
					{
						Kind = entity == "AlbumCollection" ? NativeModule.SessionCollectionKind.Album
							: entity == "SmartCollection" ? NativeModule.SessionCollectionKind.SmartAlbum
							: entity == "SessionFolderCollection" ? NativeModule.SessionCollectionKind.Folder
						: NativeModule.SessionCollectionKind.Favorite,
						Name = reader["ZNAME"] as string,
						Location = ReadPath(reader, string.Empty),
						Search = reader["ZSEARCHCRITERIA"] as string,
						Filter = reader["ZFILTERCRITERIA"] as string,
						Smart = reader["ZSMARTCRITERIA"] as string
					};
					record.Valid = entity.EndsWith("FolderCollection") ? record.Location != null : !string.IsNullOrEmpty(record.Name);
					collections.Add(new KeyValuePair<long, CollectionRecord>(pk, record));
				}
			}
			foreach (KeyValuePair<long, CollectionRecord> collection in collections.Where(c => c.Value.Kind == NativeModule.SessionCollectionKind.Album))
			{
				using (SQLiteCommand command = new SQLiteCommand(
					@"SELECT I.ZIMAGEFILENAME, P.* FROM ZSTACK S JOIN ZSTACKIMAGELINK L ON L.ZSTACK = S.Z_PK JOIN ZIMAGE I ON I.Z_PK = L.ZIMAGE
					  LEFT JOIN ZPATHLOCATION P ON P.Z_PK = I.ZIMAGELOCATION WHERE S.ZCOLLECTION = @collection ORDER BY S.ZSORTORDER, I.Z_PK", this.m_connection))
				{
					command.Parameters.AddWithValue("@collection", collection.Key);
					using (SQLiteDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							collection.Value.Images.Add(new ImageRecord { FileName = reader["ZIMAGEFILENAME"] as string, Location = ReadPath(reader, string.Empty) });
						}
					}
				}
			}
			session.Collections.AddRange(collections.Select(c => c.Value));
			return session;
		}

		#endregion

		#region Keyword libraries

		private List<string> ReadKeywordPaths()
		{
			Dictionary<long, KeyValuePair<string, long>> rows = new Dictionary<long, KeyValuePair<string, long>>();
			using (SQLiteCommand command = new SQLiteCommand("SELECT Z_PK, ZNAME, ZPARENT FROM ZKEYWORDS ORDER BY Z_PK", this.m_connection))
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					rows[Convert.ToInt64(reader[0])] = new KeyValuePair<string, long>((string)reader[1], reader[2] is DBNull ? 0 : Convert.ToInt64(reader[2]));
				}
			}
			return rows.Keys.Select(pk =>
			{
				List<string> levels = new List<string>();
				for (long at = pk; rows.ContainsKey(at) && levels.Count <= rows.Count; at = rows[at].Value)
				{
					levels.Insert(0, rows[at].Key);
				}
				return string.Join("|", levels);
			}).ToList();
		}

		public static KeywordLibraryRecord ReadKeywordLibrary(string path, bool isDocumentLibrary)
		{
			using (DataCoreEngine library = Open(path, true, (message, progress, source) => { }))
			{
				string name = library.m_type == EnumDatabaseType.DatabaseTypeKeywordLibrary ? library.Scalar("SELECT ZNAME FROM ZDOCUMENTCONTENT") as string : null;
				return new KeywordLibraryRecord
				{
					Name = name ?? Path.GetFileNameWithoutExtension(path),
					UUID = (string)library.Scalar("SELECT ZUUID FROM ZDOCUMENTCONTENT"),
					Keywords = library.ReadKeywordPaths()
				};
			}
		}

		/// <summary>
		/// Replaces the keyword tree of the library by the given paths.
		/// </summary>
		public bool WriteKeywords(List<string> keywords)
		{
			this.CheckWritable();
			using (SQLiteTransaction transaction = this.m_connection.BeginTransaction())
			{
				this.Execute("DELETE FROM ZKEYWORDS");
				Dictionary<string, long> ids = new Dictionary<string, long>();
				foreach (string keyword in keywords)
				{
					string[] levels = keyword.Split('|');
					long parent = 0;
					for (int i = 0; i < levels.Length; i++)
					{
						string path = string.Join("|", levels, 0, i + 1);
						if (!ids.TryGetValue(path, out long id))
						{
							this.Execute("INSERT INTO ZKEYWORDS (Z_ENT, Z_OPT, ZNAME, ZPARENT) VALUES (@p0, 1, @p1, @p2)", KeywordEntity, levels[i], parent);
							id = this.m_connection.LastInsertRowId;
							ids[path] = id;
						}
						parent = id;
					}
				}
				transaction.Commit();
			}
			return true;
		}

		/// <summary>
		/// Adds the keywords of the file to the list; true when any was new.
		/// </summary>
		public static bool ImportKeywords(string path, EnumKeywordLibraryImporterType type, List<string> keywords)
		{
			IEnumerable<string> imported;
			if (type == EnumKeywordLibraryImporterType.BriviVel)
			{
				imported = ReadKeywordLibrary(path, false).Keywords;
			}
			else
			{
				imported = ReadIndentedKeywords(path, type == EnumKeywordLibraryImporterType.Lightroom);
			}
			bool added = false;
			foreach (string keyword in imported.ToList())
			{
				if (!keywords.Contains(keyword))
				{
					keywords.Add(keyword);
					added = true;
				}
			}
			return added;
		}

		/// <summary>
		/// Reads a keyword text file: one keyword a line, each child indented by one tab more than its parent.
		/// Lightroom files also hold synonyms in braces (skipped) and categories in brackets (taken by name).
		/// </summary>
		private static List<string> ReadIndentedKeywords(string path, bool lightroom)
		{
			List<string> keywords = new List<string>();
			List<string> parents = new List<string>();
			string[] lines = File.ReadAllLines(path, Encoding.UTF8);
			for (int number = 1; number <= lines.Length; number++)
			{
				string line = lines[number - 1];
				if (line.Trim().Length == 0)
				{
					continue;
				}
				int depth = line.Length - line.TrimStart('\t').Length;
				string value = line.Trim();
				if (lightroom && value.StartsWith("{"))
				{
					continue;
				}
				if (depth > parents.Count)
				{
					throw Error(EnumDataCoreError.kDataCoreError_KeywordLibraryImporterInvalidIndentation, path + ", line " + number);
				}
				if (lightroom && value.StartsWith("[") && value.EndsWith("]"))
				{
					value = value.Substring(1, value.Length - 2);
				}
				if (value.IndexOf('|') >= 0 || value.Length == 0)
				{
					throw Error(EnumDataCoreError.kDataCoreError_KeywordLibraryImporterInvalidCharacter, path + ", line " + number);
				}
				parents.RemoveRange(depth, parents.Count - depth);
				parents.Add(value);
				string keyword = string.Join("|", parents);
				if (!keywords.Contains(keyword))
				{
					keywords.Add(keyword);
				}
			}
			return keywords;
		}

		#endregion

		public void Dispose()
		{
			this.m_connection.Dispose();
		}
	}
}
