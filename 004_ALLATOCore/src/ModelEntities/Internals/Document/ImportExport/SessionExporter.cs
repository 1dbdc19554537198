/*
 * Declares an internal class with no members, state or behaviour.
 */
namespace ALLATO.Core.ModelEntities.Internals.Document.ImportExport
{
    internal class SessionExporter
    {
    }
}
