/*
 * Decides which folders may become session folder collections, creates collections for a folder
 * tree, and removes collections that no longer belong. Creation walks the tree breadth first and
 * leaves the actual work to caller callbacks. The deletion methods filter the caller's collections
 * by path and hand each match to a delete callback. The create and delete checks share IsTrash and
 * IsPartOfOutputFoldersHierarchy, so both apply the same trash and output-folder rules. Callback
 * failures during deletion are logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework;
using ALLATO.Framework.Collections;

namespace ALLATO.Core.Utilities
{
    public static class SessionFolderCollectionHelper
    {
        /// <summary>
        /// Rejects null parameters, a missing path, the trash folder, anything inside the output
        /// folder hierarchy when one is given, and cache settings folders.
        /// </summary>
        public static bool CanCreateCollection(ICollectionCreationParameters argParameters, IFolderCollection argTrashCollection, string argOutputCollectionPath)
        {
            if (argParameters == null)
            {
                return false;
            }

            var path = string.Empty;

            // FolderPath wins over Folder, and a Folder that is not a file system directory
            // contributes its ParsingPath instead of its FileSystemPath.
            if (!argParameters.FolderPath.IsNullOrEmpty())
            {
                path = argParameters.FolderPath;
            }
            else if (argParameters.Folder != null)
            {
                path = argParameters.Folder.IsFileSystemDirectory ? argParameters.Folder.FileSystemPath : argParameters.Folder.ParsingPath;
            }

            if (path.IsNullOrEmpty())
            {
                return false;
            }

            if (IsTrash(argTrashCollection, path))
            {
                return false;
            }

            if (argOutputCollectionPath != null && IsPartOfOutputFoldersHierarchy(argOutputCollectionPath, path))
            {
                return false;
            }

            if (PathHelper.IsCacheSettingsFolder(path))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Visits argParentPath and then its subfolders one depth level at a time, asking
        /// argCanCreateSessionFolderCollection before each new child collection. A refused child is
        /// not descended into, while a child that already has a collection is still walked. A
        /// failure to list the parent ends the run, but a failure to list a child only drops that
        /// branch.
        /// </summary>
        public static void CreateAllCollections(
            string argParentPath,
            bool argCreateOnlyChildren,
            IEnumerable<string> argAllSessionFolderCollectionPaths,
            Func<string, bool> argCanCreateSessionFolderCollection,
            Action<string> argOnCreateSessionFolderCollection)
        {
            if (argParentPath.IsNullOrEmpty() || argAllSessionFolderCollectionPaths == null)
            {
                return;
            }

            // The parent gets no permission check. It is skipped when argCreateOnlyChildren is set
            // or when a collection already exists for it.
            if (!argCreateOnlyChildren && !CollectionExists(argParentPath, argAllSessionFolderCollectionPaths))
            {
                argOnCreateSessionFolderCollection.Invoke(argParentPath);
            }

            List<string> paths = new List<string>();

            try
            {
                paths = new List<string>(Directory.GetDirectories(argParentPath));
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.General, "Session folder creation, could not find directories of parent path " + argParentPath + " due to " + ex.Message);
                return;
            }

            while (paths.Any())
            {
                List<string> nextPaths = new List<string>();

                foreach (string path in paths)
                {
                    // Starting at true means folders that already have collections keep their
                    // subfolders in the walk.
                    bool success = true;
                    if (!CollectionExists(path, argAllSessionFolderCollectionPaths))
                    {
                        success = argCanCreateSessionFolderCollection.Invoke(path);

                        if (success)
                        {
                            argOnCreateSessionFolderCollection.Invoke(path);
                        }
                    }

                    try
                    {
                        if (success)
                        {
                            nextPaths.AddRange(Directory.GetDirectories(path));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.General, "Session folder creation, could not find directories of parent path " + path + " due to " + ex.Message);
                    }
                }

                // Each pass replaces the current level with the next one, so the loop ends once a
                // level lists no subfolders.
                paths = nextPaths;
            }
        }

        /// <summary>
        /// Deletes collections whose folder no longer exists, is the trash, or lies in the output
        /// folder hierarchy. Collections with an empty path are never touched.
        /// </summary>
        public static void DeleteNotNeededCollections(
            IEnumerable<ISessionFolderCollection> argAllSessionFolderCollections,
            Action<ISessionFolderCollection> argOnDelete,
            IFolderCollection argTrashCollection,
            string argOutputCollectionPath)
        {
            if (argAllSessionFolderCollections == null || !argAllSessionFolderCollections.Any())
            {
                return;
            }

            // OrderByDescending reads the whole source before the first callback runs. Descending
            // order puts D:\Shoot\Day1 ahead of D:\Shoot, because the shorter prefix sorts first.
            foreach (ISessionFolderCollection collection in
                argAllSessionFolderCollections.OrderByDescending(collection => collection.AbsoluteFileSystemPath)
                    .Where(col => !col.AbsoluteFileSystemPath.IsNullOrEmpty()
                    && (!Directory.Exists(col.AbsoluteFileSystemPath) ||
                    IsTrash(argTrashCollection, col.AbsoluteFileSystemPath) ||
                    IsPartOfOutputFoldersHierarchy(argOutputCollectionPath, col.AbsoluteFileSystemPath))))
            {
                // invoked with order by descending so that nested session folder collections will be deleted before their parent folders
                try
                {
                    argOnDelete.Invoke(collection);
                }
                catch (Exception ex)
                {
                    Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.General, "Session Folders: Could not delete the collection " + collection.AbsoluteFileSystemPath + " due to " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Only collections whose path equals the trash path are deleted, in source order; a null
        /// trash collection means nothing is deleted.
        /// </summary>
        public static void DeleteTrashFolderCollection(IEnumerable<ISessionFolderCollection> argAllSessionFolderCollections, Action<ISessionFolderCollection> argOnDelete, IFolderCollection argTrashCollection)
        {
            if (argAllSessionFolderCollections == null || argTrashCollection == null || !argAllSessionFolderCollections.Any())
            {
                return;
            }

            foreach (ISessionFolderCollection collection in argAllSessionFolderCollections.Where(col => !col.AbsoluteFileSystemPath.IsNullOrEmpty() && IsTrash(argTrashCollection, col.AbsoluteFileSystemPath)))
            {
                try
                {
                    argOnDelete.Invoke(collection);
                }
                catch (Exception ex)
                {
                    Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.General, "Session Folders: Could not delete the trash collection " + collection.AbsoluteFileSystemPath + " due to " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Deletes every collection in the output folder hierarchy. Unlike
        /// DeleteNotNeededCollections, it keeps the source order and does not check whether folders
        /// still exist.
        /// </summary>
        public static void DeleteOutputFoldersHierarchyCollections(IEnumerable<ISessionFolderCollection> argAllSessionFolderCollections, Action<ISessionFolderCollection> argOnDelete, string argOutputCollectionPath)
        {
            if (argAllSessionFolderCollections == null || argOutputCollectionPath == null || !argAllSessionFolderCollections.Any())
            {
                return;
            }

            foreach (ISessionFolderCollection collection in argAllSessionFolderCollections.Where(col => !col.AbsoluteFileSystemPath.IsNullOrEmpty() && IsPartOfOutputFoldersHierarchy(argOutputCollectionPath, col.AbsoluteFileSystemPath)))
            {
                try
                {
                    argOnDelete.Invoke(collection);
                }
                catch (Exception ex)
                {
                    Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.General, "Session Folders: Could not delete output folders hierarchy collection " + collection.AbsoluteFileSystemPath + " due to " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns true when any known path matches through PathEquals. A null list or an empty
        /// folder path counts as no collection, so creation goes ahead.
        /// </summary>
        private static bool CollectionExists(string argSessionFolderPath, IEnumerable<string> argAllCollectionAbsolutePaths)
        {
            if (argAllCollectionAbsolutePaths == null || argSessionFolderPath.IsNullOrEmpty())
            {
                return false;
            }

            return argAllCollectionAbsolutePaths.Any(path => path.PathEquals(argSessionFolderPath));
        }

        private static bool IsTrash(IFolderCollection argTrashCollection, string argPath)
        {
            // A null trash collection matches nothing.
            return argTrashCollection != null && argTrashCollection.AbsoluteFileSystemPath.PathEquals(argPath);
        }

        public static bool IsPartOfOutputFoldersHierarchy(string argOutputCollectionPath, string argPath)
        {
            // A null output path means that no path lies in its hierarchy.
            return argOutputCollectionPath != null && argOutputCollectionPath.IsEqualOrDescendantPath(argPath);
        }
    }
}
