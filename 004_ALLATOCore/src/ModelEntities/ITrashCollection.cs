namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// The collection of a document's trashed images.
    /// </summary>
    public interface ITrashCollection :
        ICollection,
        ISimpleCollection
    {
    }
}
