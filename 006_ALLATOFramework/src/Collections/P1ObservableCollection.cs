/*
 * Observable collection that also implements the read-only observable and extended-notification
 * interfaces. Its only added code is a type-checked IndexOf over object.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ALLATO.Framework.Collections
{
    /// <summary>
    //// ObservableCollection which ALWAYS sends add/remove/move/(reset)? notification
    /// </summary>
    public class
        P1ObservableCollection<T> : ObservableCollection<T>, IP1ReadOnlyObservableCollection<T>, INotifyCollectionChangedExt
    {
        #region Constructors

        public P1ObservableCollection()
        {
        }

        public P1ObservableCollection(IEnumerable<T> argOther)
            : base(argOther)
        {
        }

        #endregion



        /// <summary>
        /// Returns -1 without searching when the argument cannot be cast to T, such as a string for
        /// T=int, or null for a value-type T.
        /// </summary>
        int IP1ReadOnlyObservableCollection<T>.IndexOf(object argItem)
        {
            if (CollectionsHelper.CanItemBeSafelyCasted<T>(argItem))
            {
                return IndexOf((T)argItem);
            }
            return -1;
        }

    }
}
