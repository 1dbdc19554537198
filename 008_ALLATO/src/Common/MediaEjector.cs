using Microsoft.Win32.SafeHandles;

using ALLATO.FileSystem;

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;

namespace ALLATO.Common
{
    /// <summary>
    /// Opens a raw handle to a drive volume so it can dismount and eject it. Dispose releases the
    /// handle.
    /// </summary>
    public class MediaEjector : IDisposable
    {
        /// <summary>
        /// GetDriveType needs a root path. The "X:" form built below is passed as an ANSI string.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern MediaType GetDriveType([MarshalAs(UnmanagedType.LPStr)] string lpRootPathName);

        //http://msdn.microsoft.com/en-us/library/aa363858(VS.85).aspx
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(
            string lpFileName, EFileAccess dwDesiredAccess, EFileShare dwShareMode,
            IntPtr lpSecurityAttributes, ECreationDisposition dwCreationDisposition,
            EFileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);


        // http://msdn.microsoft.com/en-us/library/aa363216(VS.85).aspx
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DeviceIoControl(
            SafeFileHandle hDevice, EIOControlCode dwIoControlCode,
            IntPtr InBuffer, int nInBufferSize,
            IntPtr OutBuffer, int nOutBufferSize,
            ref int pBytesReturned, [In] ref NativeOverlapped lpOverlapped);

        /// <summary>
        /// Simplification of the DeviceIoControl method
        /// </summary>
        private bool DeviceIoControl(EIOControlCode dwIoControlCode, IntPtr inBuffer, int nInBufferSize)
        {
            NativeOverlapped overlapped = new NativeOverlapped();
            int dwBytesReturned = 0;
            // The handle is opened without the overlapped flag, so the call runs synchronously and
            // the NativeOverlapped value is not waited on. These control codes use no output
            // buffer.
            return DeviceIoControl(hVolume, dwIoControlCode, inBuffer, nInBufferSize, System.IntPtr.Zero, 0, ref dwBytesReturned, ref overlapped);
        }

        /// <summary>
        /// Locks the volume
        /// </summary>
        private bool LockVolume()
        {
            return DeviceIoControl(EIOControlCode.FsctlLockVolume, System.IntPtr.Zero, 0);
        }

        /// <summary>
        /// Unlocks the volume
        /// </summary>
        private bool UnlockVolume()
        {
            return DeviceIoControl(EIOControlCode.FsctlUnlockVolume, System.IntPtr.Zero, 0);
        }

        /// <summary>
        /// Dismounts the volume
        /// </summary>
        private bool DismountVolume()
        {
            return DeviceIoControl(EIOControlCode.FsctlDismountVolume, System.IntPtr.Zero, 0);
        }

        /// <summary>
        /// Prevents the removal of media
        /// </summary>
        public bool PreventRemovalOfMedia(bool preventMediaRemoval)
        {
            PreventMediaRemoval pmr = new PreventMediaRemoval();
            pmr.Value = preventMediaRemoval;
            // The struct goes into unmanaged memory because DeviceIoControl takes a raw pointer
            // and a byte length.
            IntPtr pmrBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(pmr));
            // The true argument frees any old contents of the buffer. Because AllocHGlobal does
            // not zero memory, that relies on the struct holding no reference fields, which is
            // true for PreventMediaRemoval.
            Marshal.StructureToPtr(pmr, pmrBuffer, true);
            bool status = DeviceIoControl(EIOControlCode.DiskMediaRemoval, pmrBuffer, Marshal.SizeOf(pmr));
            // The buffer is freed only after the call returns. If DeviceIoControl throws, these
            // two lines are skipped and the memory is not freed.
            Marshal.DestroyStructure(pmrBuffer, pmr.GetType());
            Marshal.FreeHGlobal(pmrBuffer);

            return status;
        }

        /// <summary>
        /// Ejects the media
        /// </summary>
        private bool EjectMedia()
        {
            return DeviceIoControl(EIOControlCode.StorageEjectMedia, System.IntPtr.Zero, 0);
        }

