/*
 * Declares what a core directory adds to a core item: its child directories and files as arrays, a
 * root flag, a content-change event, lookup of children by parsing name, and creation of a new
 * subdirectory.
 */
using System;
using System.Threading;
using ALLATO.FileSystem.ShellWrappers;
using ALLATO.FileSystem.Enums;

namespace ALLATO.FileSystem.Core
{
    /// <summary>
    /// The handler receives the directory that raises it, the child item affected, and the
    /// notification arguments with the operation and name details.
    /// </summary>
    internal delegate void CoreDirectoryContentChangedHandler(CoreFileSystemDirectory argSender, CoreFileSystemItemBase argAffectedItem, IFileSystemInfoNotificationEventArgs argS);
    
    internal interface ICoreFileSystemDirectory : ICoreFileSystemItem
    {
        Boolean AttributeHasSubFolder { get; }

        ICoreFileSystemDirectory[] Directories { get; }
        
        ICoreFileSystemFile[] Files { get; }

        Boolean IsRoot { get; }

        event CoreDirectoryContentChangedHandler ContentChanged;
        
        ICoreFileSystemDirectory GetDirectoryByParsingName(String argParsingName, IntPtr argHwnd, Boolean argLoadIfNotCached, Boolean argLoadOnlyExistingItems, CancellationToken argCancelToken);
        
        ICoreFileSystemFile GetFileByParsingName(String argParsingName, IntPtr argHwnd, Boolean argLoadIfNotCached, Boolean argLoadOnlyExistingItems, CancellationToken argCancelToken);

        Boolean InternalUseOnlyValidateChildOfflineState(CoreFileSystemItemBase argCoreFileSystemItemBase, IntPtr argHwnd, CancellationToken argToken);

        Boolean IsEqualTo(ICoreFileSystemDirectory argOther, Boolean argFileSystemLocationOnly);

        /// <summary>
        /// Besides the Boolean result, the name given to the new directory comes back through
        /// argNewName.
        /// </summary>
        Boolean CreateNewDirectory(IntPtr argHwnd, out String argNewName);

        /// <summary>
        /// argImmediate defaults to true when omitted.
        /// </summary>
        Boolean IsParentTo(String argAbsoluteFileSystemPath, Boolean argImmediate = true);
    }
}
