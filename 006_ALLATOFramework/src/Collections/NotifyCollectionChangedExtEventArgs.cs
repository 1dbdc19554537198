/*
 * Collection-change event data that adds an extended action to the standard one. The one-argument
 * base constructor accepts only Reset, so argAction must be Reset or construction throws.
 */
using System.Collections.Specialized;

namespace ALLATO.Framework.Collections
{
    public class NotifyCollectionChangedExtEventArgs : NotifyCollectionChangedEventArgs
    {
        #region Constructor

        public NotifyCollectionChangedExtEventArgs(NotifyCollectionChangedExtAction argActionExt, NotifyCollectionChangedAction argAction)
            : base(argAction)
        {
            ActionExt = argActionExt;
        }
        #endregion

        public NotifyCollectionChangedExtAction ActionExt { get; private set; }

       
    }
}