        /// <summary>
        /// Constructs an instance of this object
        /// Creates the object, and gets a handle to the device needed
        /// </summary>
        public MediaEjector(char driveLetter)
        {
            // Only the letter check is done here. A letter with no drive behind it fails later in
            // CreateFile.
            if (!char.IsLetter(driveLetter)) { throw new ArgumentException("driveLetter must be 'A' through 'Z'"); }

            volumeLetter = driveLetter;
            // \\.\X: is the device namespace path for the volume itself, not a file on it.
            string filename = string.Format(@"\\.\{0}:", driveLetter);
            //open the existing file for reading          
            EFileAccess dwDesiredAccess = EFileAccess.GenericRead;

            //If we want to read the cdrom tray state, dwDesiredAccesss should be 0
            //else the handle can not be opened because it is already opened 
            //by the system with GENERIC_READ access.
            if (DriveType != MediaType.CdRom)
            {
                // Non-optical drives also get write access, which the lock and dismount control
                // codes need.
                dwDesiredAccess |= EFileAccess.GenericWrite;
            }

            hVolume = CreateFile(filename, dwDesiredAccess,
                // share mode
                       EFileShare.Read | EFileShare.Write,
                // default security
                       IntPtr.Zero,
                       ECreationDisposition.OpenExisting,
                // normal file
                       EFileAttributes.None,
                // No template file supported
                       IntPtr.Zero);

            if (hVolume.IsInvalid)
            {
                // Win32Exception with no arguments picks up the last Win32 error, which CreateFile
                // stores because SetLastError is true.
                throw new Win32Exception();
            }
        }

