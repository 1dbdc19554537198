// Stand-in for the native DataCore database library behind the managed wrapper of 002_GARTARO
// (the NativeModule entry points of its mixed-mode code). Memory and strings are real unmanaged
// blocks; the library's objects are handles to managed state in DataCoreEngine, which does the
// database work with SQLite.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using GARTARO.DataCore;
using GARTARO.DataCore.Implementation.Sqlite;
using Structs = GARTARO.DataCore.Structs;
using StandardLayouts;

internal static unsafe class NativeModule
{
	public enum SessionCollectionKind
	{
		Favorite,
		Folder,
		SmartAlbum,
		Album
	}

	private static readonly sbyte* s_emptyString = (sbyte*)@new(1);

	private static readonly char* s_emptyWideString = (char*)@new(2);

	public static readonly char* BarcodeValueKeyText = WideText("BarcodeValue");

	public static readonly char* NextCaptureMetadataKeyText = WideText("NextCaptureMetadata");

	public static readonly char* NextCaptureKeywordsKeyText = WideText("NextCaptureKeywords");

	public static readonly char* NextCaptureBackupEnabledKeyText = WideText("NextCaptureBackupEnabled");

	public static readonly char* NextCaptureBackupDestinationKeyText = WideText("NextCaptureBackupDestination");

	public static readonly char* GuidesSettingsKeyText = WideText("GuidesSettings");

	#region Memory and strings

	public static void* @new(ulong size)
	{
		IntPtr block = Marshal.AllocHGlobal((IntPtr)(long)size);
		// Blocks come back zeroed here, unlike C++ operator new, which leaves new storage
		// uninitialized. This stub counts on the zeroing: SetString copies only the string's bytes
		// into a block one byte longer, so the trailing zero is the terminator, and a null path
		// leaves its PathLocation fields as null blocks.
		new Span<byte>((void*)block, (int)size).Clear();
		return (void*)block;
	}

	public static void delete(void* block, ulong size)
	{
		Marshal.FreeHGlobal((IntPtr)block);
	}

	private static char* WideText(string text)
	{
		return (char*)Marshal.StringToHGlobalUni(text);
	}

	/// <summary>
	/// A NativeBlock holds a pointer to null-terminated UTF-8 bytes and their count.
	/// </summary>
	public static sbyte* StringData(NativeBlock* block)
	{
		sbyte* data = *(sbyte**)block;
		return data != null ? data : s_emptyString;
	}

	public static ulong StringSize(NativeBlock* block)
	{
		return *((ulong*)block + 1);
	}

	public static char* WideStringData(NativeWideBlock* block)
	{
		char* data = *(char**)block;
		return data != null ? data : s_emptyWideString;
	}

	public static void AssignString(NativeBlock* target, NativeBlock* source)
	{
		SetString(target, Encoding.UTF8.GetBytes(new string(StringData(source), 0, (int)StringSize(source), Encoding.UTF8)));
	}

	public static void SetString(NativeBlock* target, string value)
	{
		SetString(target, Encoding.UTF8.GetBytes(value ?? string.Empty));
	}

	private static void SetString(NativeBlock* target, byte[] bytes)
	{
		FreeString(target);
		byte* data = (byte*)@new((ulong)bytes.Length + 1);
		Marshal.Copy(bytes, 0, (IntPtr)data, bytes.Length);
		*(byte**)target = data;
		*((ulong*)target + 1) = (ulong)bytes.Length;
	}

	public static void FreeString(NativeBlock* target)
	{
		byte* data = *(byte**)target;
		if (data != null)
		{
			Marshal.FreeHGlobal((IntPtr)data);
		}
		*(byte**)target = null;
		*((ulong*)target + 1) = 0;
	}

	private static string GetString(NativeBlock* block)
	{
		return new string(StringData(block), 0, (int)StringSize(block), Encoding.UTF8);
	}

	#endregion

	#region Handles of the library's objects

	private static void* NewHandle(object target)
	{
		void* handle = @new(8);
		*(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(target));
		return handle;
	}

	private static T Target<T>(void* handle)
	{
		return (T)GCHandle.FromIntPtr(*(IntPtr*)handle).Target;
	}

	private static void FreeHandle(void* handle)
	{
		object target = Target<object>(handle);
		GCHandle.FromIntPtr(*(IntPtr*)handle).Free();
		delete(handle, 8);
		(target as IDisposable)?.Dispose();
	}

	#endregion

	#region Version and creation info

