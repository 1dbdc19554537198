/*
 * Captures an item's before and after state, its attributes plus parsing, file-system and display
 * names and paths, and classifies the change once at construction. The constructor stores every
 * value, computes which names and paths differ, then derives one operation type from those flags
 * and the attribute pair; all members are read-only afterwards except the public Token field.
 */
using System;
using ALLATO.Framework.Extensions;
using ALLATO.FileSystem.Enums;
using ALLATO.FileSystem.ShellWrappers;
using GARTARO.ResharperAnnotations;

namespace ALLATO.FileSystem.Core
{
    using FileSystem=ALLATO.FileSystem;

    internal class StateChangedEventArgs : EventArgs, FileSystem.IFileSystemInfoNotificationEventArgs, IFileSystemNameDetails
    {
        private readonly string m_oldParsingName;
        private readonly string m_newParsingName;

        private readonly string m_oldParsingPath;
        private readonly string m_newParsingPath;

        private readonly string m_oldFileSystemPath;
        private readonly string m_newFileSystemPath;

        private readonly string m_oldDisplayPath;
        private readonly string m_newDisplayPath;

        private readonly string m_oldDisplayName;
        private readonly string m_newDisplayName;

        private readonly FileSystemInfoOperationType m_operationType;
        private readonly bool m_hasParsingNameChanged;
        private readonly bool m_hasFileSystemPathChanged;
        private readonly bool m_hasParsingPathChanged;
        private readonly bool m_hasDisplayPathChanged;
        private readonly bool m_hasDisplayNameChanged;

        //It can contain various object that were supplied from outside originators and we need to access them.
        [UsedImplicitly]
        public object Token;

        /// <summary>
        /// Order matters: the fields and attributes must be assigned before CompareNames and
        /// ConcludeOperationType read them, and the change flags must exist before the operation is
        /// concluded. argIsOnline picks which creation and deletion rules apply; argForceUpdated
        /// turns a change that matched no earlier rule into Updated.
        /// </summary>
        internal StateChangedEventArgs(
            SFGAO? argOldAttributes,
            SFGAO? argNewAttributes,
            string argOldParsingName,
            string argNewParsingName,
            string argOldParsingPath,
            string argNewParsingPath,
            string argOldFileSystemPath,
            string argNewFileSystemPath,
            string argOldDisplayPath,
            string argNewDisplayPath,
            string argOldDisplayName,
            string argNewDisplayName,
            bool argIsOnline,
            bool argForceUpdated = false)
        {
            OldAttributes = argOldAttributes;
            NewAttributes = argNewAttributes;
            m_oldParsingName = argOldParsingName;
            m_newParsingName = argNewParsingName;
            m_oldParsingPath = argOldParsingPath;
            m_newParsingPath = argNewParsingPath;
            m_oldFileSystemPath = argOldFileSystemPath;
            m_newFileSystemPath = argNewFileSystemPath;
            m_oldDisplayPath = argOldDisplayPath;
            m_newDisplayPath = argNewDisplayPath;
            m_oldDisplayName = argOldDisplayName;
            m_newDisplayName = argNewDisplayName;
            CompareNames(out m_hasParsingNameChanged, out m_hasParsingPathChanged, out m_hasFileSystemPathChanged, out m_hasDisplayPathChanged, out m_hasDisplayNameChanged);
            m_operationType = ConcludeOperationType(argForceUpdated, argIsOnline);
        }

        /// <summary>
        /// Null is treated like zero, meaning no attributes, by the creation and deletion checks
        /// below.
        /// </summary>
        public SFGAO? OldAttributes { get; }

        public SFGAO? NewAttributes { get; }

        public string OldDisplayPath
        {
            get { return m_oldDisplayPath; }
        }

        public string NewDisplayPath
        {
            get { return m_newDisplayPath; }
        }

        public string OldDisplayName
        {
            get { return m_oldDisplayName; }
        }

        public string NewDisplayName
        {
            get { return m_newDisplayName; }
        }

        public FileSystemInfoOperationType Operation
        {
            get { return m_operationType; }
        }

