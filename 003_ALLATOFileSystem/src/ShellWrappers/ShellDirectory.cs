#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;

using ALLATO.FileSystem.ShellWrappers.Internals;
using ALLATO.FileSystem.ShellWrappers.NativeMethods;

#endregion

namespace ALLATO.FileSystem.ShellWrappers
{
    /// <summary>
    /// Represents a shell item which is a directory.
    /// </summary>
    internal class ShellDirectory : ShellItem
    {
        /// <summary>
        /// Creates a <see cref="ShellDirectory"/> from a given <see cref="Pidl"/>.
        /// </summary>
        /// <param name="pidl">The <see cref="Pidl"/> to create this item from.</param>
        internal ShellDirectory(Pidl pidl)
            : base(pidl)
        {
        }

        /// <summary>
        /// Creates a new ShellDirectory wrapping an existing ShellItem.
        /// </summary>
        /// <param name="itemUnknown">The ShellItem to wrap.</param>
        internal ShellDirectory(ShellItemUnknown itemUnknown)
            : base(itemUnknown)
        {
        }

        /// <summary>
        /// A validator decides per child whether GetItems yields it; a null validator yields every
        /// child.
        /// </summary>
        private delegate bool ShellItemValidation(ShellFolderHandle shellFolderHandle, Pidl child);

        /// <summary>
        /// Both folders and non-folders are listed; INIT_ON_FIRST_NEXT lets the shell delay its
        /// setup until the first Next call.
        /// </summary>
        private SHCONTF StandardEnumFlags => SHCONTF.SHCONTF_FOLDERS | SHCONTF.SHCONTF_NONFOLDERS | SHCONTF.SHCONTF_INIT_ON_FIRST_NEXT;

        /// <summary>
        /// Gets the child items of this <see cref="ShellDirectory"/>.
        /// </summary>
        /// <param name="hwnd">A window handle, used by certain call to the API. The
        /// default of <c>0</c> can be used in most cases.</param>
        /// <param name="enableAsync"><c>true</c> to request an asynchronous enumeration.</param>
        /// <param name="cancellationToken">Indicates to halt the enumeration.</param>
        /// <returns>The child items of this <see cref="ShellDirectory"/>.</returns>
        internal IEnumerable<KeyValuePair<ShellItemUnknown, bool>> GetContents(IntPtr hwnd, bool enableAsync, System.Threading.CancellationToken cancellationToken)
        {
            // Invalid items and simple items cannot be enumerated, so they yield nothing.
            if (IsValid == false) yield break;
            if (IsSimple) yield break;

            var flags = StandardEnumFlags;

            if (enableAsync)
                flags |= SHCONTF.SHCONTF_ENABLE_ASYNC;

            // Each child from GetItems is already combined with this folder's pidl, making it an
            // absolute pidl.
            foreach (Pidl child in GetItems(hwnd, flags, null, cancellationToken))
            {
                if (child == null) continue;
                if (child.IsInvalid) continue;
                if (cancellationToken.IsCancellationRequested) break;

                using (ShellItemHandle childItem = Shell32Dll.SHCreateShellItemPub(child))
                {
                    if (childItem == null) continue;

                    SFGAO attributes;
                    // Children whose attributes cannot be read are skipped instead of ending the
                    // enumeration.
                    if (!childItem.GetAttributes(FileAttributesCondition | DirectoryAttirbutesCondition, out attributes)) continue;

                    // The bool in each pair is true when the child's attributes mark it as a
                    // directory.
                    yield return new KeyValuePair<ShellItemUnknown, bool>(new ShellItemUnknown(child), IsDirectory(attributes));

                }
            }
        }


        /// <summary>
        /// The attribute mask is passed by ref; the shell narrows it to the flags that actually
        /// apply to this child.
        /// </summary>
        static private bool IsFileValidation(ShellFolderHandle shellFolderHandle, Pidl child)
        {
            var attributes = FileAttributesCondition;
            return shellFolderHandle.GetAttributesOf(child, ref attributes) &&
                   IsFile(attributes);
        }

