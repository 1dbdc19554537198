/*
 * Internal import choice for EIP: preserve format, pack, or unpack (value 2).
 */
namespace ALLATO.Core.Import.Image;

internal enum EIPHandling
{
    preserveFormat = 0,
    pack = 1,
    unpack
}
