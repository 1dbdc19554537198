/*
 * Immutable record of one sidecar file of type ICC or LCC, holding its database id, hash, file
 * name and display name; the constructor's path argument is stored as FileName.
 */
using System;

namespace ALLATO.Core.ModelEntities.Persistency
{
    public class SideCarEntry
    {
        public enum SideCarType
        {
            ICC,
            LCC
        }

        public SideCarEntry(long sidecarID, string hash, string path, string displayName, SideCarType type)
        {
            SidecarID = sidecarID;
            Hash = hash;
            FileName = path;
            Type = type;
            DisplayName = displayName;
        }

        public readonly long SidecarID;
        public readonly string Hash;
        public readonly string FileName;
        public readonly string DisplayName;
        public readonly SideCarType Type;
    }
}
