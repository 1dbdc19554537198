/*
 * Pairs a settable item with a settable integer index, which stays zero until it is assigned.
 */
namespace ALLATO.Framework.Collections
{
	public class IndexAwareItem<T> : IIndexAwareItem<T>
	{
	    public IndexAwareItem()
	    {
	        
	    }

	    public IndexAwareItem(T item)
        {
            Item = item;
        }

		#region IIndexAwareItem<T> Members

		public T Item { get; set; }

		public int Index { get; set; }
		#endregion
	}
}
