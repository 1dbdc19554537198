/*
 * Opens a drive letter's volume as a raw device handle and sends storage and file-system control
 * requests to it to unmount and eject the medium. The constructor validates the letter, chooses
 * read-only or read-write access from the drive type, and holds the handle until Dispose. Every
 * control request goes through the private DeviceIoControl wrapper with no output buffer. TryEject
 * chains the requests in a fixed order: lock (with optional retries), dismount, allow removal,
 * eject, then unlock. The static IsEjectable overloads query the drive type without opening
 * anything, and the nested enums mirror native constants passed straight to the platform calls.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Windows
{
	/// <inheritdoc />
	/// <summary>
	/// Based on post "9/22/2011 8:54 AM"
	/// at http://social.msdn.microsoft.com/forums/en-US/csharpgeneral/thread/e8fa1cd8-9b75-41bc-857d-401241d9fd90	    
	/// </summary>
	public class MediaEjector : IDisposable
	{
		/// <summary>
		/// Drive letter as given to the constructor. DriveType queries the native type from it on
		/// every read, so this field must be set before the first DriveType access.
		/// </summary>
		private readonly char m_volumeLetter;
		/// <summary>
		/// Volume handle owned by this instance, opened once in the constructor and released in
		/// Dispose. Every control request goes to it, so no request can succeed after disposal.
		/// </summary>
		private readonly SafeFileHandle m_hVolume;

		/// <summary>
		/// Returns the native drive-type number, which maps onto MediaType by position. The path
		/// string is marshalled as ANSI.
		/// </summary>
		[DllImport("kernel32.dll")]
		static extern MediaType GetDriveType([MarshalAs(UnmanagedType.LPStr)] String argLpRootPathName);

		/// <summary>
		/// Opens the volume path. SetLastError lets the constructor's Win32Exception pick up the
		/// failure code.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern SafeFileHandle CreateFile(
			String argLpFileName,
			EFileAccess argDwDesiredAccess,
			EFileShare argDwShareMode,
			IntPtr argLpSecurityAttributes,
			ECreationDisposition argDwCreationDisposition,
			EFileAttributes argDwFlagsAndAttributes,
			IntPtr argHTemplateFile);

		/// <summary>
		/// Raw control call, used only by the three-argument wrapper below.
		/// </summary>
		[DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern Boolean DeviceIoControl(
			SafeFileHandle argHDevice,
			EioControlCode argDwIoControlCode,
			IntPtr argInBuffer,
			Int32 argNInBufferSize,
			IntPtr argOutBuffer,
			Int32 argNOutBufferSize,
			ref Int32 argPBytesReturned,
			[In] ref NativeOverlapped argLpOverlapped);

		/// <summary>
		/// Sends a control code with an optional input buffer and no output buffer, and returns the
		/// native success flag. The returned byte count is discarded. The handle is opened without
		/// the Overlapped attribute, so the zeroed overlapped structure only fills the ref
		/// parameter. Failure detail stays in the last-error slot because the import sets
		/// SetLastError.
		/// </summary>
		Boolean DeviceIoControl(EioControlCode argDwIoControlCode, IntPtr argInBuffer, Int32 argNInBufferSize)
		{
			NativeOverlapped lOverlapped = new NativeOverlapped();
			Int32 lBytesReturned = 0;
			return DeviceIoControl(m_hVolume, argDwIoControlCode, argInBuffer, argNInBufferSize, IntPtr.Zero, 0,
				ref lBytesReturned, ref lOverlapped);
		}

		/// <summary>
		/// Takes an exclusive lock on the volume. The platform refuses the lock while other handles
		/// have files open there, which is why TryEject can retry it.
		/// </summary>
		Boolean LockVolume()
		{
			return DeviceIoControl(EioControlCode.FsctlLockVolume, IntPtr.Zero, 0);
		}

		/// <summary>
		/// Releases the volume lock. TryEject calls this once it holds the lock, even when dismount
		/// or eject failed.
		/// </summary>
		Boolean UnlockVolume()
		{
			return DeviceIoControl(EioControlCode.FsctlUnlockVolume, IntPtr.Zero, 0);
		}

		/// <summary>
		/// Forces the file system off the volume. TryEject calls this only once the lock is held.
		/// </summary>
		Boolean DismountVolume()
		{
			return DeviceIoControl(EioControlCode.FsctlDismountVolume, IntPtr.Zero, 0);
		}

		/// <summary>
		/// Input record for the media-removal request. Its single Boolean marshals as a four-byte
		/// value, so the buffer size passed is 4.
		/// </summary>
		struct PreventMediaRemoval
		{
			public Boolean Value;
		}

		/// <summary>
		/// Turns the device's media-removal lock on (true) or off (false) and reports whether the
		/// request succeeded. The record is copied into a freshly allocated unmanaged block and
		/// sent with the disk-class removal code. The block is released before the native result is
		/// returned. TryEject passes false so that a previously set removal lock does not block the
		/// eject.
		/// </summary>
		public Boolean PreventRemovalOfMedia(Boolean argPreventMediaRemoval)
		{
			var lPmr = new PreventMediaRemoval { Value = argPreventMediaRemoval };
			// The buffer is sized from the marshalled layout rather than the managed struct,
			// because the native side reads the marshalled form.
			var lPtrPmr = Marshal.AllocHGlobal(Marshal.SizeOf(lPmr));
			Marshal.StructureToPtr(lPmr, lPtrPmr, true);

			var lReturn = DeviceIoControl(EioControlCode.DiskMediaRemoval, lPtrPmr, Marshal.SizeOf(lPmr));
			// Releases any marshalled contents, then the block itself. The result was captured
			// first, so freeing cannot alter it.
			Marshal.DestroyStructure(lPtrPmr, lPmr.GetType());
			Marshal.FreeHGlobal(lPtrPmr);
			return lReturn;
		}

		/// <summary>
		/// Asks the storage driver to eject the medium. Success is reported only by the native flag
		/// and is not checked afterwards.
		/// </summary>
		Boolean EjectMedia()
		{
			return DeviceIoControl(EioControlCode.StorageEjectMedia, IntPtr.Zero, 0);
		}

		/// <summary>
		/// Opens the volume for the given letter. It throws ArgumentException for a non-letter and
		/// Win32Exception when the open fails, so a constructed instance always holds a valid
		/// handle.
		/// </summary>
		public MediaEjector(Char argDriveLetter)
		{
			if (!Char.IsLetter(argDriveLetter))
			{
				throw new ArgumentException("driveLetter must be 'A' through 'Z'");
			}

			m_volumeLetter = argDriveLetter;
			// A device-namespace path such as \\.\E: opens the volume itself rather than its root
			// directory.
			var lDrivePath = $"\\\\.\\{argDriveLetter}:";

			// CD-ROM volumes are opened read-only, and every other type also gets write access.
			// For example, a removable stick on F is opened read-write, while a disc drive on D is
			// opened read-only.
			var lAccess = EFileAccess.GenericRead;
			// DriveType reads m_volumeLetter, which is why that field is assigned above this
			// check.
			if (DriveType != MediaType.CdRom)
			{
				lAccess |= EFileAccess.GenericWrite;
			}

			// Sharing read and write lets handles already open on the volume stay valid through
			// this open. The lock taken later is what excludes them.
			m_hVolume = CreateFile(lDrivePath, lAccess, EFileShare.Read | EFileShare.Write,
				IntPtr.Zero, ECreationDisposition.OpenExisting, EFileAttributes.None, IntPtr.Zero);

			// An invalid handle means the open failed. Win32Exception's parameterless constructor
			// reads the last error that the import recorded.
			if (m_hVolume.IsInvalid)
			{
				throw new Win32Exception();
			}
		}

		/// <summary>
		/// Releases the handle only on the explicit Dispose path. On the finalizer path, the
		/// SafeFileHandle's own finalization closes it. Disposing a SafeHandle a second time does
		/// nothing, so repeated Dispose calls are harmless.
		/// </summary>
		protected virtual void Dispose(Boolean argDisposing)
		{
			if (argDisposing)
			{
				m_hVolume.Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Queried on each access rather than cached, so it reflects the drive at the moment of the
		/// call.
		/// </summary>
		public MediaType DriveType => GetDriveType($"{m_volumeLetter}:");

		/// <summary>
		/// Uses only the first character of the path, so "E:\photos" checks drive E. Null, empty or
		/// whitespace input gives false. A path starting with a space, such as " E:", also gives
		/// false because a space is not a letter.
		/// </summary>
		public static Boolean IsEjectable(String argDir)
		{
			return !String.IsNullOrWhiteSpace(argDir) && IsEjectable(argDir[0]);
		}

		/// <summary>
		/// True only for CD-ROM and removable drive types. A non-letter gives false without any
		/// native call, and no handle is opened.
		/// </summary>
		public static Boolean IsEjectable(Char argDriveLetter)
		{
			if (!Char.IsLetter(argDriveLetter))
			{
				return false;
			}

			var lType = GetDriveType($"{argDriveLetter}:");

			return lType == MediaType.CdRom || lType == MediaType.Removable;
		}

		/// <summary>
		/// Outcome ladder of TryEject. CouldNotUnMount and CouldNotEject are aliases with the same
		/// values as Failed and Unmounted. A switch therefore cannot list an alias alongside its
		/// twin, and ToString on such a value may print either name.
		/// </summary>
		public enum EjectResult
		{
			Failed = 0,
			Unmounted = 1,
			Ejected = 2,
			CouldNotUnMount = Failed,
			CouldNotEject = Unmounted
		}

		/// <summary>
		/// A single attempt with no waiting.
		/// </summary>
		public EjectResult TryEject()
		{
			return TryEject(1, 0);
		}

		/// <summary>
		/// Tries to lock, dismount and eject, and returns how far it got. It returns Failed when
		/// the lock or the dismount fails, Unmounted when the volume was dismounted but the eject
		/// did not succeed, and Ejected when every step succeeded. Any exception, including one
		/// from Thread.Sleep on a negative wait other than -1, becomes Failed. An attempt count of
		/// zero or less skips the lock loop entirely and returns Failed.
		/// </summary>
		public EjectResult TryEject(Int32 argNumberOfAttempts, Int32 argMillisecondsWait)
		{
			var lResult = EjectResult.Failed;
			try
			{
				var lDidLockVolume = false;
				// Retries stop as soon as a lock succeeds. With 3 attempts and a 500 ms wait, the
				// worst case is three lock calls and 1000 ms of sleeping, since the first attempt
				// does not wait.
				for (var lAttempt = 0; lAttempt < argNumberOfAttempts && !lDidLockVolume; lAttempt++)
				{
					if (lAttempt > 0)
					{
						Thread.Sleep(argMillisecondsWait);
					}
					lDidLockVolume = LockVolume();
				}
				// The dismount is tried only while holding the lock. Without the lock, the
				// expression short-circuits to false.
				var lDidDismountVolume = lDidLockVolume && DismountVolume();
				if (lDidDismountVolume)
				{
					lResult = EjectResult.Unmounted;
				}

				// The removal lock is cleared before ejecting. Because of the short-circuit,
				// neither call happens unless the dismount succeeded.
				if (lResult == EjectResult.Unmounted && PreventRemovalOfMedia(false) && EjectMedia())
				{
					lResult = EjectResult.Ejected;
				}
				// Runs whenever the lock was taken, on both success and failure paths, unless an
				// earlier call throws.
				if (lDidLockVolume)
				{
					UnlockVolume();
				}
			}
			catch (Exception)
			{
				// A partial Unmounted result is discarded here, so callers never see progress that
				// was followed by an exception.
				lResult = EjectResult.Failed;
			}
			return lResult;
		}

		/// <summary>
		/// The order must match the native drive-type numbers 0 to 6 returned by GetDriveType,
		/// because the result is taken directly as this enum.
		/// </summary>
		public enum MediaType
		{
			Unknown,
			NoRootDir,
			Removable,
			Fixed,
			Remote,
			CdRom,
			RamDisk
		}

		/// <summary>
		/// Access-right bits for CreateFile. The constructor combines only GenericRead and
		/// GenericWrite.
		/// </summary>
		[Flags]
		enum EFileAccess : uint
		{
			None = 0x00000000,
			GenericRead = 0x80000000,
			GenericWrite = 0x40000000,
			GenericExecute = 0x20000000,
			GenericAll = 0x10000000
		}

		/// <summary>
		/// Flags-and-attributes bits for CreateFile. The constructor passes None, so the handle is
		/// opened for synchronous use.
		/// </summary>
		[Flags]
		enum EFileAttributes : uint
		{
			None = 0x00000000,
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
			WriteThrough = 0x80000000,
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

		/// <summary>
		/// Device-type numbers that form the top sixteen bits of a control code; FileSystem builds
		/// the Fsctl codes below. Each value is a whole device-type number, used alone rather than
		/// OR-ed with others.
		/// </summary>
		[Flags]
		enum EFileDevice : uint
		{
			Beep = 0x00000001,
			CdRom = 0x00000002,
			CdRomFileSytem = 0x00000003,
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
			Ksec = 0x00000039
		}

		/// <summary>
		/// Sharing-mode bits for CreateFile.
		/// </summary>
		[Flags]
		enum EFileShare : uint
		{
			None = 0x00000000,
			Read = 0x00000001,
			Write = 0x00000002,
			Delete = 0x00000004
		}

		/// <summary>
		/// Creation-disposition values. The constructor uses OpenExisting, so a missing device
		/// makes the open fail and nothing is created.
		/// </summary>
		enum ECreationDisposition : uint
		{
			New = 1,
			CreateAlways = 2,
			OpenExisting = 3,
			OpenAlways = 4,
			TruncateExisting = 5
		}

		/// <summary>
		/// Transfer method, stored in the lowest two bits of a control code.
		/// </summary>
		[Flags]
		enum EMethod : uint
		{
			Buffered = 0,
			InDirect = 1,
			OutDirect = 2,
			Neither = 3
		}

		/// <summary>
		/// Control codes built with the platform's layout: device type shifted 16 bits, required
		/// access in bits 14 and 15, function number shifted 2 bits, and transfer method in the low
		/// two bits. This class sends only FsctlLockVolume, FsctlUnlockVolume, FsctlDismountVolume,
		/// DiskMediaRemoval and StorageEjectMedia. The Base members are plain device-type numbers,
		/// not codes that can be sent. StorageBase equals EFileDevice.MassStorage, DiskBase equals
		/// EFileDevice.Disk, and ChangerBase equals EFileDevice.Changer.
		/// </summary>
		[Flags]
		enum EioControlCode : uint
		{
			// https://learn.microsoft.com/en-us/windows/win32/devio/storage-io-control-codes
			StorageBase = 0x0000002D,

			/// <summary>
			/// StorageCheckVerify and StorageCheckVerify2 differ only in the access field (1 versus
			/// 0), which gives two distinct codes for the same function.
			/// </summary>
			StorageCheckVerify = (StorageBase << 16) | (0x0200 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			StorageCheckVerify2 = (StorageBase << 16) | (0x0200 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			StorageMediaRemoval = (StorageBase << 16) | (0x0201 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			/// <summary>
			/// Worked value: (0x2D &lt;&lt; 16) | (0x202 &lt;&lt; 2) | 0 | (1 &lt;&lt; 14) =
			/// 0x2D0000 | 0x808 | 0x4000 = 0x2D4808.
			/// </summary>
			StorageEjectMedia = (StorageBase << 16) | (0x0202 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			StorageLoadMedia = (StorageBase << 16) | (0x0203 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			StorageLoadMedia2 = (StorageBase << 16) | (0x0203 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			StorageReserve = (StorageBase << 16) | (0x0204 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			StorageRelease = (StorageBase << 16) | (0x0205 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			StorageFindNewDevices = (StorageBase << 16) | (0x0206 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			StorageEjectionControl = (StorageBase << 16) | (0x0250 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			StorageMcnControl = (StorageBase << 16) | (0x0251 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			StorageGetMediaTypes = (StorageBase << 16) | (0x0300 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			StorageGetMediaTypesEx = (StorageBase << 16) | (0x0301 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			StorageResetBus = (StorageBase << 16) | (0x0400 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			StorageResetDevice = (StorageBase << 16) | (0x0401 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			StorageGetDeviceNumber = (StorageBase << 16) | (0x0420 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			StoragePredictFailure = (StorageBase << 16) | (0x0440 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			/// <summary>
			/// The obsolete variants reuse the reset function numbers with access 3. They differ
			/// from StorageResetBus and StorageResetDevice only in bits 14 and 15.
			/// </summary>
			StorageObsoleteResetBus = (StorageBase << 16) | (0x0400 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			StorageObsoleteResetDevice = (StorageBase << 16) | (0x0401 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),

			// https://learn.microsoft.com/en-us/windows/win32/devio/disk-management-control-codes
			DiskBase = 7,

			DiskGetDriveGeometry = (DiskBase << 16) | (0x0000 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			DiskGetPartitionInfo = (DiskBase << 16) | (0x0001 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			DiskSetPartitionInfo = (DiskBase << 16) | (0x0002 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			DiskGetDriveLayout = (DiskBase << 16) | (0x0003 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			DiskSetDriveLayout = (DiskBase << 16) | (0x0004 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			DiskVerify = (DiskBase << 16) | (0x0005 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			DiskFormatTracks = (DiskBase << 16) | (0x0006 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			DiskReassignBlocks = (DiskBase << 16) | (0x0007 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			DiskPerformance = (DiskBase << 16) | (0x0008 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			DiskIsWritable = (DiskBase << 16) | (0x0009 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			DiskLogging = (DiskBase << 16) | (0x000a << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			DiskFormatTracksEx = (DiskBase << 16) | (0x000b << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			DiskHistogramStructure = (DiskBase << 16) | (0x000c << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			DiskHistogramData = (DiskBase << 16) | (0x000d << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			DiskHistogramReset = (DiskBase << 16) | (0x000e << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			DiskRequestStructure = (DiskBase << 16) | (0x000f << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			DiskRequestData = (DiskBase << 16) | (0x0010 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			DiskControllerNumber = (DiskBase << 16) | (0x0011 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			DiskSmartGetVersion = (DiskBase << 16) | (0x0020 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			DiskSmartSendDriveCommand = (DiskBase << 16) | (0x0021 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			DiskSmartRcvDriveData = (DiskBase << 16) | (0x0022 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			DiskUpdateDriveSize = (DiskBase << 16) | (0x0032 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			DiskGrowPartition = (DiskBase << 16) | (0x0034 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			DiskGetCacheInformation = (DiskBase << 16) | (0x0035 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			DiskSetCacheInformation = (DiskBase << 16) | (0x0036 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			DiskDeleteDriveLayout = (DiskBase << 16) | (0x0040 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			DiskFormatDrive = (DiskBase << 16) | (0x00F3 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			DiskSenseDevice = (DiskBase << 16) | (0x00F8 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			DiskCheckVerify = (DiskBase << 16) | (0x0200 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			/// <summary>
			/// Sent by PreventRemovalOfMedia: (7 &lt;&lt; 16) | (0x201 &lt;&lt; 2) | (1 &lt;&lt;
			/// 14) = 0x70000 | 0x804 | 0x4000 = 0x74804.
			/// </summary>
			DiskMediaRemoval = (DiskBase << 16) | (0x0201 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			DiskEjectMedia = (DiskBase << 16) | (0x0202 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			DiskLoadMedia = (DiskBase << 16) | (0x0203 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			DiskReserve = (DiskBase << 16) | (0x0204 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			DiskRelease = (DiskBase << 16) | (0x0205 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			DiskFindNewDevices = (DiskBase << 16) | (0x0206 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			DiskGetMediaTypes = (DiskBase << 16) | (0x0300 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),

			// https://learn.microsoft.com/en-us/windows/win32/devio/changer-control-codes
			ChangerBase = 0x00000030,
			/// <summary>
			/// Changer codes use device type 0x30, which matches EFileDevice.Changer.
			/// </summary>
			ChangerGetParameters = (ChangerBase << 16) | (0x0000 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			ChangerGetStatus = (ChangerBase << 16) | (0x0001 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			ChangerGetProductData = (ChangerBase << 16) | (0x0002 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			ChangerSetAccess = (ChangerBase << 16) | (0x0004 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			ChangerGetElementStatus = (ChangerBase << 16) | (0x0005 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			ChangerInitializeElementStatus = (ChangerBase << 16) | (0x0006 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			ChangerSetPosition = (ChangerBase << 16) | (0x0007 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			ChangerExchangeMedium = (ChangerBase << 16) | (0x0008 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			ChangerMoveMedium = (ChangerBase << 16) | (0x0009 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			ChangerReinitializeTarget = (ChangerBase << 16) | (0x000A << 2) | (uint)EMethod.Buffered | (0x0001 << 14),
			ChangerQueryVolumeTags = (ChangerBase << 16) | (0x000B << 2) | (uint)EMethod.Buffered | (0x0003 << 14),

			// https://learn.microsoft.com/en-us/windows/win32/devio/file-system-control-codes
			FsctlRequestOplockLevel1 = ((uint)EFileDevice.FileSystem << 16) | (0 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlRequestOplockLevel2 = ((uint)EFileDevice.FileSystem << 16) | (1 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlRequestBatchOplock = ((uint)EFileDevice.FileSystem << 16) | (2 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlOplockBreakAcknowledge = ((uint)EFileDevice.FileSystem << 16) | (3 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlOpBatchAckClosePending = ((uint)EFileDevice.FileSystem << 16) | (4 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlOplockBreakNotify = ((uint)EFileDevice.FileSystem << 16) | (5 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			/// <summary>
			/// Sent by LockVolume: (9 &lt;&lt; 16) | (6 &lt;&lt; 2) = 0x90000 | 0x18 = 0x90018. The
			/// unlock and dismount codes below differ only in their function numbers, 7 and 8,
			/// giving 0x9001C and 0x90020.
			/// </summary>
			FsctlLockVolume = ((uint)EFileDevice.FileSystem << 16) | (6 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlUnlockVolume = ((uint)EFileDevice.FileSystem << 16) | (7 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlDismountVolume = ((uint)EFileDevice.FileSystem << 16) | (8 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlIsVolumeMounted = ((uint)EFileDevice.FileSystem << 16) | (10 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlIsPathnameValid = ((uint)EFileDevice.FileSystem << 16) | (11 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlMarkVolumeDirty = ((uint)EFileDevice.FileSystem << 16) | (12 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			/// <summary>
			/// Some file-system codes use the Neither method (value 3), so the driver receives the
			/// caller's buffers without a system copy.
			/// </summary>
			FsctlQueryRetrievalPointers = ((uint)EFileDevice.FileSystem << 16) | (14 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlGetCompression = ((uint)EFileDevice.FileSystem << 16) | (15 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlSetCompression = ((uint)EFileDevice.FileSystem << 16) | (16 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			FsctlMarkAsSystemHive = ((uint)EFileDevice.FileSystem << 16) | (19 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlOplockBreakAckNo2 = ((uint)EFileDevice.FileSystem << 16) | (20 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlInvalidateVolumes = ((uint)EFileDevice.FileSystem << 16) | (21 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlQueryFatBpb = ((uint)EFileDevice.FileSystem << 16) | (22 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlRequestFilterOplock = ((uint)EFileDevice.FileSystem << 16) | (23 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlFileSystemGetStatistics = ((uint)EFileDevice.FileSystem << 16) | (24 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlGetNtfsVolumeData = ((uint)EFileDevice.FileSystem << 16) | (25 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlGetNtfsFileRecord = ((uint)EFileDevice.FileSystem << 16) | (26 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlGetVolumeBitmap = ((uint)EFileDevice.FileSystem << 16) | (27 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlGetRetrievalPointers = ((uint)EFileDevice.FileSystem << 16) | (28 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlMoveFile = ((uint)EFileDevice.FileSystem << 16) | (29 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlIsVolumeDirty = ((uint)EFileDevice.FileSystem << 16) | (30 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlGetHfsInformation = ((uint)EFileDevice.FileSystem << 16) | (31 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlAllowExtendedDasdIo = ((uint)EFileDevice.FileSystem << 16) | (32 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlReadPropertyData = ((uint)EFileDevice.FileSystem << 16) | (33 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlWritePropertyData = ((uint)EFileDevice.FileSystem << 16) | (34 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlFindFilesBySid = ((uint)EFileDevice.FileSystem << 16) | (35 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlDumpPropertyData = ((uint)EFileDevice.FileSystem << 16) | (37 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlSetObjectId = ((uint)EFileDevice.FileSystem << 16) | (38 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlGetObjectId = ((uint)EFileDevice.FileSystem << 16) | (39 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlDeleteObjectId = ((uint)EFileDevice.FileSystem << 16) | (40 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlSetReparsePoint = ((uint)EFileDevice.FileSystem << 16) | (41 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlGetReparsePoint = ((uint)EFileDevice.FileSystem << 16) | (42 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlDeleteReparsePoint = ((uint)EFileDevice.FileSystem << 16) | (43 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlEnumUsnData = ((uint)EFileDevice.FileSystem << 16) | (44 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlSecurityIdCheck = ((uint)EFileDevice.FileSystem << 16) | (45 << 2) | (uint)EMethod.Neither | (0x0001 << 14),
			FsctlReadUsnJournal = ((uint)EFileDevice.FileSystem << 16) | (46 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlSetObjectIdExtended = ((uint)EFileDevice.FileSystem << 16) | (47 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlCreateOrGetObjectId = ((uint)EFileDevice.FileSystem << 16) | (48 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlSetSparse = ((uint)EFileDevice.FileSystem << 16) | (49 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlSetZeroData = ((uint)EFileDevice.FileSystem << 16) | (50 << 2) | (uint)EMethod.Buffered | (0x0002 << 14),
			FsctlQueryAllocatedRanges = ((uint)EFileDevice.FileSystem << 16) | (51 << 2) | (uint)EMethod.Neither | (0x0001 << 14),
			FsctlEnableUpgrade = ((uint)EFileDevice.FileSystem << 16) | (52 << 2) | (uint)EMethod.Buffered | (0x0002 << 14),
			FsctlSetEncryption = ((uint)EFileDevice.FileSystem << 16) | (53 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlEncryptionFsctlIo = ((uint)EFileDevice.FileSystem << 16) | (54 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlWriteRawEncrypted = ((uint)EFileDevice.FileSystem << 16) | (55 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlReadRawEncrypted = ((uint)EFileDevice.FileSystem << 16) | (56 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlCreateUsnJournal = ((uint)EFileDevice.FileSystem << 16) | (57 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlReadFileUsnData = ((uint)EFileDevice.FileSystem << 16) | (58 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlWriteUsnCloseRecord = ((uint)EFileDevice.FileSystem << 16) | (59 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlExtendVolume = ((uint)EFileDevice.FileSystem << 16) | (60 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlQueryUsnJournal = ((uint)EFileDevice.FileSystem << 16) | (61 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlDeleteUsnJournal = ((uint)EFileDevice.FileSystem << 16) | (62 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlMarkHandle = ((uint)EFileDevice.FileSystem << 16) | (63 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlSisCopyFile = ((uint)EFileDevice.FileSystem << 16) | (64 << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			FsctlSisLinkFiles = ((uint)EFileDevice.FileSystem << 16) | (65 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			FsctlHsmMsg = ((uint)EFileDevice.FileSystem << 16) | (66 << 2) | (uint)EMethod.Buffered | (0x0003 << 14),
			FsctlNssControl = ((uint)EFileDevice.FileSystem << 16) | (67 << 2) | (uint)EMethod.Buffered | (0x0002 << 14),
			FsctlHsmData = ((uint)EFileDevice.FileSystem << 16) | (68 << 2) | (uint)EMethod.Neither | (0x0003 << 14),
			FsctlRecallFile = ((uint)EFileDevice.FileSystem << 16) | (69 << 2) | (uint)EMethod.Neither | (0x0000 << 14),
			FsctlNssRcontrol = ((uint)EFileDevice.FileSystem << 16) | (70 << 2) | (uint)EMethod.Buffered | (0x0001 << 14),

			// https://learn.microsoft.com/en-us/windows/win32/devio/video-port-control-codes
			VideoQuerySupportedBrightness = (35u << 16) | ((0x125) << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			/// <summary>
			/// 35u is the Video device type (EFileDevice.Video is 0x23). These brightness codes
			/// share device type and method and differ only in function number.
			/// </summary>
			VideoQueryDisplayBrightness = (35u << 16) | ((0x126) << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
			VideoSetDisplayBrightness = (35u << 16) | ((0x127) << 2) | (uint)EMethod.Buffered | (0x0000 << 14),
		}
	}
}
