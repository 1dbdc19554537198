/*
 * Session import options as [Flags] bits, one per option, from 0x1 to 0x800; options combine with
 * | and are tested with &, and None (0) turns all of them off.
 */
using System;

namespace ALLATO.Core.ModelEntities {
    [Flags]
    public enum SessionImportFlags {
        None = 0,
        SkipEmptyFavorites = 0x1,
        SkipEmptyAlbums = 0x2,
        SkipEmptySessionFolders = 0x4,
        DontCreateEmptyGroups = 0x8,
        SetCaptureFolder = 0x10,
        SetOutputFolder = 0x20,
        SetCaptureAlbum = 0x40,

        /// <summary>
        /// Images already in Catalog will be skipped
        /// </summary>
        SkipImagesAlreadyInTheDatabase = 0x80,
        DontImportTrashFolder = 0x100,
        DontImportOutputsFolder = 0x200,
        CreateRecentImportsCollection = 0x400,
        /// <summary>
        /// 0x800 is bit 11, so a new option would take 0x1000.
        /// </summary>
        ImportsAsTemplate = 0x800
    }
}
