/*
 * Describes one import conflict. It is created with the set of allowed resolutions, and a caller
 * picks one through Resolve. Resolve records the choice, marks the conflict resolved and keeps the
 * optional path, which the importer reads through the internal properties.
 */
using System;
using System.IO;
using ALLATO.Framework;
using ALLATO.FileSystem;
namespace ALLATO.Core.ModelEntities
{
    using Directory = System.IO.Directory;

    public sealed class SessionImportConflictDescriptor
    {
        /// <summary>
        /// Values are distinct bits, so an allowed set can combine several, but a chosen resolution
        /// must be exactly one of them.
        /// </summary>
        [Flags]
        public enum ConflictResolutionValue
        {
            Ignore = 1,
            IgnorePath = 2,
            UseReplacementPath = 4,
            Retry = 8,
            CancelImport = 16,
            IgnoreSettings = 32,
            MergeSettings = 64,
            OverwriteSettings = 128,
            CreateMissingFolders = 256
        }
        private readonly ConflictResolutionValue m_allowedResolutions;
        internal SessionImportConflictDescriptor(ConflictResolutionValue allowedResolutions)
        {
            m_allowedResolutions = allowedResolutions;
            IsResolved = false;
            ReplacementPath = null;
        }
        public ConflictResolutionValue AllowedResolutions
        {
            get
            {
                return m_allowedResolutions;
            }
        }
        internal bool IsResolved { get; private set; }
        internal ConflictResolutionValue Resolution { get; private set; }
        internal string ReplacementPath { get; private set; }
        public void Resolve(ConflictResolutionValue resolution, string argPath = null)
        {
            // Checks run in order: the value must share a bit with the allowed set, then it must
            // be a single defined member. For example, Ignore|Retry with Ignore allowed passes
            // this test (9 & 1 = 1) but fails the next one. Zero always fails here.
            if ((resolution & m_allowedResolutions) == 0)
            {
                throw new ArgumentException("Given conflict resolution is not supported", "resolution");
            }
            if (!Enum.IsDefined(typeof(ConflictResolutionValue), resolution))
            {
                throw new ArgumentException("Given conflict resolution is not supported - it must be a single value", "resolution");
            }
            // The path is validated only for UseReplacementPath. Other resolutions store argPath
            // as given, including null.
            if (resolution == ConflictResolutionValue.UseReplacementPath && !FileSystemUtilities.IsValidFileSystemPath(argPath))
            {
                throw new ArgumentException("Invalid replacement path", "argPath");
            }
            // The folder is created immediately. A creation failure is only logged, and the
            // conflict still counts as resolved with that path.
            if (resolution == ConflictResolutionValue.CreateMissingFolders)
            {
                if (argPath == null)
                {
                    throw new ArgumentException("Path can not be null", "argPath");
                }
                try
                {
                    Directory.CreateDirectory(argPath);
                }
                catch (Exception ex)
                {
                    Log.LogException(Log.TraceLevel.Error, Log.TraceTag.Import, ex, "Could not create directory on import");
                }
            }
            // The properties are set only after every check passes, so a call that throws leaves
            // the earlier state intact. A later call overwrites the state.
            Resolution = resolution;
            IsResolved = true;
            ReplacementPath = argPath;
        }
    }
}
