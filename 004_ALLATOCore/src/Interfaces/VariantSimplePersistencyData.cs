/*
 * An immutable pair of variant and image row IDs, set once by the constructor.
 */
namespace ALLATO.Core.Interfaces
{
    public class VariantSimplePersistencyData : IVariantSimplePersistencyData
    {
        public VariantSimplePersistencyData(long vid, long iid)
        {
            VariantRowID = vid;
            ImageRowID = iid;
        }

        public long VariantRowID { get; }

        public long ImageRowID { get; }
    }
}
