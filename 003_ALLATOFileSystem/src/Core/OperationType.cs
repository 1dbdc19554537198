/*
 * Flag values for core operations; each single value has its own bit, so kinds can be combined
 * with OR and tested together.
 */
using System;

namespace ALLATO.FileSystem.Core
{
    [Flags]
    public enum OperationType : int
    {
        LoadAttributes = 1, //RefreshItem is = LoadAttributes + LoadNames 
        LoadNames = 2,
        EnumerateDirectorySubDirs = 4, //Directory.EnemerateDirectoryContents is = EnumerateDirectorySubDirectoris + EnumerateDirectoryItems
        EnumerateDirectoryFiles = 8,
        LoadDirectoryItemByName = 16,
        GetFileFromPath = 32,
        GetDirectoryFromPath = 64,
        /// <summary>
        /// 128 is the highest single bit, so a new single value would start at 256.
        /// </summary>
        ValidateItemOfflineState = 128,
        RefreshItem = LoadAttributes | LoadNames,
        /// <summary>
        /// 12 = 4 | 8, the sub-directory and file enumeration bits together.
        /// </summary>
        EnemerateDirectoryContents = EnumerateDirectorySubDirs | EnumerateDirectoryFiles,
    }
}