        static private bool IsDirectoryValidation(ShellFolderHandle shellFolderHandle, Pidl child)
        {
            var attributes = DirectoryAttirbutesCondition;
            return shellFolderHandle.GetAttributesOf(child, ref attributes) &&
                   IsDirectory(attributes);
        }

        /// <summary>
        /// Retrieves a direct child item by its name.  No tilde (~) expansion or 
        /// relative path navigation can be performed.  Only direct children of
        /// this <see cref="ShellDirectory"/> will be found.
        /// </summary>
        /// <param name="name">The name of the child item.</param>
        /// <returns>A ShellItemUnknown from the given name.  The COM object will be 
        /// typed as IShellItem or IShellItem2 and only the FILESYSTEM and FOLDER properties 
        /// will be available (this is a limitation of the API call).  Generally we will
        /// want to get more information than this and so users will want to call Unsimplify
        /// on the result.</returns>
        public ShellItemUnknown GetSimpleItemByName(string name)
        {
            // A name made only of separators is rejected; a null name throws on Trim.
            if (IsValid == false) return null;

            if (String.IsNullOrWhiteSpace(name.Trim(Path.DirectorySeparatorChar))) return null;

            string parentFilePath = FileSystemPath;
            if (parentFilePath == null) return null;

            // When the parent has no file system path, the name is used as given; otherwise it is
            // joined to the parent path.
            Pidl itemPidl = Shell32Dll.SHSimpleIDListFromPathPub(string.IsNullOrWhiteSpace(parentFilePath) ? name : Path.Combine(parentFilePath, name));

            if (itemPidl == null || itemPidl.IsInvalid)
                return null;

            var item = new ShellItemUnknown(itemPidl);
            // A result with no file system path under a parent that has one is not treated as a
            // real child.
            if (item.FileSystemPath == String.Empty && FileSystemPath != String.Empty)
                return null;

            return item;
        }

