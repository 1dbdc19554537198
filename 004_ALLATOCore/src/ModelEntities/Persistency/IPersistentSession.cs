/*
 * Joins the session and persistent-document contracts, and adds a list of recent collections plus
 * a method to add to it.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    using System.Collections.Generic;

    public interface IPersistentSession : ISessionDocument, IPersistentDocument
    {
        #region Public Properties

        IEnumerable<ICollection> RecentCollections { get; }
        #endregion

        #region Public Methods and Operators

        void AddToRecentCollectionsList(ICollection c);
        #endregion
    }
}
