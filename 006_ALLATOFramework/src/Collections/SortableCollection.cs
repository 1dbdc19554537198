using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ALLATO.Framework.Collections
{
	/// <summary>A <see cref="Collection{T}"/> over a list that can be sorted in place; every sort goes through InternalSort.</summary>
	public class SortableCollection<T> : Collection<T>
	{
		private List<T> InnerList => (List<T>)Items;

		public void Sort(IComparer<T> argComparer) => InternalSort(() => InnerList.Sort(argComparer));

		public void Sort(Comparison<T> argComparison) => InternalSort(() => InnerList.Sort(argComparison));

		protected virtual void InternalSort(Action sortAction) => sortAction();

		public virtual bool Exist(Predicate<T> match) => InnerList.Exists(match);

		public virtual T Find(Predicate<T> match) => InnerList.Find(match);
	}
}
