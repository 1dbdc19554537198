/*
 * Wraps a core file record as the public file item: it creates an empty file on disk, refreshes
 * the record, and exposes name, extension, length and modification date from that record. The name
 * getters return empty strings when the core item is null, while Length and DateModified return 0
 * and null when the item is invalid.
 */
using System;
using ALLATO.FileSystem.Core;
using ALLATO.FileSystem.Enums;

namespace ALLATO.FileSystem
{
    internal class File : FileSystemInfoItem<ICoreFileSystemFile>, IFileInfo
    {
        public File(ICoreFileSystemFile coreFile, FileSystem fileSystem)
            : base(coreFile, fileSystem)
        {
        }
        /// <summary>
        /// Returns false for an invalid item or a blank path. System.IO.File.Create truncates an
        /// existing file to zero length. The stream stays open while the record is refreshed and is
        /// disposed on return, and Exists is read from the refreshed record.
        /// </summary>
        public override bool Create()
        {
            String path = FileSystemPath;
            if (!IsInvalid && !string.IsNullOrWhiteSpace(path))
            {
                using (System.IO.File.Create(path))
                {
                    // Update record so we know its details
                    if (CoreItem.IsOnline)
                    {
                        CoreItem.FileSystem.LoadItemAttributes(CoreItem, System.Threading.CancellationToken.None, DateTime.Now);
                    }
                    else
                    {
                        CoreItem.ValidateOfflineState(IntPtr.Zero, System.Threading.CancellationToken.None, DateTime.Now);
                    }
                    return CoreItem.Exists;
                }
            }
            else
            {
                return false;
            }
        }
        protected override IFileSystemInfoNotificationEventArgs GetComparisonArgs(ICoreFileSystemFile oldItem, ICoreFileSystemFile newItem)
        {
            // Both items are cast to the concrete core type, so any other implementation of the
            // interface throws here; null items pass the cast.
            return CoreFileSystemFile.GetComparisonArgs((CoreFileSystemFile)oldItem, (CoreFileSystemFile)newItem);
        }
        public override bool IsRoot
        {
            get
            {
                // A file is never a root, whatever its core record says.
                return false;
            }
        }
        public string FileName
        {
            get
            {
                return CoreItem == null ? string.Empty : CoreItem.FileNameFull;
            }
        }
        public string FileNameWithoutExtension
        {
            get
            {
                return CoreItem == null ? string.Empty : CoreItem.FileNameWithoutExtension;
            }
        }
        public string Extension
        {
            get
            {
                return CoreItem == null ? string.Empty : CoreItem.Extension;
            }
        }
        public Int64 Length
        {
            get
            {
                return IsInvalid ? 0 : CoreItem.Length;
            }
        }
        public DateTime? DateModified
        {
            get
            {
                return IsInvalid ? null : CoreItem.DateModified;
            }
        }
    }
}
