/*
 * Declares three long-backed id structs for images, variants and locations. As distinct types, an
 * id of one kind cannot be passed where another is expected. Each holds only its value, and the
 * debugger shows it after the type name, as in ImageId42.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    [System.Diagnostics.DebuggerDisplay("ImageId{Value}")]
    public struct ImageId
    {
        public ImageId(long argValue)
        {
            Value = argValue;
        }
        public long Value { get; private set; }
    }
    [System.Diagnostics.DebuggerDisplay("VariantId{Value}")]
    public struct VariantId
    {
        public VariantId(long argValue)
        {
            Value = argValue;
        }
        public long Value { get; private set; }
    }
    [System.Diagnostics.DebuggerDisplay("LocationId{Value}")]
    public struct LocationId
    {
        public LocationId(long argValue)
        {
            Value = argValue;
        }
        public long Value { get; private set; }
    }
}
