using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ALLATO.Core.Filters.BaseFilters;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;
using ALLATO.ModelEntities.Filters;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Filters
{
	/// <summary>
	/// Tree node for one condition value. Count is the own count, or own plus children when the
	/// filter's mode is Always.
	/// </summary>
	[DebuggerDisplay(nameof(BaseFilterFieldMetadata) + " " + nameof(Value) + "={" + nameof(Value) + "}")]
	public class BaseFilterFieldMetadata : IComparer<BaseFilterFieldMetadata>, IComparable<BaseFilterFieldMetadata>
	{
		public event EventHandler<FieldCountChangedEventArgs> FieldCountChanged;

		/// <summary>
		/// Gets the condition value for this node. The values to choose from depends on the category type.
		/// </summary>
		public object Value => m_linkedFilter.Condition;


		public bool IsRemovable
		{
			get;
			internal set;
		}

		public string DisplayValue
		{
			get
			{
				return m_linkedFilter.DisplayCondition;
			}
		}

		public long CountWithChildren => m_childCount + m_count;

		/// <summary>
		/// Gets the parent node in the tree.
		/// </summary>
		/// <value>
		/// The parent node in the tree. If <b>null</b>, the represented resource is at the top folderlevel.
		/// </value>
		public BaseFilterFieldMetadata Parent
		{
			get { return m_parent; }
		}

		[NotNull]
		public BaseFilterCategoryMetadata CategoryMetadata
		{
			get;
			private set;
		}

		[NotNull]
		private readonly object m_lockObj = new object();

		private readonly BaseFilterFieldMetadata m_parent;

		/// <summary>
		/// A field must always be linked to a filter, that is used if it is toggle (function .Toggle())
		/// </summary>
		[NotNull]
		private BaseFilter m_linkedFilter;

		[NotNull, ItemNotNull]
		private readonly List<BaseFilterFieldMetadata> m_children = new List<BaseFilterFieldMetadata>();
		private readonly CountInheritanceMode m_getCountsFromChildren;
		private long m_count;

		private long m_childCount;
		/// <summary>
		/// A failed filter creation leaves a linked filter whose condition differs from
		/// argCondition; callers check this through ConditionEquals.
		/// </summary>
		internal BaseFilterFieldMetadata([NotNull] BaseFilterCategoryMetadata argBaseFilterCategoryMetadata, object argCondition, BaseFilterFieldMetadata argFieldParent, long argNumberOfOccurances = 0, bool argRemovable = true) // all but root nodes can be removed once the count is reset
		{
			CategoryMetadata = argBaseFilterCategoryMetadata;
			m_linkedFilter = FilterFactory.CreateBaseFilter(argBaseFilterCategoryMetadata.CategoryType, argCondition);
			m_getCountsFromChildren = m_linkedFilter.ParentInheritsCountFromChildren;
			m_parent = argFieldParent;
			Count = argNumberOfOccurances;
			IsRemovable = argRemovable;
		}


		/// <summary>
		/// Adds a child to the node, if the condition already exists returns the child node and does not create a new one
		/// </summary>
		/// <param name="argConditions">An enumerable of nested conditions to be added, especially for Tags.</param>
		/// <returns>The children that were created or added</returns>
		private List<BaseFilterFieldMetadata> AddChild([NotNull] object[] argConditions)
		{
			lock (m_lockObj)
			{
				List<BaseFilterFieldMetadata> retVal = new List<BaseFilterFieldMetadata>();
				// An existing child is reused, so adding "a|b" and then "a|c" gives one "a" with
				// two children. Only the path down to the deepest node is returned.
				BaseFilterFieldMetadata child = m_children.FirstOrDefault(x => x.Value.Equals(argConditions[0]));
				if (child != null)
				{
					// children have the current condition in this case -> use the next one down the hierarchy
					List<object> nestedConditions = argConditions.ToList();
					nestedConditions.RemoveAt(0);
					if (nestedConditions.Count > 0)
					{
						List<BaseFilterFieldMetadata> ret = child.AddNestedChildren(nestedConditions.ToArray());
						retVal.AddRange(ret);
						return retVal;
					}
					else
					{
						retVal.Add(child);
						return retVal;
					}
				}

				// A child takes its parent's removability.
				BaseFilterFieldMetadata newChild = new BaseFilterFieldMetadata(CategoryMetadata, argConditions[0], this, argRemovable: IsRemovable);

				// A parent listens to child count changes only when its mode is above None.
				// RemoveChild and Dispose unhook the same handler.
				if (m_getCountsFromChildren > CountInheritanceMode.None)
				{
					newChild.FieldCountChanged += OnChildCountChanged;
				}

				m_children.Add(newChild);
				retVal.Add(newChild);

				if (argConditions.Length > 1)
				{
					List<object> nestedConditions = argConditions.ToList();
					nestedConditions.RemoveAt(0);
					retVal.AddRange(newChild.AddNestedChildren(nestedConditions.ToArray()));
				}

				return retVal;
			}
		}

		/// <summary>
		/// Removes child from the parent and returns it.
		/// </summary>
		/// <param name="argCondition"></param>
		/// <returns></returns>
		internal BaseFilterFieldMetadata RemoveChild(object argCondition)
		{
			lock (m_lockObj)
			{
				BaseFilterFieldMetadata foundChild = m_children.FirstOrDefault(x => x.GetLinkedFilter().ConditionEquals(argCondition));
				if (foundChild != null)
				{
					if (m_getCountsFromChildren > CountInheritanceMode.None)
					{
						foundChild.FieldCountChanged -= OnChildCountChanged;
					}

					m_children.Remove(foundChild);
					if (m_getCountsFromChildren > CountInheritanceMode.None)
					{
						OnChildCountChanged(this, null);
					}
					return foundChild;
				}

				return null;
			}
		}

		internal List<BaseFilterFieldMetadata> AddNestedChildren(object[] argConditions)
		{
			return AddChild(argConditions); //recurse throughout all nested children via Add Child
		}

		/// <summary>
		/// Gets the count of the hits for the variant(s) represented by this node.
		/// </summary>
		public long Count
		{
			get
			{
				// In Always mode this getter returns own count plus summed children, while
				// SetCount writes only the own part.
				return m_getCountsFromChildren >= CountInheritanceMode.Always //
					? CountWithChildren
					: m_count;
			}
			private set
			{
				if (m_count == value)
				{
					return;
				}
				m_count = value;
				OnCountChanged();
			}
		}

		private void OnChildCountChanged(object argArgsender, FieldCountChangedEventArgs argArgs)
		{
			// Recomputes the full sum from all children instead of adding a difference, so missed
			// or repeated events cannot make the total drift.
			m_childCount = Children.Sum(child => child.HasChildren //
				? child.CountWithChildren
				: child.Count);
			OnCountChanged();
		}

		private void OnCountChanged()
		{
			FieldCountChanged.RaiseEvent(this, new FieldCountChangedEventArgs(this, CategoryMetadata.CategoryType, Value, Count));
		}


		public bool HasChildren
		{
			get
			{
				lock (m_lockObj)
				{
					return m_children.Count > 0;
				}
			}
		}

		/// <summary>
		/// Gets the children of the resource which this alias is linked to.
		/// </summary>
		/// <value>The children.</value>
		[NotNull, ItemNotNull]
		public List<BaseFilterFieldMetadata> Children
		{
			get
			{
				lock (m_lockObj)
				{
					return m_children.ToList();
				}
			}
		}

		internal void IncrementCount(params object[] argNestedFields)
		{
			lock (m_lockObj)
			{
				// Element 0 is this node's own condition, and element 1 picks the child. A path
				// with no matching child is silently ignored.
				if (argNestedFields.Length > 1)
				{
					BaseFilterFieldMetadata foundChild = m_children.FirstOrDefault(x => x.GetLinkedFilter().ConditionEquals(argNestedFields[1]));
					if (foundChild != null)
					{
						List<object> nestedConditions = argNestedFields.ToList();
						nestedConditions.RemoveAt(0);
						foundChild.IncrementCount(nestedConditions.ToArray());
					}
				}
				else
				{
					this.Count = m_count + 1;
				}
			}
		}

		internal void DecrementCount(params object[] argNestedFields)
		{
			lock (m_lockObj)
			{
				if (argNestedFields.Length > 1)
				{
					BaseFilterFieldMetadata foundChild = m_children.FirstOrDefault(x => x.GetLinkedFilter().ConditionEquals(argNestedFields[1]));
					if (foundChild != null)
					{
						List<object> nestedConditions = argNestedFields.ToList();
						nestedConditions.RemoveAt(0);
						foundChild.DecrementCount(nestedConditions.ToArray());
					}
				}
				else if (m_count > 0)
				{
					Count = m_count - 1;
				}
			}
		}

		internal void ClearCount()
		{
			lock (m_lockObj)
			{
				//only call OnCountChanged if m_childCount==0. Otherwise OnChildCountChanged will call it
				m_count = 0;
				if (m_childCount == 0)
				{
					OnCountChanged();
				}

				foreach (BaseFilterFieldMetadata child in Children)
				{
					child.ClearCount(); // let children handle their change events as they are on their own
				}
			}
		}

		public void ApplyFieldProperty(IVariant argVariant)
		{
			// do not affect read only filters
			if (!CategoryMetadata.ReadOnly)
			{
				GetLinkedFilter().ApplyToVariant(argVariant);
			}
		}

		internal IEnumerable<BaseFilter> GetLinkedFilterHierarchy()
		{
			List<BaseFilter> retList = new List<BaseFilter>
			{
				FilterFactory.CreateBaseFilter(CategoryMetadata.CategoryType, Value)
			};
			if (m_parent != null)
			{
				retList.AddRange(m_parent.GetLinkedFilterHierarchy());
			}

			return retList;
		}

		/// <summary>
		/// Links the (already existing) BaseFilter for the current field, it MUST exist 
		/// </summary>
		/// <returns></returns>
		[NotNull]
		public BaseFilter GetLinkedFilter()
		{
			return m_linkedFilter;
		}

		internal void SetCount(long argFieldCount)
		{
			this.Count = argFieldCount;
		}
		protected internal void SetLinkedFilter([NotNull] BaseFilter argFilter)
		{
			m_linkedFilter = argFilter;
		}

		/// <summary>
		/// Links the (already existing) BaseGroupFilter for the current field, it MUST exist (and is created on cloning the default filters)
		/// </summary>
		/// <returns></returns>
		[NotNull]
		public BaseGroupFilter GetLinkedFilterGroup()
		{
			return CategoryMetadata.GetLinkedGroupFilter();
		}

		[NotNull]
		private BaseGroupFilter AddFilterToGroup()
		{
			BaseGroupFilter linkedGroup = CategoryMetadata.GetLinkedGroupFilter();
			// Enabling an already grouped filter avoids adding it to the group twice.
			bool filterIsInGroup = linkedGroup.GetFilters().Contains(GetLinkedFilter());
			if (!filterIsInGroup)
			{
				// all child filters MUST be Enabled = true so that they do not get calculated
				m_linkedFilter.Enabled = true;
				linkedGroup.AddFilter(m_linkedFilter);
			}
			else
			{
				m_linkedFilter.Enabled = true;
			}

			return linkedGroup;
		}

		[NotNull]
		private BaseGroupFilter RemoveFilterFromGroup()
		{
			BaseGroupFilter linkedGroup = CategoryMetadata.GetLinkedGroupFilter();
			if (m_linkedFilter != null)
			{
				m_linkedFilter.Enabled = false;
				linkedGroup.RemoveFilter(m_linkedFilter);
			}

			return linkedGroup;
		}

		[NotNull]
		internal BaseGroupFilter Toggle()
		{
			BaseGroupFilter baseGroupFilter;

			// Enabled decides the direction. A filter that is enabled but not in the group is
			// removed, not added.
			if (m_linkedFilter != null && m_linkedFilter.Enabled)
			{
				baseGroupFilter = RemoveFilterFromGroup();
			}
			else
			{
				baseGroupFilter = AddFilterToGroup();
			}

			return baseGroupFilter;
		}

		[NotNull, ItemNotNull]
		internal List<BaseFilterFieldMetadata> RemoveAllChildren()
		{
			// The list of all descendants is taken before the children are disposed and cleared,
			// so the caller can still remove each of them from the sets.
			List<BaseFilterFieldMetadata> allChildren = Children.Flatten(c => c.Children).ToList();

			foreach (BaseFilterFieldMetadata child in Children)
			{
				child.Dispose(); // remove events etc...
			}

			lock (m_lockObj)
			{
				m_children.Clear();
				OnChildCountChanged(this, null);
			}
			return allChildren;
		}

		public int Compare(BaseFilterFieldMetadata argX, BaseFilterFieldMetadata argY)
		{
			if (argX == null && argY == null)
			{
				return 0;
			}

			if (argY == null)
			{
				return 1;
			}

			if (argX == null)
			{
				return -1;
			}

			// Nodes of different categories cannot be ordered. Mixing them in one SortedSet
			// throws.
			if (argX.CategoryMetadata!.CategoryType != //
				argY.CategoryMetadata!.CategoryType)
			{
				throw new ArgumentException("argX and argY should have the same category!");
			}

			// Order comes only from the linked filters, so two nodes whose filters compare equal
			// count as duplicates in a SortedSet and the second Add returns false.
			return argX.GetLinkedFilter().CompareTo(argY.GetLinkedFilter());
		}
		public int CompareTo(BaseFilterFieldMetadata argOther)
		{
			return Compare(this, argOther);
		}
		public bool Equals(BaseFilterFieldMetadata argX, BaseFilterFieldMetadata argY)
		{
			if (argX == null && argY == null)
				return true;
			return argX != null && argX.Equals(argY);
		}

		#region IEqualityComparer implementation
		public override bool Equals(object argObject) => Equals(argObject as BaseFilterFieldMetadata);
		public bool Equals(BaseFilterFieldMetadata argStats)
		{
			if (argStats == null)
			{
				return false;
			}

			if (ReferenceEquals(this, argStats))
			{
				return true;
			}

			if (this.CategoryMetadata.CategoryType != argStats.CategoryMetadata.CategoryType)
			{
				return false;
			}

			if (this.IsRemovable != argStats.IsRemovable)
			{
				return false;
			}

			if (this.Count != argStats.Count)
			{
				return false;
			}

			// Check for null value object.
			if (!Equals(m_parent, argStats.m_parent))
			{
				return false;
			}

			if (!m_linkedFilter.Equals(argStats.m_linkedFilter))
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// Count and parent are left out of the hash, so a changing count does not change the hash.
		/// Equal nodes still hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 7;
			hash = hash * 3 + CategoryMetadata.CategoryType.GetHashCode();
			hash = hash * 3 + IsRemovable.GetHashCode();
			if (Value != null)
			{
				hash = hash * 3 + Value.GetHashCode();
			}
			return hash;
		}
		#endregion


		/// <summary>
		/// Unhooks and clears the whole subtree from the bottom up. The node itself can still be
		/// used afterwards.
		/// </summary>
		private void Dispose()
		{
			foreach (BaseFilterFieldMetadata child in Children)
			{
				child.FieldCountChanged -= OnChildCountChanged;
				child.Dispose();
			}
			lock (m_lockObj)
			{
				m_children.Clear();
			}
		}
	}


}
