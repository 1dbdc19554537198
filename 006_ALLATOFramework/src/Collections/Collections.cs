/*
 * Makes the standard List, ObservableCollection and Collection types also serve read-only
 * interfaces whose Contains and IndexOf take an untyped object. In all three classes these
 * explicit members ask CollectionsHelper whether the object can be cast to T, then defer to the
 * typed base lookup. The constructors only forward to the base ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ALLATO.Framework.Collections
{
	/// <summary>
	/// Fixing the <see cref="List{T}"/> class.
	/// </summary>
	[Serializable]
	public class List<T> : System.Collections.Generic.List<T>, IReadOnlyList<T>
	{
		/// <summary>
		/// ctor
		/// </summary>
		public List()
		    : base()
		{
		}
		/// <summary>
		/// ctor
		/// </summary>
		public List(IEnumerable<T> other)
		    : base(other)
		{
		}
		/// <summary>
		/// ctor
		/// </summary>
		public List(int capacity)
		    : base(capacity)
		{
		}

		bool IReadOnlyCollection<T>.Contains(object item)
		{
			// The helper check short-circuits, so the cast to T is only reached for items it
			// accepts; a rejected item gives false instead of a failed cast.
			return CollectionsHelper.CanItemBeSafelyCasted<T>(item) && base.Contains((T)item);
		}

		int IReadOnlyList<T>.IndexOf(object item)
		{
			if (CollectionsHelper.CanItemBeSafelyCasted<T>(item))
            {
                return base.IndexOf((T)item);
            }
            // -1 is also the base IndexOf result for an absent item, so callers see a rejected
            // object and a missing one alike.
            return -1;
		}
	}
	/// <summary>
	/// Fixing the <see cref="ObservableCollection{T}"/> class.
	/// </summary>
	public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>, IReadOnlyObservableCollection<T>
	{
		/// <summary>
		/// ctor
		/// </summary>
		public ObservableCollection()
		    : base()
		{
		}
		/// <summary>
		/// ctor
		/// </summary>
		public ObservableCollection(IEnumerable<T> other)
		    : base(other)
		{
		}

		bool IReadOnlyCollection<T>.Contains(object item)
		{
			// Same check-then-cast as in List; base.Contains is the lookup ObservableCollection
			// inherits from Collection<T>.
			return CollectionsHelper.CanItemBeSafelyCasted<T>(item) && base.Contains((T)item);
		}

		int IReadOnlyList<T>.IndexOf(object item)
		{
			if (CollectionsHelper.CanItemBeSafelyCasted<T>(item))
            {
                return base.IndexOf((T)item);
            }
            return -1;
		}
	}
	/// <summary>
	/// Fixing the <see cref="Collection{T}"/> class.
	/// </summary>
	public class Collection<T> : System.Collections.ObjectModel.Collection<T>, IReadOnlyList<T>
	{
		/// <summary>
		/// ctor
		/// </summary>
		public Collection()
            : base()
        {
        }
        /// <summary>
		/// ctor
		/// </summary>
        public Collection(IList<T> other)
            : base(other)
        {
        }
        
		bool IReadOnlyCollection<T>.Contains(object item)
		{
			return CollectionsHelper.CanItemBeSafelyCasted<T>(item) && base.Contains((T)item);
		}

		int IReadOnlyList<T>.IndexOf(object item)
		{
			if (CollectionsHelper.CanItemBeSafelyCasted<T>(item))
            {
                // Reached only after the helper accepts the item, so the cast here is guarded
                // exactly as in the other two classes.
                return base.IndexOf((T)item);
            }
            return -1;
		}
	}
}
