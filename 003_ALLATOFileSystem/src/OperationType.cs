/*
 * Not a flags enum, and it shares its name with ALLATO.FileSystem.Core.OperationType.
 */
namespace ALLATO.FileSystem
{
    internal enum OperationType : int
    {
        Copy = 0,
        Move = 1,
        Delete = 2,
    }
}