        /// <summary>
        /// The folder flag is false on every failure path; it can be true only when the name
        /// parses.
        /// </summary>
        public ShellItemUnknown GetItemByName(IntPtr hwnd, string name, ref SFGAO attributesToRetrieve, out bool isFolder)
        {
            isFolder = false;

            if (IsValid == false || string.IsNullOrEmpty(name)) return null;

            if (IsSimple ) return null;

            using (ShellItemHandle childItem = Shell32Dll.SHCreateShellItemPub(Pidl))
            {
                if (childItem == null) return null;

                using (ShellFolderHandle folder = childItem.BindToShellFolder())
                {
                    if (folder == null) return null;

                    Pidl fileNamePidl;
                    // ParseDisplayName gives a pidl relative to the folder, so it is combined with
                    // this folder's pidl below.
                    if (folder.ParseDisplayName(hwnd, IntPtr.Zero, name, out fileNamePidl, ref attributesToRetrieve))
                    {
                        // wrong object
                        if (fileNamePidl == null || fileNamePidl.IsInvalid)
                            return null;

                        // The folder test must run before the relative pidl is disposed, because
                        // it needs the folder and the relative pidl together.
                        isFolder = IsDirectoryValidation(folder, fileNamePidl);

                        Pidl fullPidl = Shell32Dll.ILCombinePub(Pidl, fileNamePidl);
                        // The combined pidl is a separate object, so the relative one can be
                        // released here.
                        fileNamePidl.Dispose();

                        if (fullPidl == null || fullPidl.IsInvalid)
                            return null;

                        return new ShellItemUnknown(fullPidl);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Cancellation is checked before each shell call and before each Next, so a cancel stops
        /// the listing between items.
        /// </summary>
        private IEnumerable<Pidl> GetItems(IntPtr hwnd, SHCONTF flags, ShellItemValidation validator, System.Threading.CancellationToken cancellationToken)
        {
            if (IsValid == false) yield break;

            if (IsSimple) yield break;

            using (ShellItemHandle item = Shell32Dll.SHCreateShellItemPub(Pidl))
            {
                if (item == null) yield break;

                if (cancellationToken.IsCancellationRequested) yield break;

                using (ShellFolderHandle folder = item.BindToShellFolder())
                {
                    if (folder == null) yield break;

                    if (cancellationToken.IsCancellationRequested) yield break;

                    using (EnumIDListHandle idListHandle = folder.EnumObjects(hwnd, flags))
                    {
                        if (cancellationToken.IsCancellationRequested || idListHandle == null) yield break;

                        // Null entries from Next are skipped; each accepted entry is returned as
                        // an absolute pidl.
                        while (cancellationToken.IsCancellationRequested == false && idListHandle.Next(out Pidl childPidl) )
                        {
                            if (childPidl == null) continue;

                            using (childPidl)
                            {
                                if (validator == null || validator(folder, childPidl))
                                    yield return Shell32Dll.ILCombinePub(Pidl, childPidl);
                            }
                        }
                    }
                }
            }
        }

        /// <summary> Determines whether the absoluteItemFilesystemPath represents the parent of the item represented by this ShellItem. </summary>
        /// <param name="absoluteItemFilesystemPath">The file system path to check for being a parent.</param>
        /// <param name="immediate">If set to <c>true</c>,  only immediate child's (descendants) are included.</param>
        /// <returns> True - absoluteItemFilesystemPath is the real parent (file system path) to this ShellItem. </returns>
        public bool IsParentTo(string absoluteItemFilesystemPath, bool immediate)
        {
            // A blank path or an invalid item is never a parent match.
            if(string.IsNullOrWhiteSpace(absoluteItemFilesystemPath) || IsValid==false) return false;

            // In non-immediate mode, a root counts as the parent of any path, without comparing
            // paths.
            if (!immediate && IsRoot)
                return true;

            string thisShellFsPath = FileSystemPath;

            // some root folders have no filesystem path, use another way to check
            if (string.IsNullOrWhiteSpace(thisShellFsPath))
            {
                // Without a file system path, the check compares pidls; the given path is parsed
                // into a simple pidl for that.
                using (Pidl givenItemPidl = Shell32Dll.SHSimpleIDListFromPathPub(absoluteItemFilesystemPath))
                {
                    if (givenItemPidl == null)
                        return false;

                    return Shell32Dll.ILIsParentPub(Pidl, givenItemPidl, immediate);
                }

            }

            // A string comparison is enough once both sides have file system paths.
            return Utilities.IsParentTo(thisShellFsPath, absoluteItemFilesystemPath, immediate);
        }

        /// <summary>
        /// Gets the properties of a <see cref="ShellItemUnknown"/>.
        /// </summary>
        /// <param name="attributesMask">The properties to pull information on.</param>
        /// <param name="presentAttributes">The properties that are available for this <see cref="ShellDirectory"/>.</param>
        /// <returns><c>true</c> on success.</returns>
        internal override bool GetAttributes(SFGAO attributesMask, out SFGAO presentAttributes)
        {
            // The directory flags are always requested so the folder check below can run, even if
            // the caller did not ask for them.
            SFGAO actualMask = attributesMask | DirectoryAttirbutesCondition;
            if (base.GetAttributes(actualMask, out presentAttributes) == false)
                return false;

            // Simple items skip the folder check, since their attributes are limited.
            if (IsSimple == false)
                if (IsDirectory(presentAttributes) == false)
                {
                    // A non-directory item is reported as a failure with no attributes.
                    presentAttributes = default(SFGAO);
                    return false;
                }

            // The added directory flags are masked off, so the caller gets only what it asked for.
            presentAttributes = presentAttributes & attributesMask;

            return true;
        }
    }
}
