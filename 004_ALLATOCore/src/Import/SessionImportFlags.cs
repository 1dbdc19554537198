/*
 * Bit flags that steer a session import, each on its own bit from 1 up to 2048. They combine with
 * |: for example, SkipEmptyAlbums | SetCaptureFolder gives 2 + 16 = 18.
 */
using System;

namespace ALLATO.Core.Import;

[Flags]
public enum SessionImportFlags
{
    //nothing defined
    None = 0,

    SkipEmptyFavorites = 1 << 0,
    SkipEmptyAlbums = 1 << 1,
    SkipEmptySessionFolders = 1 << 2,
    DontCreateEmptyGroups = 1 << 3,

    SetCaptureFolder = 1 << 4,
    SetOutputFolder = 1 << 5,

    SetCaptureAlbum = 1 << 6,

    SkipImagesAlreadyInTheDatabase = 1 << 7,

    DontImportTrashFolder = 1 << 8,
    DontImportOutputsFolder = 1 << 9,

    CreateRecentImportsCollection = 1 << 10,
    
    ImportsAsTemplate = 1 << 11
}