	public static DatabaseVersionInfo* ConstructDatabaseVersionInfo(DatabaseVersionInfo* info, string author, string compatibility, string format)
	{
		SetString(&info->Author, author);
		SetString(&info->Compatibility, compatibility);
		SetString(&info->Format, format);
		return info;
	}

	public static void DestroyDatabaseVersionInfo(DatabaseVersionInfo* info)
	{
		FreeString(&info->Author);
		FreeString(&info->Compatibility);
		FreeString(&info->Format);
	}

	public static DatabaseCreationInfo* ConstructDatabaseCreationInfo(DatabaseCreationInfo* info, string path, string uuid, DatabaseVersionInfo* version)
	{
		SetString(&info->Path, path);
		SetString(&info->UUID, uuid);
		AssignString(&info->VersionInfo.Author, &version->Author);
		AssignString(&info->VersionInfo.Compatibility, &version->Compatibility);
		AssignString(&info->VersionInfo.Format, &version->Format);
		return info;
	}

	public static void DestroyDatabaseCreationInfo(DatabaseCreationInfo* info)
	{
		FreeString(&info->Path);
		FreeString(&info->UUID);
		DestroyDatabaseVersionInfo(&info->VersionInfo);
	}

	private static DataCoreEngine.VersionRecord Version(DatabaseVersionInfo* info)
	{
		return new DataCoreEngine.VersionRecord(GetString(&info->Author), GetString(&info->Compatibility), GetString(&info->Format));
	}

	#endregion

	#region Progress

	public static DataCoreNativeProgressHandler* ConstructProgressHandler(DataCoreNativeProgressHandler* handler, IDataCoreLibProgressEventHandler receiver)
	{
		*(IntPtr*)handler = GCHandle.ToIntPtr(GCHandle.Alloc(receiver));
		return handler;
	}

	public static void DestroyProgressHandler(DataCoreNativeProgressHandler* handler)
	{
		GCHandle.FromIntPtr(*(IntPtr*)handler).Free();
		*(IntPtr*)handler = IntPtr.Zero;
	}

	private static Action<string, double, EnumProgressSource> Progress(DataCoreNativeProgressHandler* handler)
	{
		if (handler == null || *(IntPtr*)handler == IntPtr.Zero)
		{
			return (message, progress, source) => { };
		}
		IDataCoreLibProgressEventHandler receiver = Target<IDataCoreLibProgressEventHandler>(handler);
		return receiver.OnProgress;
	}

	#endregion

	#region Databases

	public static bool CreateDatabase(DatabaseCreationInfo* info)
	{
		return DataCoreEngine.Create(GetString(&info->Path), (EnumDatabaseType)info->DatabaseType, GetString(&info->UUID), Version(&info->VersionInfo));
	}

	public static bool CreateTemplate(string documentPath, string templatePath)
	{
		return DataCoreEngine.CreateTemplate(documentPath, templatePath);
	}

	public static IBriviVelDatabase* OpenDatabase(string path, bool @readonly, DataCoreNativeProgressHandler* progress)
	{
		return (IBriviVelDatabase*)NewHandle(DataCoreEngine.Open(path, @readonly, Progress(progress)));
	}

	public static void CloseDatabase(IBriviVelDatabase* database)
	{
		FreeHandle(database);
	}

	public static bool DatabaseUpdateVersionInfo(IBriviVelDatabase* database, DatabaseVersionInfo* version)
	{
		return Target<DataCoreEngine>(database).UpdateVersionInfo(Version(version));
	}

	public static bool DatabaseFix(IBriviVelDatabase* database)
	{
		return Target<DataCoreEngine>(database).Fix();
	}

	public static bool DatabaseCheck(IBriviVelDatabase* database, EnumCheckStages stages)
	{
		return Target<DataCoreEngine>(database).Check(stages);
	}

	public static bool DatabaseMigrate(IBriviVelDatabase* database, DatabaseVersionInfo* version, Dictionary<string, float> aspectRatios)
	{
		return Target<DataCoreEngine>(database).Migrate(Version(version));
	}

	public static bool DatabaseBackup(IBriviVelDatabase* database, string backupPath, bool checkIntegrity, bool optimize)
	{
		return Target<DataCoreEngine>(database).Backup(backupPath, checkIntegrity, optimize);
	}

	#endregion

	#region Session reading

	/// <summary>
	/// What a session reader hands out: the collections as native structures, and every block it allocated.
	/// </summary>
	private sealed class SessionReaderData : IDisposable
	{
		public readonly List<IntPtr>[] Collections = { new List<IntPtr>(), new List<IntPtr>(), new List<IntPtr>(), new List<IntPtr>() };

