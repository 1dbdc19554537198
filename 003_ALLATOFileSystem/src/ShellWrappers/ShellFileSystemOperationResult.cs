using ALLATO.Framework;
using System.Linq;

namespace ALLATO.FileSystem.ShellWrappers
{
    /// <summary>
    /// The ShellFileSystemOperationResult enumeration represents possible result codes of a shell file system operation.
    /// </summary>
    internal enum ShellFileSystemOperationResult : uint
    {
        /// <summary>
        /// The operation was successful.
        /// </summary>
        DE_RESULT_OK = 0x0000,
        /// <summary>
        /// The source and destination files are the same file.
        /// </summary>
        [EnumDescription("The source and destination files are the same file.")]
        DE_SAMEFILE = 0x0071,
        /// <summary>
        /// Multiple file paths were specified in the source buffer, but only one destination file path.
        /// </summary>
        [EnumDescription("Multiple file paths were specified in the source buffer, but only one destination file path.")]
        DE_MANYSRC1DEST = 0x0072,
        /// <summary>
        /// Rename operation was specified but the destination path is a different directory. Use the move operation instead.
        /// </summary>
        [EnumDescription("Rename operation was specified but the destination path is a different directory. Use the move operation instead.")]
        DE_DIFFDIR = 0x0073,
        /// <summary>
        /// The source is a root directory, which cannot be moved or renamed.
        /// </summary>
        [EnumDescription("The source is a root directory, which cannot be moved or renamed.")]
        DE_ROOTDIR = 0x0074,
        /// <summary>
        /// he operation was canceled by the user, or silently canceled if the appropriate flags were supplied.
        /// </summary>
        [EnumDescription("he operation was canceled by the user, or silently canceled if the appropriate flags were supplied.")]
        DE_OPCANCELLED = 0x0075,
        /// <summary>
        /// The destination is a sub tree of the source.
        /// </summary>
        [EnumDescription("The destination is a sub tree of the source.")]
        DE_DESTSUBTREE = 0x0076,
        /// <summary>
        /// Security settings denied access to the source.
        /// </summary>
        [EnumDescription("Security settings denied access to the source.")]
        DE_ACCESSDENIEDSRC = 0x0078,
        /// <summary>
        /// The source or destination path exceeded or would exceed MAX_PATH.
        /// </summary>
        [EnumDescription("The source or destination path exceeded or would exceed MAX_PATH.")]
        DE_PATHTOODEEP = 0x0079,
        /// <summary>
        /// The operation involved multiple destination paths, which can fail in the case of a move operation.
        /// </summary>
        [EnumDescription("The operation involved multiple destination paths, which can fail in the case of a move operation.")]
        DE_MANYDEST = 0x007a,
        /// <summary>
        /// The path in the source or destination or both was invalid.
        /// </summary>
        [EnumDescription("The path in the source or destination or both was invalid.")]
        DE_INVALIDFILES = 0x007c,
        /// <summary>
        /// The source and destination have the same parent folder.
        /// </summary>
        [EnumDescription("The source and destination have the same parent folder.")]
        DE_DESTSAMETREE = 0x007d,
        /// <summary>
        /// The destination path is an existing file.
        /// </summary>
        [EnumDescription("The destination path is an existing file.")]
        DE_FLDDESTISFILE = 0x007e,
        /// <summary>
        /// The destination path is an existing folder.
        /// </summary>
        [EnumDescription("The destination path is an existing folder.")]
        DE_FILEDESTISFLD = 0x0080,
        /// <summary>
        /// The name of the file exceeds MAX_PATH.
        /// </summary>
        [EnumDescription("The name of the file exceeds MAX_PATH.")]
        DE_FILENAMETOOLONG = 0x0081,
        /// <summary>
        /// The destination is a read-only CD-ROM, possibly unformatted.
        /// </summary>
        [EnumDescription("The destination is a read-only CD-ROM, possibly unformatted.")]
        DE_DEST_IS_CDROM = 0x0082,
        /// <summary>
        /// The destination is a read-only DVD, possibly unformatted.
        /// </summary>
        [EnumDescription("The destination is a read-only DVD, possibly unformatted.")]
        DE_DEST_IS_DVD = 0x0083,
        /// <summary>
        /// The destination is a writable CD-ROM, possibly unformatted.
        /// </summary>
        [EnumDescription("The destination is a writable CD-ROM, possibly unformatted.")]
        DE_DEST_IS_CDRECORD = 0x0084,
        /// <summary>
        /// The file involved in the operation is too large for the destination media or file system.
        /// </summary>
        [EnumDescription("The file involved in the operation is too large for the destination media or file system.")]
        DE_FILE_TOO_LARGE = 0x0085,
        /// <summary>
        /// The source is a read-only CD-ROM, possibly unformatted.
        /// </summary>
        [EnumDescription("The source is a read-only CD-ROM, possibly unformatted.")]
        DE_SRC_IS_CDROM = 0x0086,
        /// <summary>
        /// The source is a read-only DVD, possibly unformatted.
        /// </summary>
        [EnumDescription("The source is a read-only DVD, possibly unformatted.")]
        DE_SRC_IS_DVD = 0x0087,
        /// <summary>
        /// The source is a writable CD-ROM, possibly unformatted.
        /// </summary>
        [EnumDescription("The source is a writable CD-ROM, possibly unformatted.")]
        DE_SRC_IS_CDRECORD = 0x0088,
        /// <summary>
        /// MAX_PATH was exceeded during the operation.
        /// </summary>
        [EnumDescription("MAX_PATH was exceeded during the operation.")]
        DE_ERROR_MAX = 0x00b7,
        /// <summary>
        /// An unknown error occurred.
        /// </summary>
        [EnumDescription("An unknown error occurred.")]
        DE_UNKNOWN = 0x0402,
        /// <summary>
        /// An unspecified error occurred on the destination.
        /// </summary>
        [EnumDescription("An unspecified error occurred on the destination.")]
        ERRORONDEST = 0x10000,
        /// <summary>
        /// Destination is a root directory and cannot be renamed.
        /// </summary>
        [EnumDescription("Destination is a root directory and cannot be renamed.")]
        DE_ROOTDIRERRORONDEST = 0x10074,
        /// <summary>
        /// The operation completed successfully.
        /// </summary>
        [EnumDescription("The operation completed successfully.")]
        ERROR_SUCCESS = 0x000,
        /// <summary>
        /// Incorrect function.
        /// </summary>
        [EnumDescription("Incorrect function.")]
        ERROR_INVALID_FUNCTION = 0x001,
        /// <summary>
        /// The system cannot find the file specified.
        /// </summary>
        [EnumDescription("The system cannot find the file specified.")]
        ERROR_FILE_NOT_FOUND = 0x002,
        /// <summary>
        /// The system cannot find the path specified.
        /// </summary>
        [EnumDescription("The system cannot find the path specified.")]
        ERROR_PATH_NOT_FOUND = 0x003,
        /// <summary>
        /// The system cannot open the file.
        /// </summary>
        [EnumDescription("The system cannot open the file.")]
        ERROR_TOO_MANY_OPEN_FILES = 0x004,
        /// <summary>
        /// Access is denied.
        /// </summary>
        [EnumDescription("Access is denied.")]
        ERROR_ACCESS_DENIED = 0x005,
        /// <summary>
        /// The handle is invalid.
        /// </summary>
        [EnumDescription("The handle is invalid.")]
        ERROR_INVALID_HANDLE = 0x006,
        /// <summary>
        /// The storage control blocks were destroyed.
        /// </summary>
        [EnumDescription("The storage control blocks were destroyed.")]
        ERROR_ARENA_TRASHED = 0x007,
        /// <summary>
        /// Not enough storage is available to process this command.
        /// </summary>
        [EnumDescription("Not enough storage is available to process this command.")]
        ERROR_NOT_ENOUGH_MEMORY = 0x008,
        /// <summary>
        /// The storage control block address is invalid.
        /// </summary>
        [EnumDescription("The storage control block address is invalid.")]
        ERROR_INVALID_BLOCK = 0x009,
        /// <summary>
        /// The environment is incorrect.
        /// </summary>
        [EnumDescription("The environment is incorrect.")]
        ERROR_BAD_ENVIRONMENT = 0x00a,
        /// <summary>
        /// An attempt was made to load a program with an incorrect format.
        /// </summary>
        [EnumDescription("An attempt was made to load a program with an incorrect format.")]
        ERROR_BAD_FORMAT = 0x00b,
        /// <summary>
        /// The access code is invalid.
        /// </summary>
        [EnumDescription("The access code is invalid.")]
        ERROR_INVALID_ACCESS = 0x00c,
        /// <summary>
        /// The data is invalid.
        /// </summary>
        [EnumDescription("The data is invalid.")]
        ERROR_INVALID_DATA = 0x00d,
        /// <summary>
        /// Not enough storage is available to complete this operation.
        /// </summary>
        [EnumDescription("Not enough storage is available to complete this operation.")]
        ERROR_OUTOFMEMORY = 0x00e,
        /// <summary>
        /// The system cannot find the drive specified.
        /// </summary>
        [EnumDescription("The system cannot find the drive specified.")]
        ERROR_INVALID_DRIVE = 0x00f,
        /// <summary>
        /// The directory cannot be removed.
        /// </summary>
        [EnumDescription("The directory cannot be removed.")]
        ERROR_CURRENT_DIRECTORY = 0x010,
        /// <summary>
        /// The system cannot move the file to a different disk drive.
        /// </summary>
        [EnumDescription("The system cannot move the file to a different disk drive.")]
        ERROR_NOT_SAME_DEVICE = 0x011,
        /// <summary>
        /// There are no more files.
        /// </summary>
        [EnumDescription("There are no more files.")]
        ERROR_NO_MORE_FILES = 0x012,
        /// <summary>
        /// The media is write protected.
        /// </summary>
        [EnumDescription("The media is write protected.")]
        ERROR_WRITE_PROTECT = 0x013,
        /// <summary>
        /// The system cannot find the device specified.
        /// </summary>
        [EnumDescription("The system cannot find the device specified.")]
        ERROR_BAD_UNIT = 0x014,
        /// <summary>
        /// The device is not ready.
        /// </summary>
        [EnumDescription("The device is not ready.")]
        ERROR_NOT_READY = 0x015,
        /// <summary>
        /// The device does not recognize the command.
        /// </summary>
        [EnumDescription("The device does not recognize the command.")]
        ERROR_BAD_COMMAND = 0x016,
        /// <summary>
        /// Data error ;.
        /// </summary>
        [EnumDescription("Data error ;.")]
        ERROR_CRC = 0x017,
        /// <summary>
        /// The program issued a command but the command length is incorrect.
        /// </summary>
        [EnumDescription("The program issued a command but the command length is incorrect.")]
        ERROR_BAD_LENGTH = 0x018,
        /// <summary>
        /// The drive cannot locate a specific area or track on the disk.
        /// </summary>
        [EnumDescription("The drive cannot locate a specific area or track on the disk.")]
        ERROR_SEEK = 0x019,
        /// <summary>
        /// The specified disk or diskette cannot be accessed.
        /// </summary>
        [EnumDescription("The specified disk or diskette cannot be accessed.")]
        ERROR_NOT_DOS_DISK = 0x01a,
        /// <summary>
        /// The drive cannot find the sector requested.
        /// </summary>
        [EnumDescription("The drive cannot find the sector requested.")]
        ERROR_SECTOR_NOT_FOUND = 0x01b,
        /// <summary>
        /// The printer is out of paper.
        /// </summary>
        [EnumDescription("The printer is out of paper.")]
        ERROR_OUT_OF_PAPER = 0x01c,
        /// <summary>
        /// The system cannot write to the specified device.
        /// </summary>
        [EnumDescription("The system cannot write to the specified device.")]
        ERROR_WRITE_FAULT = 0x01d,
        /// <summary>
        /// The system cannot read from the specified device.
        /// </summary>
        [EnumDescription("The system cannot read from the specified device.")]
        ERROR_READ_FAULT = 0x01e,
        /// <summary>
        /// A device attached to the system is not functioning.
        /// </summary>
        [EnumDescription("A device attached to the system is not functioning.")]
        ERROR_GEN_FAILURE = 0x01f,
        /// <summary>
        /// The process cannot access the file because it is being used by another process.
        /// </summary>
        [EnumDescription("The process cannot access the file because it is being used by another process.")]
        ERROR_SHARING_VIOLATION = 0x020,
        /// <summary>
        /// The process cannot access the file because another process has locked a portion of the file.
        /// </summary>
        [EnumDescription("The process cannot access the file because another process has locked a portion of the file.")]
        ERROR_LOCK_VIOLATION = 0x021,
        /// <summary>
        /// The wrong diskette is in the drive. Insert %2 ; into drive %1.
        /// </summary>
        [EnumDescription("The wrong diskette is in the drive. Insert %2 ; into drive %1.")]
        ERROR_WRONG_DISK = 0x022,
        /// <summary>
        /// Too many files opened for sharing.
        /// </summary>
        [EnumDescription("Too many files opened for sharing.")]
        ERROR_SHARING_BUFFER_EXCEEDED = 0x024,
        /// <summary>
        /// Reached the end of the file.
        /// </summary>
        [EnumDescription("Reached the end of the file.")]
        ERROR_HANDLE_EOF = 0x026,
        /// <summary>
        /// The disk is full.
        /// </summary>
        [EnumDescription("The disk is full.")]
        ERROR_HANDLE_DISK_FULL = 0x027,
        /// <summary>
        /// The request is not supported.
        /// </summary>
        [EnumDescription("The request is not supported.")]
        ERROR_NOT_SUPPORTED = 0x032,
        /// <summary>
        /// Windows cannot find the network path. Verify that the network path is correct and the destination computer is not busy or turned off. If Windows still cannot find the network path, contact your network administrator.
        /// </summary>
        [EnumDescription($"Windows cannot find the network path. Verify that the network path is correct and the destination computer is not busy or turned off. If Windows still cannot find the network path, contact your network administrator.")]
        ERROR_REM_NOT_LIST = 0x033,
        /// <summary>
        /// You were not connected because a duplicate name exists on the network. If joining a domain, go to System in Control Panel to change the computer name and try again. If joining a workgroup, choose another workgroup name.
        /// </summary>
        [EnumDescription($"You were not connected because a duplicate name exists on the network. If joining a domain, go to System in Control Panel to change the computer name and try again. If joining a workgroup, choose another workgroup name.")]
        ERROR_DUP_NAME = 0x034,
        /// <summary>
        /// The network path was not found.
        /// </summary>
        [EnumDescription("The network path was not found.")]
        ERROR_BAD_NETPATH = 0x035,
        /// <summary>
        /// The network is busy.
        /// </summary>
        [EnumDescription("The network is busy.")]
        ERROR_NETWORK_BUSY = 0x036,
        /// <summary>
        /// The specified network resource or device is no longer available.
        /// </summary>
        [EnumDescription("The specified network resource or device is no longer available.")]
        ERROR_DEV_NOT_EXIST = 0x037,
        /// <summary>
        /// The network BIOS command limit has been reached.
        /// </summary>
        [EnumDescription("The network BIOS command limit has been reached.")]
        ERROR_TOO_MANY_CMDS = 0x038,
        /// <summary>
        /// A network adapter hardware error occurred.
        /// </summary>
        [EnumDescription("A network adapter hardware error occurred.")]
        ERROR_ADAP_HDW_ERR = 0x039,
        /// <summary>
        /// The specified server cannot perform the requested operation.
        /// </summary>
        [EnumDescription("The specified server cannot perform the requested operation.")]
        ERROR_BAD_NET_RESP = 0x03a,
        /// <summary>
        /// An unexpected network error occurred.
        /// </summary>
        [EnumDescription("An unexpected network error occurred.")]
        ERROR_UNEXP_NET_ERR = 0x03b,
        /// <summary>
        /// The remote adapter is not compatible.
        /// </summary>
        [EnumDescription("The remote adapter is not compatible.")]
        ERROR_BAD_REM_ADAP = 0x03c,
        /// <summary>
        /// The printer queue is full.
        /// </summary>
        [EnumDescription("The printer queue is full.")]
        ERROR_PRINTQ_FULL = 0x03d,
        /// <summary>
        /// Space to store the file waiting to be printed is not available on the server.
        /// </summary>
        [EnumDescription("Space to store the file waiting to be printed is not available on the server.")]
        ERROR_NO_SPOOL_SPACE = 0x03e,
        /// <summary>
        /// Your file waiting to be printed was deleted.
        /// </summary>
        [EnumDescription("Your file waiting to be printed was deleted.")]
        ERROR_PRINT_CANCELLED = 0x03f,
        /// <summary>
        /// The specified network name is no longer available.
        /// </summary>
        [EnumDescription("The specified network name is no longer available.")]
        ERROR_NETNAME_DELETED = 0x040,
        /// <summary>
        /// Network access is denied.
        /// </summary>
        [EnumDescription("Network access is denied.")]
        ERROR_NETWORK_ACCESS_DENIED = 0x041,
        /// <summary>
        /// The network resource type is not correct.
        /// </summary>
        [EnumDescription("The network resource type is not correct.")]
        ERROR_BAD_DEV_TYPE = 0x042,
        /// <summary>
        /// The network name cannot be found.
        /// </summary>
        [EnumDescription("The network name cannot be found.")]
        ERROR_BAD_NET_NAME = 0x043,
        /// <summary>
        /// The name limit for the local computer network adapter card was exceeded.
        /// </summary>
        [EnumDescription("The name limit for the local computer network adapter card was exceeded.")]
        ERROR_TOO_MANY_NAMES = 0x044,
        /// <summary>
        /// The network BIOS session limit was exceeded.
        /// </summary>
        [EnumDescription("The network BIOS session limit was exceeded.")]
        ERROR_TOO_MANY_SESS = 0x045,
        /// <summary>
        /// The remote server has been paused or is in the process of being started.
        /// </summary>
        [EnumDescription("The remote server has been paused or is in the process of being started.")]
        ERROR_SHARING_PAUSED = 0x046,
        /// <summary>
        /// No more connections can be made to this remote computer at this time because there are already as many connections as the computer can accept.
        /// </summary>
        [EnumDescription($"No more connections can be made to this remote computer at this time because there are already as many connections as the computer can accept.")]
        ERROR_REQ_NOT_ACCEP = 0x047,
        /// <summary>
        /// The specified printer or disk device has been paused.
        /// </summary>
        [EnumDescription("The specified printer or disk device has been paused.")]
        ERROR_REDIR_PAUSED = 0x048,
        /// <summary>
        /// The file exists.
        /// </summary>
        [EnumDescription("The file exists.")]
        ERROR_FILE_EXISTS = 0x050,
        /// <summary>
        /// The directory or file cannot be created.
        /// </summary>
        [EnumDescription("The directory or file cannot be created.")]
        ERROR_CANNOT_MAKE = 0x052,
        /// <summary>
        /// Fail on INT 24.
        /// </summary>
        [EnumDescription("Fail on INT 24.")]
        ERROR_FAIL_I24 = 0x053,
        /// <summary>
        /// Storage to process this request is not available.
        /// </summary>
        [EnumDescription("Storage to process this request is not available.")]
        ERROR_OUT_OF_STRUCTURES = 0x054,
        /// <summary>
        /// The local device name is already in use.
        /// </summary>
        [EnumDescription("The local device name is already in use.")]
        ERROR_ALREADY_ASSIGNED = 0x055,
        /// <summary>
        /// The specified network password is not correct.
        /// </summary>
        [EnumDescription("The specified network password is not correct.")]
        ERROR_INVALID_PASSWORD = 0x056,
        /// <summary>
        /// The parameter is incorrect.
        /// </summary>
        [EnumDescription("The parameter is incorrect.")]
        ERROR_INVALID_PARAMETER = 0x057,
        /// <summary>
        /// A write fault occurred on the network.
        /// </summary>
        [EnumDescription("A write fault occurred on the network.")]
        ERROR_NET_WRITE_FAULT = 0x058,
        /// <summary>
        /// The system cannot start another process at this time.
        /// </summary>
        [EnumDescription("The system cannot start another process at this time.")]
        ERROR_NO_PROC_SLOTS = 0x059,
        /// <summary>
        /// Cannot create another system semaphore.
        /// </summary>
        [EnumDescription("Cannot create another system semaphore.")]
        ERROR_TOO_MANY_SEMAPHORES = 0x064,
        /// <summary>
        /// The exclusive semaphore is owned by another process.
        /// </summary>
        [EnumDescription("The exclusive semaphore is owned by another process.")]
        ERROR_EXCL_SEM_ALREADY_OWNED = 0x065,
        /// <summary>
        /// The semaphore is set and cannot be closed.
        /// </summary>
        [EnumDescription("The semaphore is set and cannot be closed.")]
        ERROR_SEM_IS_SET = 0x066,
        /// <summary>
        /// The semaphore cannot be set again.
        /// </summary>
        [EnumDescription("The semaphore cannot be set again.")]
        ERROR_TOO_MANY_SEM_REQUESTS = 0x067,
        /// <summary>
        /// Cannot request exclusive semaphores at interrupt time.
        /// </summary>
        [EnumDescription("Cannot request exclusive semaphores at interrupt time.")]
        ERROR_INVALID_AT_INTERRUPT_TIME = 0x068,
        /// <summary>
        /// The previous ownership of this semaphore has ended.
        /// </summary>
        [EnumDescription("The previous ownership of this semaphore has ended.")]
        ERROR_SEM_OWNER_DIED = 0x069,
        /// <summary>
        /// Insert the diskette for drive %1.
        /// </summary>
        [EnumDescription("Insert the diskette for drive %1.")]
        ERROR_SEM_USER_LIMIT = 0x06a,
        /// <summary>
        /// The program stopped because an alternate diskette was not inserted.
        /// </summary>
        [EnumDescription("The program stopped because an alternate diskette was not inserted.")]
        ERROR_DISK_CHANGE = 0x06b,
        /// <summary>
        /// The disk is in use or locked by another process.
        /// </summary>
        [EnumDescription("The disk is in use or locked by another process.")]
        ERROR_DRIVE_LOCKED = 0x06c,
        /// <summary>
        /// The pipe has been ended.
        /// </summary>
        [EnumDescription("The pipe has been ended.")]
        ERROR_BROKEN_PIPE = 0x06d,
        /// <summary>
        /// The system cannot open the device or file specified.
        /// </summary>
        [EnumDescription($"The system cannot open the device or file specified.")]
        ERROR_OPEN_FAILED = 0x06e,
        /// <summary>
        /// The file name is too long.
        /// </summary>
        [EnumDescription("The file name is too long.")]
        ERROR_BUFFER_OVERFLOW = 0x06f,
        /// <summary>
        /// There is not enough space on the disk.
        /// </summary>
        [EnumDescription("There is not enough space on the disk.")]
        ERROR_DISK_FULL = 0x070,
        /// <summary>
        /// The system does not support the command requested.
        /// </summary>
        [EnumDescription("The system does not support the command requested.")]
        ERROR_BAD_DRIVER_LEVEL = 0x077,
        /// <summary>
        /// The filename, directory name, or volume label syntax is incorrect.
        /// </summary>
        [EnumDescription($"The filename, directory name, or volume label syntax is incorrect.")]
        ERROR_INVALID_NAME = 0x07b,
        /// <summary>
        /// The specified procedure could not be found.
        /// </summary>
        [EnumDescription(@"The specified procedure could not be found.")]
        ERROR_PROC_NOT_FOUND = 0x07f,
        /// <summary>
        /// The system tried to delete the substitution of a drive that is not substituted.
        /// </summary>
        [EnumDescription("The system tried to delete the substitution of a drive that is not substituted.")]
        ERROR_NOT_SUBSTED = 0x089,
        /// <summary>
        /// The system tried to join a drive to a directory on a joined drive.
        /// </summary>
        [EnumDescription("The system tried to join a drive to a directory on a joined drive.")]
        ERROR_JOIN_TO_JOIN = 0x08a,
        /// <summary>
        /// The system tried to substitute a drive to a directory on a substituted drive.
        /// </summary>
        [EnumDescription("The system tried to substitute a drive to a directory on a substituted drive.")]
        ERROR_SUBST_TO_SUBST = 0x08b,
        /// <summary>
        /// The system tried to join a drive to a directory on a substituted drive.
        /// </summary>
        [EnumDescription("The system tried to join a drive to a directory on a substituted drive.")]
        ERROR_JOIN_TO_SUBST = 0x08c,
        /// <summary>
        /// The system tried to SUBST a drive to a directory on a joined drive.
        /// </summary>
        [EnumDescription("The system tried to SUBST a drive to a directory on a joined drive.")]
        ERROR_SUBST_TO_JOIN = 0x08d,
        /// <summary>
        /// The system cannot perform a JOIN or SUBST at this time.
        /// </summary>
        [EnumDescription("The system cannot perform a JOIN or SUBST at this time.")]
        ERROR_BUSY_DRIVE = 0x08e,
        /// <summary>
        /// The system cannot join or substitute a drive to or for a directory on the same drive.
        /// </summary>
        [EnumDescription("The system cannot join or substitute a drive to or for a directory on the same drive.")]
        ERROR_SAME_DRIVE = 0x08f,
        /// <summary>
        /// The directory is not a subdirectory of the root directory.
        /// </summary>
        [EnumDescription("The directory is not a subdirectory of the root directory.")]
        ERROR_DIR_NOT_ROOT = 0x090,
        /// <summary>
        /// The directory is not empty.
        /// </summary>
        [EnumDescription("The directory is not empty.")]
        ERROR_DIR_NOT_EMPTY = 0x091,
        /// <summary>
        /// The path specified is being used in a substitute.
        /// </summary>
        [EnumDescription("The path specified is being used in a substitute.")]
        ERROR_IS_SUBST_PATH = 0x092,
        /// <summary>
        /// Not enough resources are available to process this command.
        /// </summary>
        [EnumDescription("Not enough resources are available to process this command.")]
        ERROR_IS_JOIN_PATH = 0x093,
        /// <summary>
        /// The path specified cannot be used at this time.
        /// </summary>
        [EnumDescription("The path specified cannot be used at this time.")]
        ERROR_PATH_BUSY = 0x094,
        /// <summary>
        /// An attempt was made to join or substitute a drive for which a directory on the drive is the target of a previous substitute.
        /// </summary>
        [EnumDescription("An attempt was made to join or substitute a drive for which a directory on the drive is the target of a previous substitute.")]
        ERROR_IS_SUBST_TARGET = 0x095,
        /// <summary>
        /// System trace information was not specified in your CONFIG.SYS file, or tracing is disallowed.
        /// </summary>
        [EnumDescription($"System trace information was not specified in your CONFIG.SYS file, or tracing is disallowed.")]
        ERROR_SYSTEM_TRACE = 0x096,
        /// <summary>
        /// The number of specified semaphore events for DosMuxSemWait is not correct.
        /// </summary>
        [EnumDescription("The number of specified semaphore events for DosMuxSemWait is not correct.")]
        ERROR_INVALID_EVENT_COUNT = 0x097,
        /// <summary>
        /// DosMuxSemWait did not execute; too many semaphores are already set.
        /// </summary>
        [EnumDescription("DosMuxSemWait did not execute; too many semaphores are already set.")]
        ERROR_TOO_MANY_MUXWAITERS = 0x098,
        /// <summary>
        /// The DosMuxSemWait list is not correct.
        /// </summary>
        [EnumDescription($"The DosMuxSemWait list is not correct.")]
        ERROR_INVALID_LIST_FORMAT = 0x099,
        /// <summary>
        /// The volume label you entered exceeds the label character limit of the target file system.
        /// </summary>
        [EnumDescription($"The volume label you entered exceeds the label character limit of the target file system.")]
        ERROR_LABEL_TOO_LONG = 0x09a,
        /// <summary>
        /// Cannot create another thread.
        /// </summary>
        [EnumDescription("Cannot create another thread.")]
        ERROR_TOO_MANY_TCBS = 0x09b,
        /// <summary>
        /// The recipient process has refused the signal.
        /// </summary>
        [EnumDescription("The recipient process has refused the signal.")]
        ERROR_SIGNAL_REFUSED = 0x09c,
        /// <summary>
        /// The segment is already discarded and cannot be locked.
        /// </summary>
        [EnumDescription("The segment is already discarded and cannot be locked.")]
        ERROR_DISCARDED = 0x09d,
        /// <summary>
        /// The segment is already unlocked.
        /// </summary>
        [EnumDescription("The segment is already unlocked.")]
        ERROR_NOT_LOCKED = 0x09e,
        /// <summary>
        /// The address for the thread ID is not correct.
        /// </summary>
        [EnumDescription($"The address for the thread ID is not correct.")]
        ERROR_BAD_THREADID_ADDR = 0x09f,
        /// <summary>
        /// One or more arguments are not correct.
        /// </summary>
        [EnumDescription("One or more arguments are not correct.")]
        ERROR_BAD_ARGUMENTS = 0x0a0,
        /// <summary>
        /// The specified path is invalid.
        /// </summary>
        [EnumDescription("The specified path is invalid.")]
        ERROR_BAD_PATHNAME = 0x0a1,
        /// <summary>
        /// A signal is already pending.
        /// </summary>
        [EnumDescription("A signal is already pending.")]
        ERROR_SIGNAL_PENDING = 0x0a2,
        /// <summary>
        /// No more threads can be created in the system.
        /// </summary>
        [EnumDescription("No more threads can be created in the system.")]
        ERROR_MAX_THRDS_REACHED = 0x0a4,
        /// <summary>
        /// Unable to lock a region of a file.
        /// </summary>
        [EnumDescription("Unable to lock a region of a file.")]
        ERROR_LOCK_FAILED = 0x0a7,
        /// <summary>
        /// The requested resource is in use.
        /// </summary>
        [EnumDescription("The requested resource is in use.")]
        ERROR_BUSY = 0x0aa,
        /// <summary>
        /// A lock request was not outstanding for the supplied cancel region.
        /// </summary>
        [EnumDescription("A lock request was not outstanding for the supplied cancel region.")]
        ERROR_CANCEL_VIOLATION = 0x0ad,
        /// <summary>
        /// The file system does not support atomic changes to the lock type.
        /// </summary>
        [EnumDescription("The file system does not support atomic changes to the lock type.")]
        ERROR_ATOMIC_LOCKS_NOT_SUPPORTED = 0x0ae,
        /// <summary>
        /// The system detected a segment number that was not correct.
        /// </summary>
        [EnumDescription("The system detected a segment number that was not correct.")]
        ERROR_INVALID_SEGMENT_NUMBER = 0x0b4,
        /// <summary>
        /// The operating system cannot run %1.
        /// </summary>
        [EnumDescription("The operating system cannot run %1.")]
        ERROR_INVALID_ORDINAL = 0x0b6,
        /// <summary>
        /// The flag passed is not correct.
        /// </summary>
        [EnumDescription("The flag passed is not correct.")]
        ERROR_INVALID_FLAG_NUMBER = 0x0ba,
        /// <summary>
        /// The specified system semaphore name was not found.
        /// </summary>
        [EnumDescription("The specified system semaphore name was not found.")]
        ERROR_SEM_NOT_FOUND = 0x0bb,
        /// <summary>
        /// The operating system cannot run %1.
        /// </summary>
        [EnumDescription("The operating system cannot run %1.")]
        ERROR_INVALID_STARTING_CODESEG = 0x0bc,
        /// <summary>
        /// The operating system cannot run %1.
        /// </summary>
        [EnumDescription("The operating system cannot run %1.")]
        ERROR_INVALID_STACKSEG = 0x0bd,
        /// <summary>
        /// The operating system cannot run %1.
        /// </summary>
        [EnumDescription("The operating system cannot run %1.")]
        ERROR_INVALID_MODULETYPE = 0x0be,
        /// <summary>
        /// Cannot run %1 in Win32 mode.
        /// </summary>
        [EnumDescription("Cannot run %1 in Win32 mode.")]
        ERROR_INVALID_EXE_SIGNATURE = 0x0bf,
        /// <summary>
        /// The operating system cannot run %1.
        /// </summary>
        [EnumDescription("The operating system cannot run %1.")]
        ERROR_EXE_MARKED_INVALID = 0x0c0,
        /// <summary>
        /// is not a valid Win32 application.
        /// </summary>
        [EnumDescription($"is not a valid Win32 application.")]
        ERROR_BAD_EXE_FORMAT = 0x0c1,
        /// <summary>
        /// The operating system cannot run %1.
        /// </summary>
        [EnumDescription("The operating system cannot run %1.")]
        ERROR_ITERATED_DATA_EXCEEDS_64k = 0x0c2,
        /// <summary>
        /// The operating system cannot run %1.
        /// </summary>
        [EnumDescription("The operating system cannot run %1.")]
        ERROR_INVALID_MINALLOCSIZE = 0x0c3,
        /// <summary>
        /// The operating system cannot run this application program.
        /// </summary>
        [EnumDescription("The operating system cannot run this application program.")]
        ERROR_DYNLINK_FROM_INVALID_RING = 0x0c4,
        /// <summary>
        /// The operating system is not presently configured to run this application.
        /// </summary>
        [EnumDescription("The operating system is not presently configured to run this application.")]
        ERROR_IOPL_NOT_ENABLED = 0x0c5,
        /// <summary>
        /// The operating system cannot run %1.
        /// </summary>
        [EnumDescription("The operating system cannot run %1.")]
        ERROR_INVALID_SEGDPL = 0x0c6,
        /// <summary>
        /// The operating system cannot run this application program.
        /// </summary>
        [EnumDescription("The operating system cannot run this application program.")]
        ERROR_AUTODATASEG_EXCEEDS_64k = 0x0c7,
        /// <summary>
        /// The code segment cannot be greater than or equal to 64K.
        /// </summary>
        [EnumDescription("The code segment cannot be greater than or equal to 64K.")]
        ERROR_RING2SEG_MUST_BE_MOVABLE = 0x0c8,
        /// <summary>
        /// The operating system cannot run %1.
        /// </summary>
        [EnumDescription("The operating system cannot run %1.")]
        ERROR_RELOC_CHAIN_XEEDS_SEGLIM = 0x0c9,
        /// <summary>
        /// The operating system cannot run %1.
        /// </summary>
        [EnumDescription("The operating system cannot run %1.")]
        ERROR_INFLOOP_IN_RELOC_CHAIN = 0x0ca,
        /// <summary>
        /// The system could not find the environment option that was entered.
        /// </summary>
        [EnumDescription("The system could not find the environment option that was entered.")]
        ERROR_ENVVAR_NOT_FOUND = 0x0cb,
        /// <summary>
        /// No process in the command subtree has a signal handler.
        /// </summary>
        [EnumDescription("No process in the command subtree has a signal handler.")]
        ERROR_NO_SIGNAL_SENT = 0x0cd,
        /// <summary>
        /// The filename or extension is too long.
        /// </summary>
        [EnumDescription("The filename or extension is too long.")]
        ERROR_FILENAME_EXCED_RANGE = 0x0ce,
        /// <summary>
        /// The ring 2 stack is in use.
        /// </summary>
        [EnumDescription("The ring 2 stack is in use.")]
        ERROR_RING2_STACK_IN_USE = 0x0cf,
        /// <summary>
        /// The global filename characters, * or ?, are entered incorrectly or too many global filename characters are specified.
        /// </summary>
        [EnumDescription($"The global filename characters, * or ?, are entered incorrectly or too many global filename characters are specified.")]
        ERROR_META_EXPANSION_TOO_LONG = 0x0d0,
        /// <summary>
        /// The signal being posted is not correct.
        /// </summary>
        [EnumDescription("The signal being posted is not correct.")]
        ERROR_INVALID_SIGNAL_NUMBER = 0x0d1,
        /// <summary>
        /// The signal handler cannot be set.
        /// </summary>
        [EnumDescription("The signal handler cannot be set.")]
        ERROR_THREAD_1_INACTIVE = 0x0d2,
        /// <summary>
        /// The segment is locked and cannot be reallocated.
        /// </summary>
        [EnumDescription("The segment is locked and cannot be reallocated.")]
        ERROR_LOCKED = 0x0d4,
        /// <summary>
        /// Too many dynamic-link modules are attached to this program or dynamic-link module.
        /// </summary>
        [EnumDescription($"Too many dynamic-link modules are attached to this program or dynamic-link module.")]
        ERROR_TOO_MANY_MODULES = 0x0d6,
        /// <summary>
        /// Cannot nest calls to LoadModule.
        /// </summary>
        [EnumDescription("Cannot nest calls to LoadModule.")]
        ERROR_NESTING_NOT_ALLOWED = 0x0d7,
        /// <summary>
        /// The version of %1 is not compatible with the version you're running. Check your computer's system information to see whether you need a x86 ; or x64 ; version of the program, and then contact the software publisher.
        /// </summary>
        [EnumDescription($"The version of %1 is not compatible with the version you're running. Check your computer's system information to see whether you need a x86 ; or x64 ; version of the program, and then contact the software publisher.")]
        ERROR_EXE_MACHINE_TYPE_MISMATCH = 0x0d8,
        /// <summary>
        /// The image file %1 is signed, unable to modify.
        /// </summary>
        [EnumDescription("The image file %1 is signed, unable to modify.")]
        ERROR_EXE_CANNOT_MODIFY_SIGNED_BINARY = 0x0d9,
        /// <summary>
        /// The image file %1 is strong signed, unable to modify.
        /// </summary>
        [EnumDescription($"The image file %1 is strong signed, unable to modify.")]
        ERROR_EXE_CANNOT_MODIFY_STRONG_SIGNED_BINARY = 0x0da,
        /// <summary>
        /// This file is checked out or locked for editing by another user.
        /// </summary>
        [EnumDescription("This file is checked out or locked for editing by another user.")]
        ERROR_FILE_CHECKED_OUT = 0x0dc,
        /// <summary>
        /// The file must be checked out before saving changes.
        /// </summary>
        [EnumDescription("The file must be checked out before saving changes.")]
        ERROR_CHECKOUT_REQUIRED = 0x0dd,
        /// <summary>
        /// The file type being saved or retrieved has been blocked.
        /// </summary>
        [EnumDescription("The file type being saved or retrieved has been blocked.")]
        ERROR_BAD_FILE_TYPE = 0x0de,
        /// <summary>
        /// The file size exceeds the limit allowed and cannot be saved.
        /// </summary>
        [EnumDescription("The file size exceeds the limit allowed and cannot be saved.")]
        ERROR_FILE_TOO_LARGE = 0x0df,
        /// <summary>
        /// Access Denied. Before opening files in this location, you must first add the web site to your trusted sites list, browse to the web site, and select the option to login automatically.
        /// </summary>
        [EnumDescription($"Access Denied. Before opening files in this location, you must first add the web site to your trusted sites list, browse to the web site, and select the option to login automatically.")]
        ERROR_FORMS_AUTH_REQUIRED = 0x0e0,
        /// <summary>
        /// Operation did not complete successfully because the file contains a virus.
        /// </summary>
        [EnumDescription("Operation did not complete successfully because the file contains a virus.")]
        ERROR_VIRUS_INFECTED = 0x0e1,
        /// <summary>
        /// This file contains a virus and cannot be opened. Due to the nature of this virus, the file has been removed from this location.
        /// </summary>
        [EnumDescription("This file contains a virus and cannot be opened. Due to the nature of this virus, the file has been removed from this location.")]
        ERROR_VIRUS_DELETED = 0x0e2,
        /// <summary>
        /// The pipe is local.
        /// </summary>
        [EnumDescription("The pipe is local.")]
        ERROR_PIPE_LOCAL = 0x0e5,
        /// <summary>
        /// The pipe state is invalid.
        /// </summary>
        [EnumDescription("The pipe state is invalid.")]
        ERROR_BAD_PIPE = 0x0e6,
        /// <summary>
        /// All pipe instances are busy.
        /// </summary>
        [EnumDescription("All pipe instances are busy.")]
        ERROR_PIPE_BUSY = 0x0e7,
        /// <summary>
        /// The pipe is being closed.
        /// </summary>
        [EnumDescription("The pipe is being closed.")]
        ERROR_NO_DATA = 0x0e8,
        /// <summary>
        /// No process is on the other end of the pipe.
        /// </summary>
        [EnumDescription("No process is on the other end of the pipe.")]
        ERROR_PIPE_NOT_CONNECTED = 0x0e9,
        /// <summary>
        /// More data is available.
        /// </summary>
        [EnumDescription("More data is available.")]
        ERROR_MORE_DATA = 0x0ea,
        /// <summary>
        /// The session was canceled.
        /// </summary>
        [EnumDescription("The session was canceled.")]
        ERROR_VC_DISCONNECTED = 0x0f0,
        /// <summary>
        /// The specified extended attribute name was invalid.
        /// </summary>
        [EnumDescription("The specified extended attribute name was invalid.")]
        ERROR_INVALID_EA_NAME = 0x0fe,
        /// <summary>
        /// The extended attributes are inconsistent.
        /// </summary>
        [EnumDescription("The extended attributes are inconsistent.")]
        ERROR_EA_LIST_INCONSISTENT = 0x0ff,
        /// <summary>
        /// The wait operation timed out.
        /// </summary>
        [EnumDescription("The wait operation timed out.")]
        WAIT_TIMEOUT = 0x102,
        /// <summary>
        /// No more data is available.
        /// </summary>
        [EnumDescription("No more data is available.")]
        ERROR_NO_MORE_ITEMS = 0x103,
        /// <summary>
        /// The copy functions cannot be used.
        /// </summary>
        [EnumDescription("The copy functions cannot be used.")]
        ERROR_CANNOT_COPY = 0x10a,
        /// <summary>
        /// The directory name is invalid.
        /// </summary>
        [EnumDescription("The directory name is invalid.")]
        ERROR_DIRECTORY = 0x10b,
        /// <summary>
        /// The extended attributes did not fit in the buffer.
        /// </summary>
        [EnumDescription("The extended attributes did not fit in the buffer.")]
        ERROR_EAS_DIDNT_FIT = 0x113,
        /// <summary>
        /// The extended attribute file on the mounted file system is corrupt.
        /// </summary>
        [EnumDescription("The extended attribute file on the mounted file system is corrupt.")]
        ERROR_EA_FILE_CORRUPT = 0x114,
        /// <summary>
        /// The extended attribute table file is full.
        /// </summary>
        [EnumDescription("The extended attribute table file is full.")]
        ERROR_EA_TABLE_FULL = 0x115,
        /// <summary>
        /// The specified extended attribute handle is invalid.
        /// </summary>
        [EnumDescription("The specified extended attribute handle is invalid.")]
        ERROR_INVALID_EA_HANDLE = 0x116,
        /// <summary>
        /// The mounted file system does not support extended attributes.
        /// </summary>
        [EnumDescription("The mounted file system does not support extended attributes.")]
        ERROR_EAS_NOT_SUPPORTED = 0x11a,
        /// <summary>
        /// Attempt to release mutex not owned by caller.
        /// </summary>
        [EnumDescription("Attempt to release mutex not owned by caller.")]
        ERROR_NOT_OWNER = 0x120,
        /// <summary>
        /// Too many posts were made to a semaphore.
        /// </summary>
        [EnumDescription("Too many posts were made to a semaphore.")]
        ERROR_TOO_MANY_POSTS = 0x12a,
        /// <summary>
        /// Only part of a ReadProcessMemory or WriteProcessMemory request was completed.
        /// </summary>
        [EnumDescription($"Only part of a ReadProcessMemory or WriteProcessMemory request was completed.")]
        ERROR_PARTIAL_COPY = 0x12b,
        /// <summary>
        /// The oplock request is denied.
        /// </summary>
        [EnumDescription("The oplock request is denied.")]
        ERROR_OPLOCK_NOT_GRANTED = 0x12c,
        /// <summary>
        /// An invalid oplock acknowledgment was received by the system.
        /// </summary>
        [EnumDescription($"An invalid oplock acknowledgment was received by the system.")]
        ERROR_INVALID_OPLOCK_PROTOCOL = 0x12d,
        /// <summary>
        /// The volume is too fragmented to complete this operation.
        /// </summary>
        [EnumDescription("The volume is too fragmented to complete this operation.")]
        ERROR_DISK_TOO_FRAGMENTED = 0x12e,
        /// <summary>
        /// The file cannot be opened because it is in the process of being deleted.
        /// </summary>
        [EnumDescription("The file cannot be opened because it is in the process of being deleted.")]
        ERROR_DELETE_PENDING = 0x12f,
        /// <summary>
        /// Short name settings may not be changed on this volume due to the global registry setting.
        /// </summary>
        [EnumDescription($"Short name settings may not be changed on this volume due to the global registry setting.")]
        ERROR_INCOMPATIBLE_WITH_GLOBAL_SHORT_NAME_REGISTRY_SETTING = 0x130,
        /// <summary>
        /// Short names are not enabled on this volume.
        /// </summary>
        [EnumDescription("Short names are not enabled on this volume.")]
        ERROR_SHORT_NAMES_NOT_ENABLED_ON_VOLUME = 0x131,
        /// <summary>
        /// The security stream for the given volume is in an inconsistent state. Please run CHKDSK on the volume.
        /// </summary>
        [EnumDescription($"The security stream for the given volume is in an inconsistent state. Please run CHKDSK on the volume.")]
        ERROR_SECURITY_STREAM_IS_INCONSISTENT = 0x132,
        /// <summary>
        /// A requested file lock operation cannot be processed due to an invalid byte range.
        /// </summary>
        [EnumDescription("A requested file lock operation cannot be processed due to an invalid byte range.")]
        ERROR_INVALID_LOCK_RANGE = 0x133,
        /// <summary>
        /// The subsystem needed to support the image type is not present.
        /// </summary>
        [EnumDescription("The subsystem needed to support the image type is not present.")]
        ERROR_IMAGE_SUBSYSTEM_NOT_PRESENT = 0x134,
        /// <summary>
        /// The specified file already has a notification GUID associated with it.
        /// </summary>
        [EnumDescription($"The specified file already has a notification GUID associated with it.")]
        ERROR_NOTIFICATION_GUID_ALREADY_DEFINED = 0x135,
        /// <summary>
        /// The system cannot find message text for message number 0x%1 in the message file for %2.
        /// </summary>
        [EnumDescription($"The system cannot find message text for message number 0x%1 in the message file for %2.")]
        ERROR_MR_MID_NOT_FOUND = 0x13d,
        /// <summary>
        /// The scope specified was not found.
        /// </summary>
        [EnumDescription("The scope specified was not found.")]
        ERROR_SCOPE_NOT_FOUND = 0x13e,
        /// <summary>
        /// No action was taken as a system reboot is required.
        /// </summary>
        [EnumDescription("No action was taken as a system reboot is required.")]
        ERROR_FAIL_NOACTION_REBOOT = 0x15e,
        /// <summary>
        /// The shutdown operation failed.
        /// </summary>
        [EnumDescription("The shutdown operation failed.")]
        ERROR_FAIL_SHUTDOWN = 0x15f,
        /// <summary>
        /// The restart operation failed.
        /// </summary>
        [EnumDescription("The restart operation failed.")]
        ERROR_FAIL_RESTART = 0x160,
        /// <summary>
        /// The maximum number of sessions has been reached.
        /// </summary>
        [EnumDescription("The maximum number of sessions has been reached.")]
        ERROR_MAX_SESSIONS_REACHED = 0x161,
        /// <summary>
        /// The thread is already in background processing mode.
        /// </summary>
        [EnumDescription("The thread is already in background processing mode.")]
        ERROR_THREAD_MODE_ALREADY_BACKGROUND = 0x190,
        /// <summary>
        /// The thread is not in background processing mode.
        /// </summary>
        [EnumDescription("The thread is not in background processing mode.")]
        ERROR_THREAD_MODE_NOT_BACKGROUND = 0x191,
        /// <summary>
        /// The process is already in background processing mode.
        /// </summary>
        [EnumDescription("The process is already in background processing mode.")]
        ERROR_PROCESS_MODE_ALREADY_BACKGROUND = 0x192,
        /// <summary>
        /// The process is not in background processing mode.
        /// </summary>
        [EnumDescription("The process is not in background processing mode.")]
        ERROR_PROCESS_MODE_NOT_BACKGROUND = 0x193,
        /// <summary>
        /// Attempt to access invalid address.
        /// </summary>
        [EnumDescription("Attempt to access invalid address.")]
        ERROR_INVALID_ADDRESS = 0x1e7,
    }
}
