/*
 * Read-only data describing a trashed image: its database and location ids plus its file, sidecar
 * and proxy paths.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    public interface ITrashedImageData
    {
        long ImageDatabaseID { get; }

        long LocationID { get; }

        string AbsolutePath { get; }

        string SidecarPath { get; }

        string ProxyPath { get; }
    }
}