        public string OldParsingPath
        {
            get { return m_oldParsingPath; }
        }

        public string NewParsingPath
        {
            get { return m_newParsingPath; }
        }

        public string OldFileSystemPath
        {
            get { return m_oldFileSystemPath; }
        }

        public string NewFileSystemPath
        {
            get { return m_newFileSystemPath; }
        }

        /// <summary>
        /// Same value as the new parsing name passed to the constructor.
        /// </summary>
        public string CurrentParsingName
        {
            get { return m_newParsingName; }
        }

        public string OldParsingName
        {
            get { return m_oldParsingName; }
        }

        public bool HasParsingNameChanged
        {
            get
            {
                return m_hasParsingNameChanged;
            }
        }

        public bool HasFileSystemPathChanged
        {
            get
            {
                return m_hasFileSystemPathChanged;
            }
        }
        
        public bool HasParsingPathChanged
        {
            get
            {
                return m_hasParsingPathChanged;
            }
        }
        
        public bool HasDisplayNameChanged
        {
            get
            {
                return m_hasDisplayNameChanged;
            }
        }

        public bool HasDisplayPathChanged
        {
            get
            {
                return m_hasDisplayPathChanged;
            }
        }

        /// <summary>
        /// Parsing names compare ordinally ignoring case: both null or empty counts as unchanged, a
        /// name that became empty counts as changed, and otherwise Compare decides, so A.txt to
        /// a.txt is unchanged while a.txt to b.txt is changed.
        /// </summary>
        private void CompareNames(out bool argHasParsingNameChanged, out bool argHasParsingPathChanged, out bool argHasFileSystemPathChanged, out bool argHasDisplayPathChanged, out bool argHasDisplayNameChanged)
        {
            if (string.IsNullOrEmpty(m_oldParsingName) && string.IsNullOrEmpty(m_newParsingName))
            {
                argHasParsingNameChanged = false;
            }
            else if (string.IsNullOrEmpty(m_newParsingName))
            {
                argHasParsingNameChanged = true;
            }
            else
            {
                argHasParsingNameChanged = string.Compare(m_oldParsingName, m_newParsingName, StringComparison.OrdinalIgnoreCase) != 0;    
            }

            // A path counts as changed whenever the name changed, even if the path strings compare
            // equal; the path itself compares with invariant culture ignoring case.
            argHasParsingPathChanged = argHasParsingNameChanged || !string.Equals(OldParsingPath, NewParsingPath, StringComparison.InvariantCultureIgnoreCase);
            // Equality here is whatever FileSystemUtilities.ArePathsEqual decides.
            argHasFileSystemPathChanged = !FileSystemUtilities.ArePathsEqual(m_oldFileSystemPath, m_newFileSystemPath);
            
            // Display names compare ordinally and case-sensitively, so A.txt to a.txt counts as a
            // display rename even though the parsing name is unchanged.
            argHasDisplayNameChanged = !string.Equals(m_oldDisplayName, m_newDisplayName, StringComparison.Ordinal);
            argHasDisplayPathChanged = argHasDisplayNameChanged || !string.Equals(m_oldDisplayPath, m_newDisplayPath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins: rename, path change, creation,
        /// deletion, update, else Unknown with a logged warning. An item whose display name changed
        /// while its attributes went from null to set is therefore reported as Renamed, not
        /// Created.
        /// </summary>
        private FileSystemInfoOperationType ConcludeOperationType(bool argForceUpdated, bool argIsOnline)
        {
            if (HasParsingNameChanged || HasDisplayNameChanged)
            {
                return FileSystemInfoOperationType.Renamed;
            }

            if (HasFileSystemPathChanged || HasParsingPathChanged || HasDisplayPathChanged)
            {
                return FileSystemInfoOperationType.PathChanged;
            }

            if (HasBeenCreated(argIsOnline))
            {
                return FileSystemInfoOperationType.Created;
            }

            if (HasBeenDeleted(argIsOnline))
            {
                return FileSystemInfoOperationType.Deleted;
            }

            if (HasBeenUpdated(argForceUpdated))
            {
                return FileSystemInfoOperationType.Updated;
            }

            FileSystemLog.LogLine("WARNING: Unable to detect item change type");
            return FileSystemInfoOperationType.Unknown;
        }

        private bool HasBeenCreated(bool argIsOnline)
        {
            if (argIsOnline)
            {
                // Online rule: the attributes go from null, or nothing under the mask, to a value
                // with at least one bit under the mask set.
                return (OldAttributes == null || (OldAttributes.Value & (SFGAO)0xBFFFFFFFu) == 0)
                       &&
                       (NewAttributes != null && (NewAttributes.Value & (SFGAO)0xBFFFFFFFu) != 0);
            }

            // Offline rule: a value of exactly SFGAO_FILESYSTEM counts as absent on either side,
            // so SFGAO_FILESYSTEM to SFGAO_FILESYSTEM plus any other flag is a creation, but zero
            // to SFGAO_FILESYSTEM is not.
            return (OldAttributes == null || OldAttributes.Value == (SFGAO)0 || OldAttributes.Value == SFGAO.SFGAO_FILESYSTEM)
                   &&
                   (NewAttributes != null && NewAttributes != SFGAO.SFGAO_FILESYSTEM && NewAttributes != (SFGAO)0);

        }

        private bool HasBeenDeleted(bool argIsOnline)
        {
            if (argIsOnline)
            {
                // Online deletion uses no mask: any non-zero old value that becomes null or zero
                // qualifies.
                return (NewAttributes == null || NewAttributes == (SFGAO)0)
                       &&
                       (OldAttributes != null && OldAttributes != (SFGAO)0);
            }

            // Offline deletion mirrors the offline creation rule, again treating exactly
            // SFGAO_FILESYSTEM as absent.
            return (NewAttributes == null || NewAttributes == (SFGAO)0 || NewAttributes == SFGAO.SFGAO_FILESYSTEM)
                   &&
                   (OldAttributes != null && OldAttributes != (SFGAO)0 && OldAttributes != SFGAO.SFGAO_FILESYSTEM);

        }

        private bool HasBeenUpdated(bool argForceUpdated)
        {
            if (argForceUpdated)
            {
                return true;
            }

            // Nullable comparison: null against any value counts as a change, two nulls do not.
            return OldAttributes != NewAttributes;
        }

        /// <summary>
        /// Identity only, so two arguments built from identical values are not equal.
        /// </summary>
        public override bool Equals(object argObj)
        {
            return ReferenceEquals(this, argObj);
        }

        public override int GetHashCode()
        {
            // Combines fields by multiplying by 397 and XOR-ing: parsing names, parsing,
            // file-system and display paths, both attribute values, four of the change flags and
            // the operation; display names are not mixed in.
            return ((((((((((((((((((((((((((((m_oldParsingName != null ? m_oldParsingName.GetHashCode() : 0)*397) 
                ^ (m_newParsingName != null ? m_newParsingName.GetHashCode() : 0))*397) 
                ^ (m_oldParsingPath != null ? m_oldParsingPath.GetHashCode() : 0))*397) 
                ^ (m_newParsingPath != null ? m_newParsingPath.GetHashCode() : 0))*397) 
                ^ (m_oldFileSystemPath != null ? m_oldFileSystemPath.GetHashCode() : 0))*397) 
                ^ (m_newFileSystemPath != null ? m_newFileSystemPath.GetHashCode() : 0))*397) 
                ^ (m_oldDisplayPath != null ? m_oldDisplayPath.GetHashCode() : 0))*397) 
                ^ (m_newDisplayPath != null ? m_newDisplayPath.GetHashCode() : 0))*397) 
                ^ OldAttributes.GetHashCode())*397) 
                ^ m_hasParsingNameChanged.GetHashCode())*397) 
                ^ NewAttributes.GetHashCode())*397) 
                ^ m_hasFileSystemPathChanged.GetHashCode())*397) 
                ^ m_hasParsingPathChanged.GetHashCode())*397) 
                ^ m_hasDisplayPathChanged.GetHashCode())*397) 
                ^ m_operationType.GetHashCode();

        }
    }
}