		public Structs.SessionDestinations* Destinations;

		public readonly List<IntPtr> Strings = new List<IntPtr>();

		public readonly List<IntPtr> Blocks = new List<IntPtr>();

		public void* Allocate(int size)
		{
			void* block = @new((ulong)size);
			this.Blocks.Add((IntPtr)block);
			return block;
		}

		public void Set(NativeBlock* target, string value)
		{
			SetString(target, value);
			this.Strings.Add((IntPtr)target);
		}

		public void Set(Structs.PathLocation* target, DataCoreEngine.PathRecord path)
		{
			if (path == null)
			{
				return;
			}
			this.Set(&target->WinRoot, path.WinRoot);
			this.Set(&target->MacRoot, path.MacRoot);
			this.Set(&target->RelativePath, path.RelativePath);
			this.Set(&target->Volume, path.Volume);
			this.Set(&target->WinAttribute, path.WinAttribute);
			target->IsRelative = path.IsRelative ? 1 : 0;
		}

		public void Dispose()
		{
			foreach (IntPtr block in this.Strings)
			{
				FreeString((NativeBlock*)block);
			}
			foreach (IntPtr block in this.Blocks)
			{
				Marshal.FreeHGlobal(block);
			}
			this.Strings.Clear();
			this.Blocks.Clear();
		}
	}

	public static IBriviVelDocument* OpenDocument(string path)
	{
		return (IBriviVelDocument*)NewHandle(DataCoreEngine.Open(path, true, (message, progress, source) => { }));
	}

	public static void CloseDocument(IBriviVelDocument* document)
	{
		FreeHandle(document);
	}

	public static IBriviVelSessionReader* CreateSessionReader(IBriviVelDocument* document)
	{
		DataCoreEngine.SessionRecord session = Target<DataCoreEngine>(document).ReadSession();
		SessionReaderData data = new SessionReaderData();
		foreach (DataCoreEngine.CollectionRecord record in session.Collections)
		{
			Structs.SessionAlbum* album = (Structs.SessionAlbum*)data.Allocate(sizeof(Structs.SessionAlbum));
			data.Set(&album->Collection.Name, record.Name);
			data.Set(&album->Collection.Location, record.Location);
			data.Set(&album->Collection.Settings.Criteria.Search, record.Search);
			data.Set(&album->Collection.Settings.Criteria.Filter, record.Filter);
			data.Set(&album->Collection.Settings.Criteria.Smart, record.Smart);
			album->Collection.Valid = record.Valid ? 1 : 0;
			album->ImageCount = record.Images.Count;
			album->Images = (Structs.SessionImage*)data.Allocate(sizeof(Structs.SessionImage) * Math.Max(1, record.Images.Count));
			for (int i = 0; i < record.Images.Count; i++)
			{
				data.Set(&album->Images[i].FileName, record.Images[i].FileName);
				data.Set(&album->Images[i].Location, record.Images[i].Location);
			}
			data.Collections[(int)record.Kind].Add((IntPtr)album);
		}
		data.Destinations = (Structs.SessionDestinations*)data.Allocate(sizeof(Structs.SessionDestinations));
		data.Set(&data.Destinations->Capture, session.Capture);
		data.Set(&data.Destinations->Output, session.Output);
		data.Set(&data.Destinations->Selects, session.Selects);
		data.Set(&data.Destinations->Trash, session.Trash);
		return (IBriviVelSessionReader*)NewHandle(data);
	}

	public static int SessionCollectionCount(IBriviVelSessionReader* reader, SessionCollectionKind kind)
	{
		return Target<SessionReaderData>(reader).Collections[(int)kind].Count;
	}

	/// <summary>
	/// Every collection is laid out as an album; the others read its leading Collection part.
	/// </summary>
	public static Structs.SessionAlbum* SessionCollectionAt(IBriviVelSessionReader* reader, SessionCollectionKind kind, int index)
	{
		return (Structs.SessionAlbum*)Target<SessionReaderData>(reader).Collections[(int)kind][index];
	}

	public static Structs.SessionDestinations* SessionDestinations(IBriviVelSessionReader* reader)
	{
		return Target<SessionReaderData>(reader).Destinations;
	}

	public static void DestroySessionReader(IBriviVelSessionReader* reader)
	{
		FreeHandle(reader);
	}

	#endregion

	#region Keyword libraries

	/// <summary>
	/// The keywords of a library in memory, with the strings handed out for them.
	/// </summary>
	private sealed class KeywordLibraryData : IDisposable
	{
		public DataCoreEngine.KeywordLibraryRecord Library;

