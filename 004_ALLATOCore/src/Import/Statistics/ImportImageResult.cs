/*
 * Internal bit flags for one image import. Unknown is zero, so a result with no bits set reads as
 * Unknown. Bits combine: for example, Success | BackupFailed gives 64 + 1 = 65.
 */
using System;

namespace ALLATO.Core.Import.Statistics;

[Flags]
internal enum ImportImageResult
{
    Unknown,
    BackupFailed                    = 1 << 0,
    ImageAlreadyReferenced          = 1 << 1,
    CopiesFailed                    = 1 << 2,
    FileNotFound                    = 1 << 3,
    DeleteFailed                    = 1 << 4,
    ImageCoreCannotHandle           = 1 << 5,
    Success                         = 1 << 6,
    OutOfSpace                      = 1 << 7,
    OutOfSpaceBackup                = 1 << 8
}
