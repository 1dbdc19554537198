/*
 * Is a property set that also exposes a read-only database id.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    using ALLATO.ModelEntities;

    public interface IPropertySetWithId : IPropertySet
    {
        #region Public Properties

        long DatabaseID { get; }

        #endregion
    }
}
