namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// A collection whose membership is per image rather than per variant.
    /// </summary>
    public interface IImageBasedCollection :
        ICollection
    {
    }
}