		public NativeBlock* Name;

		public NativeBlock* UUID;

		public NativeBlock* Keywords;

		public int KeywordCount;

		public void SetKeywords(List<string> keywords)
		{
			this.Library.Keywords = new List<string>(keywords);
			this.FreeKeywords();
			this.KeywordCount = keywords.Count;
			this.Keywords = (NativeBlock*)@new((ulong)(sizeof(NativeBlock) * Math.Max(1, keywords.Count)));
			for (int i = 0; i < keywords.Count; i++)
			{
				SetString(this.Keywords + i, keywords[i]);
			}
		}

		private void FreeKeywords()
		{
			if (this.Keywords != null)
			{
				for (int i = 0; i < this.KeywordCount; i++)
				{
					FreeString(this.Keywords + i);
				}
				delete(this.Keywords, 0);
				this.Keywords = null;
			}
		}

		public void Dispose()
		{
			this.FreeKeywords();
			FreeString(this.Name);
			FreeString(this.UUID);
			delete(this.Name, 0);
			delete(this.UUID, 0);
		}
	}

	public static IBriviVelKeywordLibraryData* OpenKeywordLibraryData(string path, bool isDocumentLibrary)
	{
		KeywordLibraryData data = new KeywordLibraryData { Library = DataCoreEngine.ReadKeywordLibrary(path, isDocumentLibrary) };
		data.Name = (NativeBlock*)@new((ulong)sizeof(NativeBlock));
		data.UUID = (NativeBlock*)@new((ulong)sizeof(NativeBlock));
		SetString(data.Name, data.Library.Name);
		SetString(data.UUID, data.Library.UUID);
		data.SetKeywords(data.Library.Keywords);
		return (IBriviVelKeywordLibraryData*)NewHandle(data);
	}

	public static NativeBlock* KeywordLibraryName(IBriviVelKeywordLibraryData* data)
	{
		return Target<KeywordLibraryData>(data).Name;
	}

	public static NativeBlock* KeywordLibraryUUID(IBriviVelKeywordLibraryData* data)
	{
		return Target<KeywordLibraryData>(data).UUID;
	}

	public static int KeywordLibraryKeywordCount(IBriviVelKeywordLibraryData* data)
	{
		return Target<KeywordLibraryData>(data).KeywordCount;
	}

	public static NativeBlock* KeywordLibraryKeywordAt(IBriviVelKeywordLibraryData* data, int index)
	{
		return Target<KeywordLibraryData>(data).Keywords + index;
	}

	public static void KeywordLibrarySetKeywords(IBriviVelKeywordLibraryData* data, List<string> keywords)
	{
		Target<KeywordLibraryData>(data).SetKeywords(keywords);
	}

	public static bool KeywordLibraryImport(IBriviVelKeywordLibraryData* data, string path, EnumKeywordLibraryImporterType type)
	{
		KeywordLibraryData library = Target<KeywordLibraryData>(data);
		List<string> keywords = new List<string>(library.Library.Keywords);
		bool imported = DataCoreEngine.ImportKeywords(path, type, keywords);
		library.SetKeywords(keywords);
		return imported;
	}

	public static void CloseKeywordLibraryData(IBriviVelKeywordLibraryData* data)
	{
		FreeHandle(data);
	}

	public static IBriviVelKeywordLibrary* OpenKeywordLibrary(string path)
	{
		return (IBriviVelKeywordLibrary*)NewHandle(DataCoreEngine.Open(path, false, (message, progress, source) => { }));
	}

	public static void CloseKeywordLibrary(IBriviVelKeywordLibrary* library)
	{
		FreeHandle(library);
	}

	public static IBriviVelKeywordLibraryWriter* CreateKeywordLibraryWriter(IBriviVelKeywordLibrary* library)
	{
		void* writer = @new(8);
		*(IntPtr*)writer = (IntPtr)library;
		return (IBriviVelKeywordLibraryWriter*)writer;
	}

	public static bool KeywordLibraryWrite(IBriviVelKeywordLibraryWriter* writer, IBriviVelKeywordLibraryData* data)
	{
		DataCoreEngine database = Target<DataCoreEngine>((void*)*(IntPtr*)writer);
		return database.WriteKeywords(Target<KeywordLibraryData>(data).Library.Keywords);
	}

	public static void DestroyKeywordLibraryWriter(IBriviVelKeywordLibraryWriter* writer)
	{
		delete(writer, 8);
	}

	#endregion
}
