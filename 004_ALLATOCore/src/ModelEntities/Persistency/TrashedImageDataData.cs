/*
 * Holds the identifiers and file paths of one trashed image behind ITrashedImageData; values are
 * fixed once the constructor has run.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    internal class TrashedImageDataData : ITrashedImageData
    {
        /// <summary>
        /// The parameter order differs from the property order: the location ID comes first and the
        /// image's database key comes last.
        /// </summary>
        public TrashedImageDataData(long locationId, string absoultePath, string sidecarPath, string proxyPath, long imagePk)
        {
            AbsolutePath = absoultePath;
            SidecarPath = sidecarPath;
            ProxyPath = proxyPath;
            LocationID = locationId;
            ImageDatabaseID = imagePk;
        }

        public long ImageDatabaseID { get; private set; }
        public long LocationID { get; private set; }
        public string AbsolutePath { get; private set; }
        public string SidecarPath { get; private set; }
        public string ProxyPath { get; private set; }
    }
}