        /// <summary>
        /// Disposes of resources
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The handle is closed only on an explicit Dispose. SafeFileHandle has its own
            // finalizer for the other path.
            if (disposing)
            {
                hVolume.Dispose();
            }
        }

        /// <summary>
        /// Implement IDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the type of this media
        /// </summary>
        public MediaType DriveType
        {
            get
            {
                // The type is queried again on every read, so it reflects the drive's current
                // state.
                return GetDriveType(string.Format("{0}:", volumeLetter));
            }
        }

        public static bool IsEjectable(IDirectoryInfo dir)
        {
            if (dir == null || string.IsNullOrWhiteSpace(dir.FileSystemPath)) { return false; }
            // Only the first character of the path is used as the drive letter. UNC or relative
            // paths fail the letter check and return false.
            return IsEjectable(dir.FileSystemPath[0]);
        }

        public static bool IsEjectable(char driveLetter)
        {
            if (!char.IsLetter(driveLetter)) { return false; }
            MediaType medType = GetDriveType(string.Format("{0}:", driveLetter));
            // Only optical and removable drives count as ejectable. Fixed, remote and RAM drives
            // do not.
            return (medType == MediaType.CdRom || medType == MediaType.Removable);
        }
        
        public EjectResult TryEject()
        {
            // The single-attempt form passes no wait.
            return TryEject(1, 0);
        }
        
        public EjectResult TryEject(Int32 numberOfAttempts, Int32 millisecondsWait)
        {
            EjectResult result = EjectResult.Failed;
            try
            {
                // Locking comes first, tried up to numberOfAttempts times with millisecondsWait
                // between tries; the volume is dismounted only once it is locked. Media removal is
                // unlocked and eject is tried only after a successful dismount, because && stops at
                // the first false.
                bool lockedVolume = false;
                for (int attempt = 0; attempt < numberOfAttempts && !lockedVolume; attempt++)
                {
                    if (attempt > 0) { Thread.Sleep(millisecondsWait); }
                    lockedVolume = LockVolume();
                }
                if (lockedVolume && DismountVolume()) { result = EjectResult.Unmounted; }
                if (result == EjectResult.Unmounted && PreventRemovalOfMedia(false) && (EjectMedia() == true))
                {
                    result = EjectResult.Ejected;
                }
                // UnlockVolume runs whenever the lock was taken, whether or not the later steps
                // worked, and its result is ignored.
                if (lockedVolume) { UnlockVolume(); }
            }
            catch (Exception)
            {
                // Any exception is reported as Failed, even if the dismount had already worked.
                result = EjectResult.Failed;
            }
            return result;
        }

        #region interop stuff

        /// <summary>
        /// Miracle numbers required by MediaEjector
        /// </summary>
        public enum MediaType : int{ Unknown, NoRootDir, Removable, Fixed, Remote, CdRom, RamDisk }

        [Flags]
        private enum EFileAccess : uint
        {
            None = 0,
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000,
        }

        [Flags]
        private enum EFileAttributes : uint
        {
            None = 0,
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Write_Through = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000
        }

        [Flags]
        private enum EFileShare : uint
        {
            None = 0x00000000,
            /// <summary>
            /// Enables subsequent open operations on an object to request read access.
            /// Otherwise, other processes cannot open the object if they request read access.
            /// If this flag is not specified, but the object has been opened for read access, the function fails.
            /// </summary>
            Read = 0x00000001,
            /// <summary>
            /// Enables subsequent open operations on an object to request write access.
            /// Otherwise, other processes cannot open the object if they request write access.
            /// If this flag is not specified, but the object has been opened for write access, the function fails.
            /// </summary>
            Write = 0x00000002,
            /// <summary>
            /// Enables subsequent open operations on an object to request delete access.
            /// Otherwise, other processes cannot open the object if they request delete access.
            /// If this flag is not specified, but the object has been opened for delete access, the function fails.
            /// </summary>
            Delete = 0x00000004
        }

        private enum ECreationDisposition : uint
        {
            /// <summary>
            /// Creates a new file. The function fails if a specified file exists.
            /// </summary>
            New = 1,
            /// <summary>
            /// Creates a new file, always.
            /// If a file exists, the function overwrites the file, clears the existing attributes, combines the specified file attributes,
            /// and flags with FILE_ATTRIBUTE_ARCHIVE, but does not set the security descriptor that the SECURITY_ATTRIBUTES structure specifies.
            /// </summary>
            CreateAlways = 2,
            /// <summary>
            /// Opens a file. The function fails if the file does not exist.
            /// </summary>
            OpenExisting = 3,
            /// <summary>
            /// Opens a file, always.
            /// If a file does not exist, the function creates a file as if dwCreationDisposition is CREATE_NEW.
            /// </summary>
            OpenAlways = 4,
            /// <summary>
            /// Opens a file and truncates it so that its size is 0 (zero) bytes. The function fails if the file does not exist.
            /// The calling process must open the file with the GENERIC_WRITE access right.
            /// </summary>
            TruncateExisting = 5
        }

        // include Winioctl.h
        [Flags]
        private enum EIOControlCode : uint
        {
            // Storage Management function codes
            StorageBase = 45,
            StorageCheckVerify = 2967552,
            StorageCheckVerify2 = 2951168,
            StorageMediaRemoval = 2967556,
            StorageEjectMedia = 2967560,
            StorageLoadMedia = 2967564,
            StorageLoadMedia2 = 2951180,
            StorageReserve = 2967568,
            StorageRelease = 2967572,
            StorageFindNewDevices = 2967576,
            StorageEjectionControl = 2951488,
            StorageMcnControl = 2951492,
            StorageGetMediaTypes = 2952192,
            StorageGetMediaTypesEx = 2952196,
            StorageResetBus = 2969600,
            StorageResetDevice = 2969604,
            StorageGetDeviceNumber = 2953344,
            StoragePredictFailure = 2953472,
            StorageObsoleteResetBus = 3002368,
            StorageObsoleteResetDevice = 3002372,

            // Disk Management function codes
            DiskBase = 7,
            DiskGetDriveGeometry = 458752,
            DiskGetPartitionInfo = 475140,
            DiskSetPartitionInfo = 507912,
            DiskGetDriveLayout = 475148,
            DiskSetDriveLayout = 507920,
            DiskVerify = 458772,
            DiskFormatTracks = 507928,
            DiskReassignBlocks = 507932,
            DiskPerformance = 458784,
            DiskIsWritable = 458788,
            DiskLogging = 458792,
            DiskFormatTracksEx = 507948,
            DiskHistogramStructure = 458800,
            DiskHistogramData = 458804,
            DiskHistogramReset = 458808,
            DiskRequestStructure = 458812,
            DiskRequestData = 458816,
            DiskControllerNumber = 458820,
            DiskSmartGetVersion = 475264,
            DiskSmartSendDriveCommand = 508036,
            DiskSmartRcvDriveData = 508040,
            DiskUpdateDriveSize = 508104,
            DiskGrowPartition = 508112,
            DiskGetCacheInformation = 475348,
            DiskSetCacheInformation = 508120,
            DiskDeleteDriveLayout = 508160,
            DiskFormatDrive = 508876,
            DiskSenseDevice = 459744,
            DiskCheckVerify = 477184,
            DiskMediaRemoval = 477188,
            DiskEjectMedia = 477192,
            DiskLoadMedia = 477196,
            DiskReserve = 477200,
            DiskRelease = 477204,
            DiskFindNewDevices = 477208,
            DiskGetMediaTypes = 461824,

            // Changer management function codes
            ChangerBase = 48,
            ChangerGetParameters = 3162112,
            ChangerGetStatus = 3162116,
            ChangerGetProductData = 3162120,
            ChangerSetAccess = 3194896,
            ChangerGetElementStatus = 3194900,
            ChangerInitializeElementStatus = 3162136,
            ChangerSetPosition = 3162140,
            ChangerExchangeMedium = 3162144,
            ChangerMoveMedium = 3162148,
            ChangerReinitializeTarget = 3162152,
            ChangerQueryVolumeTags = 3194924,

            // File System control codes
            FsctlRequestOplockLevel1 = 589824,  // REQUEST_OPLOCK_CURRENT_VERSION
            FsctlRequestOplockLevel2 = 589828,  // REQUEST_OPLOCK_CURRENT_VERSION
            FsctlRequestBatchOplock = 589832,  // REQUEST_OPLOCK_CURRENT_VERSION
            FsctlOplockBreakAcknowledge = 589836,  // OPLOCK_BREAK_ACKNOWLEDGE
            FsctlOpBatchAckClosePending = 589840,  // OPLOCK_BREAK_ACK_NO_2_BATCH
            FsctlOplockBreakNotify = 589844,  // OPLOCK_BREAK_NOTIFY
            FsctlLockVolume = 589848,  // None
            FsctlUnlockVolume = 589852,  // None
            FsctlDismountVolume = 589856,  // None
            FsctlIsVolumeMounted = 589864,  // None
            FsctlIsPathnameValid = 589868,  // PATHNAME_BUFFER
            FsctlMarkVolumeDirty = 589872,  // None
            FsctlQueryRetrievalPointers = 589883,  // STARTING_VCN_INPUT_BUFFER
            FsctlGetCompression = 589884,  // None
            FsctlSetCompression = 639040,  // USHORT
            FsctlMarkAsSystemHive = 589903,   // None
            FsctlOplockBreakAckNo2 = 589904,  // None
            FsctlInvalidateVolumes = 589908,  // None
            FsctlQueryFatBpb = 589912,  // None
            FsctlRequestFilterOplock = 589916,  // REQUEST_OPLOCK_INPUT_BUFFER, REQUEST_OPLOCK_OUTPUT_BUFFER
            FsctlFileSystemGetStatistics = 589920,  // FILESYSTEM_STATISTICS
            FsctlGetNtfsVolumeData = 589924,  // NTFS_VOLUME_DATA_BUFFER
            FsctlGetNtfsFileRecord = 589928,  // NTFS_FILE_RECORD_INPUT_BUFFER, NTFS_FILE_RECORD_OUTPUT_BUFFER
            FsctlGetVolumeBitmap = 589935,  // STARTING_LCN_INPUT_BUFFER, VOLUME_BITMAP_BUFFER
            FsctlGetRetrievalPointers = 589939,  // STARTING_VCN_INPUT_BUFFER, RETRIEVAL_POINTERS_BUFFER
            FsctlMoveFile = 589940,  // MOVE_FILE_DATA
            FsctlIsVolumeDirty = 589944,  // None
            FsctlGetHfsInformation = 589948,  // HFS_INFORMATION
            FsctlAllowExtendedDasdIo = 589955,  // None
            FsctlReadPropertyData = 589959,  // READ_FILE_USN_DATA
            FsctlWritePropertyData = 589963,  // USN_DATA_WRITE
            FsctlFindFilesBySid = 589967,  // FIND_BY_SID_DATA
            FsctlDumpPropertyData = 589975,  // DUMP_PROPERTY_DATA
            FsctlSetObjectId = 589976,  // FILE_OBJECTID_BUFFER
            FsctlGetObjectId = 589980,  // FILE_OBJECTID_BUFFER
            FsctlDeleteObjectId = 589984,  // None
            FsctlSetReparsePoint = 589988,  // REPARSE_DATA_BUFFER
            FsctlGetReparsePoint = 589992,  // REPARSE_DATA_BUFFER
            FsctlDeleteReparsePoint = 589996,  // REPARSE_DATA_BUFFER
            FsctlEnumUsnData = 590003,  // MFT_ENUM_DATA
            FsctlSecurityIdCheck = 606391,  // BULK_SECURITY_TEST_DATA
            FsctlReadUsnJournal = 590011,  // READ_USN_JOURNAL_DATA
            FsctlSetObjectIdExtended = 590012,  // FILE_OBJECTID_BUFFER
            FsctlCreateOrGetObjectId = 590016,  // FILE_OBJECTID_BUFFER
            FsctlSetSparse = 590020,  // None
            FsctlSetZeroData = 622792,  // FILE_ZERO_DATA_INFORMATION
            FsctlQueryAllocatedRanges = 606415,  // FILE_ALLOCATED_RANGE_BUFFER
            FsctlEnableUpgrade = 622800,  // None
            FsctlSetEncryption = 590039,  // ENCRYPTION_BUFFER, DECRYPTION_STATUS_BUFFER
            FsctlEncryptionFsctlIo = 590043,  // None
            FsctlWriteRawEncrypted = 590047,  // ENCRYPTED_DATA_INFO
            FsctlReadRawEncrypted = 590051,  // REQUEST_RAW_ENCRYPTED_DATA
            FsctlCreateUsnJournal = 590055,  // CREATE_USN_JOURNAL_DATA
            FsctlReadFileUsnData = 590059,  // None
            FsctlWriteUsnCloseRecord = 590063,  // None
            FsctlExtendVolume = 590064, // EXTEND_VOLUME_DATA
            FsctlQueryUsnJournal = 590068, // USN_JOURNAL_DATA
            FsctlDeleteUsnJournal = 590072, // DELETE_USN_JOURNAL_DATA
            FsctlMarkHandle = 590076, // MARK_HANDLE_INFO
            FsctlSisCopyFile = 590080, // SI_COPYFILE
            FsctlSisLinkFiles = 639236,

            FsctlHsmMsg = 639240, // HSM_MESSAGE
            FsctlNssControl = 622860, // NSS_CONTROL
            FsctlHsmData = 639251, // HsmData    
            FsctlRecallFile = 590103,  // None
            FsctlNssRcontrol = 606488,  // NSS_CONTROL    

            // VIDEO control codes 
            VideoQuerySupportedBrightness = 2294932,
            VideoQueryDisplayBrightness = 2294936,
            VideoSetDisplayBrightness = 2294940,

        }

        //include winioctl.h
        [Flags]
        private enum EMethod : uint
        {
            Buffered = 0,
            InDirect = 1,
            OutDirect = 2,
            Neither = 3
        }

        [Flags]
        private enum EFileDevice : uint
        {
            Beep = 0x00000001,
            CDRom = 0x00000002,
            CDRomFileSytem = 0x00000003,
            Controller = 0x00000004,
            Datalink = 0x00000005,
            Dfs = 0x00000006,
            Disk = 0x00000007,
            DiskFileSystem = 0x00000008,
            FileSystem = 0x00000009,
            InPortPort = 0x0000000a,
            Keyboard = 0x0000000b,
            Mailslot = 0x0000000c,
            MidiIn = 0x0000000d,
            MidiOut = 0x0000000e,
            Mouse = 0x0000000f,
            MultiUncProvider = 0x00000010,
            NamedPipe = 0x00000011,
            Network = 0x00000012,
            NetworkBrowser = 0x00000013,
            NetworkFileSystem = 0x00000014,
            Null = 0x00000015,
            ParellelPort = 0x00000016,
            PhysicalNetcard = 0x00000017,
            Printer = 0x00000018,
            Scanner = 0x00000019,
            SerialMousePort = 0x0000001a,
            SerialPort = 0x0000001b,
            Screen = 0x0000001c,
            Sound = 0x0000001d,
            Streams = 0x0000001e,
            Tape = 0x0000001f,
            TapeFileSystem = 0x00000020,
            Transport = 0x00000021,
            Unknown = 0x00000022,
            Video = 0x00000023,
            VirtualDisk = 0x00000024,
            WaveIn = 0x00000025,
            WaveOut = 0x00000026,
            Port8042 = 0x00000027,
            NetworkRedirector = 0x00000028,
            Battery = 0x00000029,
            BusExtender = 0x0000002a,
            Modem = 0x0000002b,
            Vdm = 0x0000002c,
            MassStorage = 0x0000002d,
            Smb = 0x0000002e,
            Ks = 0x0000002f,
            Changer = 0x00000030,
            Smartcard = 0x00000031,
            Acpi = 0x00000032,
            Dvd = 0x00000033,
            FullscreenVideo = 0x00000034,
            DfsFileSystem = 0x00000035,
            DfsVolume = 0x00000036,
            Serenum = 0x00000037,
            Termsrv = 0x00000038,
            Ksec = 0x00000039,
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PreventMediaRemoval
        {
            /// <summary>
            /// The default marshaling of bool is a 4-byte value, so Marshal.SizeOf gives 4. The
            /// native structure here takes a one-byte BOOLEAN.
            /// </summary>
            public bool Value;
        }

        /// <summary>
        /// The values build on each other: Unmounted means the dismount worked but eject did not,
        /// and Ejected means every step worked.
        /// </summary>
        public enum EjectResult : int { Failed, Unmounted, Ejected }
        
        /// <summary>
        /// Standard members needed by MediaEjector
        /// </summary>
        char volumeLetter;
        /// <summary>
        /// The handle is opened once in the constructor and used by every control call until
        /// Dispose.
        /// </summary>
        SafeFileHandle hVolume;

        #endregion
    }
}
