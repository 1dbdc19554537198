/*
 * Managed wrappers around a native DataCore library. Helper methods copy native character buffers
 * into .NET strings, and wrapper classes hold raw pointers to native database, creation-info,
 * version-info, session, keyword-library and writer objects, exposing their contents through
 * interface properties. Most wrappers share one dispose shape: the public Dispose() calls
 * Dispose(true), suppresses finalization and keeps the object alive, while the virtual
 * Dispose(bool) routes to a private release method. Derived classes release their own part inside
 * try and call the base in finally. Session collections, locations and criteria are filled by
 * Initialize methods from native structs, and the enums at the end carry the error, type and
 * progress codes these classes use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;
using StandardLayouts;

namespace vc.cppcli.modopts
{
    
    internal class ThisPointer
    {
    }
}
namespace GARTARO.DataCore
{
    /// <summary>
    /// Conversion helpers from the native buffers used by the wrappers into managed strings; each
    /// returns a new string, so the native buffer stays with its owner and may be freed afterwards.
    /// </summary>
    internal static class DataCoreNetHelpers
    {
        /// <summary>
        /// Reads UTF-16 units up to the first zero character; a buffer without a terminator would
        /// be read past its end.
        /// </summary>
        public static unsafe string ToString(char* szSrc)
        {
            return new string(szSrc);
        }

        /// <summary>
        /// Reads bytes up to the first zero byte, decoded by the runtime's default rule for sbyte
        /// pointers rather than an explicit encoding; UTF-8 data belongs in ToStringFromUTF8.
        /// </summary>
        public static unsafe string ToString(sbyte* szSrc)
        {
            return new string(szSrc);
        }

        /// <summary>
        /// NativeModule resolves where the wide native string keeps its characters, and that
        /// terminated buffer is then copied like a raw char pointer.
        /// </summary>
        public static unsafe string ToString(NativeWideBlock* szSrc)
        {
            return new string(NativeModule.WideStringData(szSrc));
        }

        /// <summary>
        /// Narrow counterpart of the wide overload: the character data is located first, then read
        /// up to its zero terminator.
        /// </summary>
        public static unsafe string ToString(NativeBlock* szSrc)
        {
            return new string(NativeModule.StringData(szSrc));
        }

        /// <summary>
        /// Unlike ToString(NativeBlock*), this reads an exact byte count and decodes it as UTF-8,
        /// so multi-byte characters survive and the text is not cut at the first zero byte. For
        /// example, a size of 5 over the bytes 68 C3 A9 6C 6F gives "hélo", four characters from
        /// five bytes.
        /// </summary>
        public static unsafe string ToStringFromUTF8(NativeBlock* szSrc)
        {
            // The native size is narrowed to int before use, so it must stay within int.MaxValue
            // for the count to be meaningful.
            int byteCount = (int)NativeModule.StringSize(szSrc);
            return new string(NativeModule.StringData(szSrc), 0, byteCount, System.Text.Encoding.UTF8);
        }
    }
    internal partial class BriviVelDatabaseVersionInfo : IBriviVelDatabaseVersionInfo
    {

        /// <summary>
        /// Native version-info object; it is set only through SetNativePtr, and
        /// ReleaseNativeVersionInfo is what disposal calls for it.
        /// </summary>
        private unsafe DatabaseVersionInfo* m_pDatabaseVersionInfo;

        public unsafe DatabaseVersionInfo* GetNativePtr()
        {
            return this.m_pDatabaseVersionInfo;
        }

        /// <summary>
        /// Overwrites the stored pointer without releasing the old one, so whatever it held must
        /// already be dealt with by the caller.
        /// </summary>
        public unsafe void SetNativePtr(DatabaseVersionInfo* db)
        {
            this.m_pDatabaseVersionInfo = db;
        }

        /// <summary>
        /// Both branches call ReleaseNativeVersionInfo, so the native object is handled the same
        /// way whether disposal is explicit or not.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseNativeVersionInfo();
            }
            else
            {
                this.ReleaseNativeVersionInfo();
            }
        }

        /// <summary>
        /// Releases native state, then suppresses finalization so the release is not repeated;
        /// KeepAlive keeps this object reachable until the release has run.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    internal partial class BriviVelDatabaseCreationInfo : IBriviVelDatabaseCreationInfo
    {

        /// <summary>
        /// Native creation info owned by this wrapper; it is null once DisposeOfDataCoreCreateInfo
        /// has run.
        /// </summary>
        private unsafe DatabaseCreationInfo* m_pDatabaseCreationInfo;

        /// <summary>
        /// Tears down the native contents, frees the raw block, then clears the field. The null
        /// check plus the reset turn a second disposal into a no-op instead of a double free.
        /// </summary>
        private unsafe void DisposeOfDataCoreCreateInfo()
        {
            DatabaseCreationInfo* ptr = this.m_pDatabaseCreationInfo;
            if (ptr != null)
            {
                NativeModule.DestroyDatabaseCreationInfo(ptr);
                // The block is freed only after its contents were destroyed, so the destroy step
                // works on live memory; the size passed here is 200 bytes.
                NativeModule.delete((void*)ptr, 200ul);
                this.m_pDatabaseCreationInfo = (DatabaseCreationInfo*)null;
            }
        }

        public unsafe DatabaseCreationInfo* GetNativePtr()
        {
            return this.m_pDatabaseCreationInfo;
        }

        /// <summary>
        /// Reads and writes the first four bytes of the native creation info as an
        /// EnumDatabaseType, so a stored 1 reads back as DatabaseTypeCatalog. The pointer must be
        /// non-null, so this property must not be used after Dispose has cleared it.
        /// </summary>
        public virtual unsafe Enum DatabaseType
        {
            get
            {
                Enum result = (EnumDatabaseType)(*(int*)this.m_pDatabaseCreationInfo);
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                // Unboxing throws InvalidCastException when value is a different enum type and
                // NullReferenceException when it is null; nothing is written in either case.
                EnumDatabaseType enumDatabaseType = (EnumDatabaseType)value;
                *(int*)this.m_pDatabaseCreationInfo = (int)enumDatabaseType;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Both branches free the native creation info through the same method, which is guarded
        /// against running twice.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeOfDataCoreCreateInfo();
            }
            else
            {
                this.DisposeOfDataCoreCreateInfo();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
namespace StandardLayouts
{
    /// <summary>
    /// Opaque 32-byte native string object. The Size attribute fixes the byte size for interop,
    /// while the single long field only gives the struct 8-byte alignment; managed code never reads
    /// it directly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    [UnsafeValueType]
    internal struct NativeBlock
    {
        private long m_storage;

        /// <summary>
        /// Copies source into target through the native assignment. A null target is skipped
        /// silently, while source is passed on without a check.
        /// </summary>
        [SpecialName]
        public static unsafe void Assign(NativeBlock* target, NativeBlock* source)
        {
            if (target != null)
            {
                NativeModule.AssignString(target, source);
            }
        }
    }
}
namespace GARTARO.DataCore
{
    internal partial class BriviVelSessionContent : IBriviVelSessionContent
    {

        /// <summary>
        /// Native document and session reader behind this content; DisposeOfSessionContent is what
        /// disposal calls to let them go.
        /// </summary>
        private unsafe IBriviVelDocument* m_pDocument;

        private unsafe IBriviVelSessionReader* m_pSessionReader;

        /// <summary>
        /// The collection properties return these lists themselves, not copies, so callers see the
        /// live lists.
        /// </summary>
        private List<ISessionFavorite> m_favorites;

        private List<ISessionFolder> m_sessionFolders;

        private List<ISessionSmartAlbum> m_SmartAlbums;

        private List<ISessionAlbum> m_albums;

        private ISessionStandardLocations m_locations;

        /// <summary>
        /// All loading is delegated to Initialize(path); if it throws, the caller never receives an
        /// instance to dispose.
        /// </summary>
        public BriviVelSessionContent(string path)
        {
            this.Initialize(path);
        }

        public virtual IEnumerable<ISessionFavorite> Favorites
        {
            get
            {
                return this.m_favorites;
            }
        }

        public virtual IEnumerable<ISessionFolder> SessionFolders
        {
            get
            {
                return this.m_sessionFolders;
            }
        }

        public virtual IEnumerable<ISessionSmartAlbum> SmartAlbums
        {
            get
            {
                return this.m_SmartAlbums;
            }
        }

        public virtual IEnumerable<ISessionAlbum> Albums
        {
            get
            {
                return this.m_albums;
            }
        }

        public virtual ISessionStandardLocations Locations
        {
            get
            {
                return this.m_locations;
            }
        }

        /// <summary>
        /// Only explicit disposal releases the session content; with a false argument this does
        /// nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeOfSessionContent();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Base for the native writers. It holds no state of its own, so its Dispose(bool) is empty and
    /// exists for subclasses to override.
    /// </summary>
    internal class BriviVelDatabaseWriter : IBriviVelDatabaseWriterWrapped
    {

        public BriviVelDatabaseWriter()
        {
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal partial class BriviVelKeywordLibraryContent : IBriviVelKeywordLibraryContent
    {

        /// <summary>
        /// Separate lock object; the Keywords getter locks on the keyword list itself instead.
        /// </summary>
        private readonly object m_libraryDataLock;

        private unsafe IBriviVelKeywordLibraryData* m_pLibraryData;

        private string m_name;

        private Guid m_uuid;

        private List<string> m_keywords;

        public virtual string Name
        {
            get
            {
                return this.m_name;
            }
        }

        public virtual Guid UUID
        {
            get
            {
                return this.m_uuid;
            }
        }

        /// <summary>
        /// Copies the list while holding a lock on it and returns the copy, so callers get a
        /// snapshot that later updates cannot change and their own edits cannot reach.
        /// </summary>
        public virtual IReadOnlyList<string> Keywords
        {
            get
            {
                Monitor.Enter(this.m_keywords);
                List<string> list = new List<string>(this.m_keywords);
                Monitor.Exit(this.m_keywords);
                GC.KeepAlive(this);
                return list;
            }
        }

        /// <summary>
        /// Each import method forwards to Import with its own importer type; the bool result is
        /// marshalled as a single byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ImportFromBriviVel(string argImportPath)
        {
            return this.Import(argImportPath, EnumKeywordLibraryImporterType.BriviVel);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ImportFromLightroom(string argImportPath)
        {
            return this.Import(argImportPath, EnumKeywordLibraryImporterType.Lightroom);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ImportFromMediaPro(string argImportPath)
        {
            return this.Import(argImportPath, EnumKeywordLibraryImporterType.MediaPro);
        }

        /// <summary>
        /// Only explicit disposal releases the keyword library content; a false argument leaves it
        /// untouched.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeOfKeywordLibraryContent();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

}
namespace GARTARO.DataCore
{
    /// <summary>
    ///             An exception that represents a DataCore specific error
    ///             </summary>
    /// <remarks>
    ///             This exception is thrown whenever the DataCoreLib throws a SystemException.
    ///             You can differentiate between different types of errors that can be thrown by use the properties
    ///             described below.
    ///             </remarks>
    public partial class DataCoreException : Exception, IDisposable
    {
        /// <summary>The type of the exception, used with one of the <see cref="EnumErrorType" /> types.</summary>
        protected uint m_type;
        /// <summary>
        ///             Number representing the specific error.
        ///             </summary>
        /// <remarks>
        ///             This number will typically be a number from one of the errors enumerations in <see cref="EnumDataCoreError" />. 
        ///             </remarks>
        protected uint m_number;
        /// <summary> String representation of the exception </summary>
        protected string m_typeName;
        /// <summary>Simple message generally describing the exception</summary>
        protected string m_description;
        /// <summary>More information about specific exception</summary>
        protected string m_detail;
        /// <summary>
        ///             Constructor for the DataCoreException that accepts another exception as input
        ///             </summary>
        /// <param name="e">
        ///             Exception to wrap</param>
        public DataCoreException(Exception e) : 
            base(e.Message, e)
        {
            // Wraps any exception as a system-type error: Source is fixed to DataCore, TypeName
            // records e's runtime type, and Detail is empty. A null e throws
            // NullReferenceException while the base arguments are evaluated, before this body
            // runs.
            this.Source = "DataCore";
            this.m_type = (uint)EnumErrorType.kErrorType_System;
            // Number takes this wrapper's own HResult, not e.HResult, because the base constructor
            // does not copy the code from the inner exception.
            this.m_number = (uint)base.HResult;
            this.m_typeName = e.GetType().ToString();
            this.m_description = e.Message;
            this.m_detail = string.Empty;
        }

        private void DestroyDataCoreException()
        {
            this.DisposeOfDataCoreException();
        }

        private void DisposeOfDataCoreException()
        {
        }

        public virtual uint Type
        {
            get
            {
                return this.m_type;
            }
        }

        public virtual uint Number
        {
            get
            {
                return this.m_number;
            }
        }

        public virtual string TypeName
        {
            get
            {
                return this.m_typeName;
            }
        }

        public virtual string Description
        {
            get
            {
                return this.m_description;
            }
        }

        public virtual string Detail
        {
            get
            {
                return this.m_detail;
            }
        }

        /// <summary>
        /// Both branches end in DisposeOfDataCoreException, which is empty, so disposing leaves the
        /// error data readable.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DestroyDataCoreException();
            }
            else
            {
                this.DisposeOfDataCoreException();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    internal partial class BriviVelKeywordLibraryWriter : BriviVelDatabaseWriter, IBriviVelKeywordLibraryWriterWrapped
    {

        /// <summary>
        /// Native keyword library and its writer, released together by
        /// DisposeOfKeywordLibraryWriter.
        /// </summary>
        private unsafe IBriviVelKeywordLibrary* m_pLibrary;

        private unsafe IBriviVelKeywordLibraryWriter* m_pWriter;

        /// <summary>
        /// Releases the writer first and calls the base in finally, so base teardown still runs if
        /// that release throws. A false argument skips the native release and only forwards.
        /// </summary>
        protected unsafe override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeOfKeywordLibraryWriter();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    internal partial class SessionStandardLocations : ISessionStandardLocations
    {

        /// <summary>
        /// Filled once by Initialize from the native destinations struct; the properties only
        /// return them.
        /// </summary>
        private IPathLocation m_captureLocation;

        private IPathLocation m_outputLocation;

        private IPathLocation m_selectsLocation;

        private IPathLocation m_trashLocation;

        public unsafe SessionStandardLocations(Structs.SessionDestinations* db)
        {
            this.Initialize(db);
        }

        private void DisposeOfSessionStandardLocations()
        {
        }

        public virtual IPathLocation CaptureLocation
        {
            get
            {
                return this.m_captureLocation;
            }
        }

        public virtual IPathLocation OutputLocation
        {
            get
            {
                return this.m_outputLocation;
            }
        }

        public virtual IPathLocation SelectsLocation
        {
            get
            {
                return this.m_selectsLocation;
            }
        }

        public virtual IPathLocation TrashLocation
        {
            get
            {
                return this.m_trashLocation;
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeOfSessionStandardLocations();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
    internal partial class SessionCollection : ISessionCollection
    {

        /// <summary>
        /// Name, location, settings and validity, filled by Initialize from the native collection
        /// struct; subclasses pass their own struct pointers cast to this type.
        /// </summary>
        private string m_name;

        private IPathLocation m_location;

        private ICollectionSettings m_settings;

        private bool m_valid;

        public unsafe SessionCollection(Structs.Collection* db)
        {
            this.Initialize(db);
        }

        private void DisposeOfSessionCollection()
        {
        }

        public virtual string Name
        {
            get
            {
                return this.m_name;
            }
        }

        public virtual IPathLocation Location
        {
            get
            {
                return this.m_location;
            }
        }

        public virtual ICollectionSettings Settings
        {
            get
            {
                return this.m_settings;
            }
        }

        public virtual bool Valid
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_valid;
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeOfSessionCollection();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
    internal partial class SessionAlbum : SessionCollection, ISessionAlbum
    {

        private List<ISessionImage> m_images;

        /// <summary>
        /// The album pointer is passed to the base as a Collection pointer, which requires the
        /// native album layout to begin with its collection part.
        /// </summary>
        public unsafe SessionAlbum(Structs.SessionAlbum* session) : 
            base((Structs.Collection*)session)
        {
            // The list is created before Initialize so Initialize has somewhere to add images. If
            // anything throws, the finally disposes the base part before the exception leaves the
            // constructor.
            bool initialized = false;
            try
            {
                this.m_images = new List<ISessionImage>();
                this.Initialize(session);
                initialized = true;
            }
            finally
            {
                if (!initialized)
                {
                    base.Dispose(true);
                }
            }
        }

        private void DisposeOfSessionAlbum()
        {
        }

        public virtual IEnumerable<ISessionImage> Images
        {
            get
            {
                return this.m_images;
            }
        }

        /// <summary>
        /// Album cleanup runs first, and the base is called in finally so it runs even if that
        /// cleanup throws.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeOfSessionAlbum();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// Adds no data to SessionCollection; the native favorite is read through its leading
    /// collection part.
    /// </summary>
    internal class SessionFavorite : SessionCollection, ISessionFavorite
    {

        public unsafe SessionFavorite(Structs.SessionFavorite* db) : 
            base((Structs.Collection*)db)
        {
        }

        private void DisposeOfSessionFavorite()
        {
        }

        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeOfSessionFavorite();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// Adds no data to SessionCollection; the native folder is read through its leading collection
    /// part.
    /// </summary>
    internal class SessionFolder : SessionCollection, ISessionFolder
    {

        public unsafe SessionFolder(Structs.SessionFolder* db) : 
            base((Structs.Collection*)db)
        {
        }

        private void DisposeOfSessionFolder()
        {
        }

        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeOfSessionFolder();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// Adds no data to SessionCollection; the native smart album is read through its leading
    /// collection part.
    /// </summary>
    internal class SessionSmartAlbum : SessionCollection, ISessionSmartAlbum
    {

        public unsafe SessionSmartAlbum(Structs.SessionSmartAlbum* db) : 
            base((Structs.Collection*)db)
        {
        }

        private void DisposeOfSessionSmartAlbum()
        {
        }

        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeOfSessionSmartAlbum();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    internal partial class CollectionSearchCriteria : ICollectionSearchCriteria
    {

        /// <summary>
        /// Search, filter and smart criteria texts, filled once by Initialize from the native
        /// criteria struct.
        /// </summary>
        private string m_searchCriteria;

        private string m_filterCriteria;

        private string m_smartCriteria;

        public unsafe CollectionSearchCriteria(Structs.Criteria* db)
        {
            this.Initialize(db);
        }

        public virtual string Search
        {
            get
            {
                return this.m_searchCriteria;
            }
        }

        public virtual string Filter
        {
            get
            {
                return this.m_filterCriteria;
            }
        }

        public virtual string Smart
        {
            get
            {
                return this.m_smartCriteria;
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    internal class CollectionSettings : ICollectionSettings
    {

        private ICollectionSearchCriteria m_searchCriteria;

        /// <summary>
        /// Passes the settings pointer on as a criteria pointer, so the native criteria must sit at
        /// the very start of the settings struct.
        /// </summary>
        public unsafe CollectionSettings(Structs.Settings* db)
        {
            this.m_searchCriteria = new CollectionSearchCriteria((Structs.Criteria*)db);
        }

        public virtual ICollectionSearchCriteria SearchCriteria
        {
            get
            {
                return this.m_searchCriteria;
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    public partial class DataCoreProgressEventArgs
    {

        private string m_message;

        private double m_progress;

        private EnumProgressSource m_SourceType;

        /// <summary>
        /// Private constructor, so instances can be created only from inside this class; the
        /// properties have no setters, so each object is filled by the code that creates it.
        /// </summary>
        private DataCoreProgressEventArgs()
        {
        }

        public string Message
        {
            get
            {
                return this.m_message;
            }
        }

        public double Progress
        {
            get
            {
                return this.m_progress;
            }
        }

        public EnumProgressSource SourceType
        {
            get
            {
                return this.m_SourceType;
            }
        }
    }

    internal abstract partial class BriviVelDatabase : IBriviVelDatabaseHandler, IDataCoreLibProgressEventHandler
    {

        /// <summary>
        /// Dispatcher of the thread that constructed this database object.
        /// </summary>
        private System.Windows.Threading.Dispatcher m_dispatcher;

        private IBriviVelDatabaseHandler.DatabaseProgressEventHandler m_delegateProgressEventHandler;

        /// <summary>
        /// Native progress handler bound to this object; it stays null if its allocation returned
        /// null.
        /// </summary>
        protected unsafe DataCoreNativeProgressHandler* m_pDataCoreCallback;

        protected unsafe IBriviVelDatabase* m_pDatabase;

        public unsafe BriviVelDatabase(string path, [MarshalAs(UnmanagedType.U1)] bool @readonly)
        {
            // Allocates 24 raw bytes and builds the native progress handler in place, with this
            // object as its callback target.
            DataCoreNativeProgressHandler* ptr = (DataCoreNativeProgressHandler*)NativeModule.@new(24ul);
            bool constructed = false;
            DataCoreNativeProgressHandler* pDataCoreCallback;
            try
            {
                if (ptr != null)
                {
                    pDataCoreCallback = NativeModule.ConstructProgressHandler(ptr, this);
                    constructed = true;
                }
                else
                {
                    // A null allocation is not treated as an error: the callback pointer simply
                    // stays null.
                    pDataCoreCallback = (DataCoreNativeProgressHandler*)null;
                    constructed = true;
                }
            }
            finally
            {
                // Reached with constructed false only when ConstructProgressHandler threw, so the
                // raw block is freed and the exception keeps propagating.
                if (!constructed)
                {
                    NativeModule.delete((void*)ptr, 24ul);
                }
            }
            this.m_pDataCoreCallback = pDataCoreCallback;
            // CurrentDispatcher returns the calling thread's dispatcher and creates one if that
            // thread has none.
            this.m_dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            GC.KeepAlive(this);
        }

        private void DisposeOfDatabase()
        {
            this.ReleaseNativeDatabase();
        }

        /// <summary>
        /// Both branches release the native database; the explicit path goes through
        /// DisposeOfDatabase.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeOfDatabase();
            }
            else
            {
                this.ReleaseNativeDatabase();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    public class DocumentSettingKeysManagedWrapper
    {
        public static string DocumentSettingBarcodeValueKey;

        public static string DocumentSettingNextCaptureMetadataKey;

        public static string DocumentSettingNextCaptureKeywordsKey;

        public static string DocumentSettingNextCaptureBackupEnabledKey;

        public static string DocumentSettingNextCaptureBackupDestinationKey;

        public static string DocumentSettingGuidesSettingsKey;

        /// <summary>
        /// Runs once, on first use of the type, copying each native key text into a managed string;
        /// later changes to the native text are not seen here.
        /// </summary>
        static unsafe DocumentSettingKeysManagedWrapper()
        {
            DocumentSettingBarcodeValueKey = new string(NativeModule.BarcodeValueKeyText);
            DocumentSettingNextCaptureMetadataKey = new string(NativeModule.NextCaptureMetadataKeyText);
            DocumentSettingNextCaptureKeywordsKey = new string(NativeModule.NextCaptureKeywordsKeyText);
            DocumentSettingNextCaptureBackupEnabledKey = new string(NativeModule.NextCaptureBackupEnabledKeyText);
            DocumentSettingNextCaptureBackupDestinationKey = new string(NativeModule.NextCaptureBackupDestinationKeyText);
            DocumentSettingGuidesSettingsKey = new string(NativeModule.GuidesSettingsKeyText);
        }
    }

    internal partial class PathLocation : IPathLocation
    {

        /// <summary>
        /// Filled once by Initialize from the native path struct; the properties below only return
        /// them.
        /// </summary>
        private string m_winRoot;

        private string m_macRoot;

        private string m_relativePath;

        private string m_volume;

        private string m_winAttributes;

        private bool m_isRelative;

        public unsafe PathLocation(Structs.PathLocation* db)
        {
            this.Initialize(db);
        }

        public virtual string WinRoot
        {
            get
            {
                return this.m_winRoot;
            }
        }

        public virtual string MacRoot
        {
            get
            {
                return this.m_macRoot;
            }
        }

        public virtual string RelativePath
        {
            get
            {
                return this.m_relativePath;
            }
        }

        public virtual bool IsRelative
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_isRelative;
            }
        }

        public virtual string Volume
        {
            get
            {
                return this.m_volume;
            }
        }

        public virtual string WinAttribute
        {
            get
            {
                return this.m_winAttributes;
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    internal partial class SessionImage : ISessionImage
    {

        /// <summary>
        /// File name and location of one session image, returned as stored.
        /// </summary>
        private string m_imageFileName;

        private IPathLocation m_imageLocation;

        private void DisposeOfSessionImage()
        {
        }

        public virtual string ImageFilename
        {
            get
            {
                return this.m_imageFileName;
            }
        }

        public virtual IPathLocation ImageLocation
        {
            get
            {
                return this.m_imageLocation;
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeOfSessionImage();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
namespace b
{
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        /// <summary>
        /// Message text for a failure raised while an earlier load failure was being handled; it
        /// ends with a newline so details can follow.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : 
            base(info, context)
        {
        }

        public ModuleLoadException([In] string message, Exception innerException) : 
            base(message, innerException)
        {
        }

        public ModuleLoadException([In] string message) : 
            base(message)
        {
        }
    }

    /// <summary>
    /// Carries two failures: the primary one as InnerException and the one raised while handling it
    /// as NestedException.
    /// </summary>
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        private Exception m_pNestedException;

        /// <summary>
        /// Deserialization constructor; it reads the nested exception under the same
        /// NestedException key that GetObjectData writes, so the two names must match.
        /// </summary>
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : 
            base(info, context)
        {
            this.m_pNestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
            GC.KeepAlive(this);
        }

        public ModuleLoadExceptionHandlerException([In] string message, Exception innerException, Exception nestedException) : 
            base(message, innerException)
        {
            this.m_pNestedException = nestedException;
        }

        public Exception NestedException
        {
            get
            {
                return this.m_pNestedException;
            }
            set
            {
                this.m_pNestedException = value;
            }
        }

        /// <summary>
        /// Null parts become empty strings, so the markers always appear. For example, message
        /// "load failed" with no nested exception gives a newline, the type name and ": load
        /// failed", the inner exception's text between the primary markers, and an empty nested
        /// block.
        /// </summary>
        public override string ToString()
        {
            string innerText;
            if (this.InnerException != null)
            {
                innerText = this.InnerException.ToString();
            }
            else
            {
                innerText = string.Empty;
            }
            string nestedText;
            if (this.NestedException != null)
            {
                nestedText = this.NestedException.ToString();
            }
            else
            {
                nestedText = string.Empty;
            }
            object[] args = new object[4];
            args[0] = this.GetType();
            args[1] = (this.Message != null) ? this.Message : string.Empty;
            args[2] = innerText;
            args[3] = nestedText;
            string result = string.Format(formatString, args);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// The base data is written first, then the nested exception under the key the
        /// deserialization constructor reads.
        /// </summary>
        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("NestedException", this.m_pNestedException, typeof(Exception));
            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Stack of EventHandler callbacks run on app domain unload or process exit; because it is a
    /// Stack, the newest handler runs first.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {

        /// <summary>
        /// Static lock shared by AddHandler and the unload walk, so pushes and the run of the
        /// handlers do not interleave across threads.
        /// </summary>
        private static object @lock;

        internal static ModuleUninitializer _ModuleUninitializer;

        /// <summary>
        /// PrepareDelegate readies the handler for the constrained unload path in advance.
        /// lockTaken ensures the lock is released only if it was actually acquired.
        /// </summary>
        [SecuritySafeCritical]
        internal void AddHandler([In] EventHandler handler)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                RuntimeHelpers.PrepareDelegate(handler);
                base.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }

        /// <summary>
        /// Creates the lock before the singleton, so AddHandler always finds one; the singleton's
        /// constructor subscribes to the unload events at once.
        /// </summary>
        [SecurityCritical]
        static ModuleUninitializer()
        {
            ModuleUninitializer.@lock = new object();
            ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // The same handler is hooked to both DomainUnload and ProcessExit, so either event
            // raised by the runtime starts the walk.
            EventHandler value = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += value;
            AppDomain.CurrentDomain.ProcessExit += value;
        }

        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload([In] object source, [In] EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                // Handlers are invoked in stack order and are not removed. If one throws, the rest
                // are skipped, and the outer finally still releases the lock.
                IEnumerator enumerator = base.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        ((EventHandler)enumerator.Current).Invoke(source, arguments);
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }
    }
}

/// <summary>
/// Opaque native-sized blocks. Each Size attribute fixes the byte size used for interop; the single
/// long field only sets 8-byte alignment.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 35)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock35
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock36
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock40
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 47)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock47
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 51)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock51
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 58)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock58
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock64
{
    private long m_storage;
}

/// <summary>
/// Same pattern with an int field, which gives these blocks 4-byte alignment.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct NativeBlock28Int
{
    private int m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct NativeBlock20
{
    private int m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct NativeBlock28Alt
{
    private int m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct NativeBlock12
{
    private int m_storage;
}

/// <summary>
/// The values are distinct powers of two, so stages can be OR-ed together; for example, 3 means
/// Integrity plus Structure.
/// </summary>
public enum EnumCheckStages
{

    kCheckStage_Integrity = 1,

    kCheckStage_Structure = 2,

    kCheckStage_Content = 4
}

/// <summary>
/// Values run from 0 to 16 in declaration order and are compared as numbers, so inserting a member
/// would shift every later code.
/// </summary>
public enum EnumDataCoreError
{

    kDataCoreError_Unspecified,

    kDataCoreError_DocumentTypeInvalid,

    kDataCoreError_DocumentAlreadyExists,

    kDataCoreError_DocumentDocumentSqlCreation,

    kDataCoreError_DocumentDoesNotExist,

    kDataCoreError_CouldNotConnectToDatabase,

    kDataCoreError_DatabaseInternalError,

    kDataCoreError_DatabaseInvalidParameter,

    kDataCoreError_CannotFixDatabaseIsReadOnly,

    kDataCoreError_DatabaseNeedsMigration,

    kDataCoreError_DatabaseCannotBeMigratedVersionNotSupported,

    kDataCoreError_DatabaseMigrationFailed,

    kDataCoreError_DatabaseVersionIsNotSupported,

    kDataCoreError_DatabaseIsReadOnly,

    kDataCoreError_XMLParseError,

    kDataCoreError_KeywordLibraryImporterInvalidIndentation,

    kDataCoreError_KeywordLibraryImporterInvalidCharacter
}

/// <summary>
/// Both aliases equal DatabaseTypeKeywordLibrary (2), so they compare equal to it, and formatting a
/// 2 may print any of the three names.
/// </summary>
public enum EnumDatabaseType
{

    DatabaseTypeSession,

    DatabaseTypeCatalog,

    DatabaseTypeKeywordLibrary,

    DatabaseTypeUnknown,

    BriviVelKeywordLibraryFormat = DatabaseTypeKeywordLibrary,

    eCOCKeywordLibrary = DatabaseTypeKeywordLibrary
}

/// <summary>
/// Values 0 to 3 are implicit, and DataCore errors use 400, which leaves room between them.
/// </summary>
public enum EnumErrorType
{

    kErrorType_Unknown,

    kErrorType_System,

    kErrorType_StdErrno,

    kErrorType_StdException,

    kErrorType_DataCore = 400
}

public enum EnumPlatformType
{

    kPlatform_Unknown,

    kPlatform_Windows,

    kPlatform_Mac
}

public enum EnumProgressSource
{

    General,

    Fixer,

    Checker,

    Loader,

    Dumper,

    Migrator,

    BackupProcess,

    RestoreProcess,

    Optimizer,

    Rebuilder,

    /// <summary>
    /// DatabaseBackup equals BackupProcess (6), and the implicit count continues from it. That
    /// makes PrimaryDatabase 7, the same as RestoreProcess, and SecondaryDatabase 8, the same as
    /// Optimizer, so these pairs cannot be told apart by value.
    /// </summary>
    DatabaseBackup = BackupProcess,

    PrimaryDatabase,

    SecondaryDatabase
}
