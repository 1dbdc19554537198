/*
 * Keeps one filter category's condition fields and their hit counts in two sorted sets. One set
 * holds only the root node of each condition path, and the other holds every node, including
 * nested children. AddField splits hierarchical conditions into a path, reuses or extends the
 * child tree, and raises FieldAdded for each newly inserted node. IncrementFieldCount and
 * DecrementFieldCount change counts, and an emptied removable field is dropped together with its
 * descendants and empty removable ancestors, raising FieldRemoved. Persisted counts enter through
 * FromDictionary and SetOrAddField, while SetLinkedFilterForField binds fields to the filters of
 * the group that GetLinkedGroupFilter returns.
 */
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
using ICloneable = System.ICloneable;

namespace ALLATO.Core.Filters
{
	[DebuggerDisplay(nameof(BaseFilterCategoryMetadata) + " " + nameof(CategoryType) + "={" + nameof(CategoryType) + "}")]
	public class BaseFilterCategoryMetadata : IDisposable
	{
		public FilterCategoryType CategoryType { get; }
		public bool ReadOnly { get; }

		/// <summary>
		/// This list is a hierarchically defined list of fields
		/// </summary>
		[NotNull,ItemNotNull]
		public IReadOnlyCollection<BaseFilterFieldMetadata> FlatListFields => m_flatListFields;
		[NotNull, ItemNotNull]
		public IReadOnlyCollection<BaseFilterFieldMetadata> FieldMetadataList => m_fieldMetadataList;

		public event EventHandler<FilterMetadataFieldEventArgs> FieldAdded;
		public event EventHandler<FilterMetadataFieldEventArgs> FieldRemoved;

		[NotNull]
		private readonly SortedSet<BaseFilterFieldMetadata> m_fieldMetadataList = new SortedSet<BaseFilterFieldMetadata>();
		[NotNull]
		private readonly SortedSet<BaseFilterFieldMetadata> m_flatListFields = new SortedSet<BaseFilterFieldMetadata>();
		[NotNull]
		private BaseGroupFilter m_groupFilter = new BaseGroupFilter();

		public BaseFilterCategoryMetadata(FilterCategoryType argCategory)
		{
			CategoryType = argCategory;
			ReadOnly = BaseFilterCategory.IsCategoryReadOnly(argCategory);


			// Fixed conditions become non-removable fields at construction, so they exist even
			// while their counts are zero.
			foreach (object fixedCondition in BaseFilters.FilterDefinitionMethods.FixedConditions(argCategory))
			{
				AddField(false, fixedCondition);
			}
		}

		/// <summary>
		/// Finds the field for the category based on its value. This field must not be removable
		/// </summary>
		/// <param name="argObject"></param>
		/// <returns></returns>
		private BaseFilterFieldMetadata FindCategoryField(object argObject)
		{
			// Linear scan of the flat set, so a nested child whose condition matches can be
			// returned as well as a root.
			BaseFilterFieldMetadata foundField = m_flatListFields.FirstOrDefault(t => t.GetLinkedFilter().ConditionEquals(argObject));
			return foundField;
		}
		private BaseFilterFieldMetadata FindCategoryFieldHierarchical(object argObject)
		{
			// Restricted to roots, so the first segment of a multi-part path matches a top-level
			// node rather than a nested node with the same value.
			BaseFilterFieldMetadata foundField = m_fieldMetadataList.FirstOrDefault(t => t.GetLinkedFilter().ConditionEquals(argObject));
			return foundField;
		}


		public void AddMetadataTerm(string argNewTerm)
		{
			// Terms start non-removable, and RemoveTerm later either deletes them or marks them
			// removable.
			AddField(false, argNewTerm);
		}

		public void RemoveTerm(string argTerm)
		{
			BaseFilterFieldMetadata findCategoryField = FindCategoryField(argTerm);

			if (findCategoryField == null)
			{
				// the term does not exist so no need to do anything
				return;
			}

			// A field that still has hits is kept but flagged removable, so DecrementFieldCount
			// can drop it once its count reaches zero.
			if (findCategoryField.Count == 0)
			{
				RemoveField(argTerm);
			}
			else
			{
				// it can't be removed since has children in the filter -> making it removable
				findCategoryField.IsRemovable = true;
			}
		}

		private void RemoveField(object argCondition)
		{
			BaseFilterFieldMetadata field = FindCategoryField(argCondition);
			RemoveField(field);
		}

		internal void RemoveField([CanBeNull] BaseFilterFieldMetadata argField)
		{
			if (argField == null)
			{
				// do nothing
				return;
			}

			try
			{
				// Descendants come back flattened from RemoveAllChildren and are taken out of both
				// sets before the field itself.
				if (argField.HasChildren)
				{
					// do the same for all children
					List<BaseFilterFieldMetadata> children = argField.RemoveAllChildren();
					foreach (BaseFilterFieldMetadata child in children)
					{
						// remove the children
						m_fieldMetadataList.Remove(child);
						m_flatListFields.Remove(child);
					}
				}

				// remove this field (must be done after removing the children)
				m_fieldMetadataList.Remove(argField);
				m_flatListFields.Remove(argField);
				// Detaches the node from its parent's child list, and a parent that inherits
				// counts recalculates its child total.
				argField.Parent?.RemoveChild(argField.Value);


				FieldRemoved.RaiseEvent(this, new FilterMetadataFieldEventArgs(this, argField));
			}
			catch (Exception)
			{
			}
		}

		public bool IncrementFieldCount(object argCondition)
		{
			try
			{
				// An unknown condition gets a removable field, and for hierarchical categories
				// AddField returns the deepest node of the path.
				BaseFilterFieldMetadata foundField = FindCategoryField(argCondition) ?? AddField(true, argCondition);

				// A node whose linked filter could not be built from the condition carries a
				// different condition, so nothing is counted.
				if (!foundField.GetLinkedFilter().ConditionEquals(argCondition))
				{
					return false;
				}

				foundField.IncrementCount();

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool DecrementFieldCount(object argCondition)
		{
			try
			{
				BaseFilterFieldMetadata foundField = FindCategoryField(argCondition);

				if (foundField != null)
				{
					// With a single argument the field lowers its own count, which never drops
					// below zero.
					foundField.DecrementCount(argCondition);

					bool linkedFilterIsEnabled = foundField.GetLinkedFilter().Enabled;

					// A field whose filter is enabled is kept even at zero hits, so an active
					// filter stays visible.
					if (foundField.Count == 0 && foundField.CountWithChildren == 0 && foundField.IsRemovable && !linkedFilterIsEnabled)
					{
						RemoveField(argCondition);
						// check if parents should be removed
						BaseFilterFieldMetadata parent;
						// Parent stays readable after removal because it is stored in a readonly
						// field. Each ancestor is removed only if it is itself empty and
						// removable.
						for (parent = foundField.Parent; parent != null; parent = parent.Parent)
						{
							if (parent.Count == 0 && parent.CountWithChildren == 0 && parent.IsRemovable)
							{
								RemoveField(parent.Value);
							}
						}
					}

					return true;
				}

				// A null condition returns false without logging.
				if (argCondition != null)
				{
					Log.LogLineApplication($"Cannot find field for category type: {CategoryType} representing value {argCondition} (type of value: {argCondition.GetType()}). We will not be able to decrement the counter");
				}
			}
			catch (Exception)
			{
				return false;
			}

			return false;
		}

		public BaseFilterFieldMetadata GetFieldMetadata(object argField)
		{
			try
			{
				return FindCategoryField(argField);
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Shows that the counts were prefetched from db. If category storage is enabled and this flag is set we are able to skip the costly fill on filter init
		/// </summary>
		public bool WasPrefetchedFromPersistence { get; set; }

		internal void ClearFieldCounts()
		{
			// Resets each node's own count, and a node also clears its own children recursively.
			foreach (BaseFilterFieldMetadata fieldMetadata in m_flatListFields)
			{
				fieldMetadata.ClearCount();
			}
		}

		internal void SetLinkedFilterForField([NotNull] BaseGroupFilter argGroupFilter)
		{
			// Each filter of the group becomes the linked filter of the field with an equal
			// condition, or of a new removable field. The Enabled flag read in DecrementFieldCount
			// is therefore the group's own filter instance.
			m_groupFilter = argGroupFilter;
			foreach (BaseFilter filter in argGroupFilter.GetFilters())
			{
				(this.FlatListFields.FirstOrDefault(x => x.GetLinkedFilter().ConditionEquals(filter.Condition)) //
				?? AddField(true, filter.Condition)
				).SetLinkedFilter(filter);
			}
		}


		/// <summary>
		/// Links the (already existing) BaseGroupFilter for the current field, it MUST exist (and is created on cloning the default filters) 
		/// </summary>
		/// <returns></returns>
		[NotNull]
		public BaseGroupFilter GetLinkedGroupFilter()
		{
			return m_groupFilter;
		}

		internal bool SetOrAddField([NotNull] ModelEntities.Persistency.BaseFilterCategoryMetadataSlim argDataItem)
		{
			// Items for another category, with negative counts, or with conditions that fail
			// validation are rejected before any field is touched.
			if (argDataItem.Category != CategoryType) return false;

			if (argDataItem.Count < 0) return false;

			if (!BaseFilters.FilterDefinitionMethods.ValidateCondition(argDataItem.Value, argDataItem.Category)) return false;

			BaseFilterFieldMetadata foundField = FindCategoryField(argDataItem.Value);
			if (foundField == null)
			{
				// In categories with fixed conditions, unknown values become non-removable fields
				// even at zero count. Elsewhere a zero count adds nothing and a nonzero one adds a
				// removable field.
				bool fixedConditions = BaseFilters.FilterDefinitionMethods.FixedConditions(argDataItem.Category).Any();
				if (fixedConditions)
				{
					// we need to add fixed fields too so the count will appear in the ui
					foundField = AddField(false, argDataItem.Value);
				}
				else
				{
					// zero counts do not pay off
					if (argDataItem.Count == 0)
					{
						return false;
					}
					else
					{
						foundField = AddField(true, argDataItem.Value);
					}
				}
			}
			else if (foundField.GetLinkedFilter().ParentInheritsCountFromChildren < CountInheritanceMode.Always)
			{
				foundField.SetCount(argDataItem.Count);
			}

			// Leaf nodes always take the persisted count, which includes the deepest node that
			// AddField just created.
			if (!foundField.HasChildren)
			{
				foundField.SetCount(argDataItem.Count);
			}

			return true;
		}

		private void SetOrAddFieldFromString([NotNull] string argConditionString, long argCount)
		{
			if (string.IsNullOrEmpty(argConditionString)) return;

			object conditionObject = FilterDefinitionMethods.DeserializeCondition(argConditionString, CategoryType);
			this.SetOrAddField(new ModelEntities.Persistency.BaseFilterCategoryMetadataSlim(CategoryType, conditionObject, argCount));
		}


		private BaseFilterFieldMetadata AddField(bool argRemovable, object argCondition, long argCount = 0)
		{
			if (FilterDefinitionMethods.CategoryIsHierarchical(CategoryType))
			{
				// A filter with a null condition is created only to split the condition into path
				// segments.
				object[] splitConditions = ((HierarchicalFilter)FilterFactory.CreateBaseFilter(CategoryType, null)).SplitConditions(argCondition);
				return this.AddFieldInner(argRemovable, splitConditions, argCount);
			}

			return this.AddFieldInner(argRemovable, new[] { argCondition }, argCount);
		}

		private BaseFilterFieldMetadata AddFieldInner(bool argRemovable, [NotNull] object[] argConditions, long argCount = 0)
		{
			// A multi-segment path matches its root among top-level nodes, while a single value
			// may match any node.
			BaseFilterFieldMetadata foundField = (argConditions.Length > 1 ? FindCategoryFieldHierarchical(argConditions[0]) : FindCategoryField(argConditions[0]));

			List<BaseFilterFieldMetadata> addedNodes = new List<BaseFilterFieldMetadata>();
			if (foundField == null)
			{
				foundField = new BaseFilterFieldMetadata(this, argConditions[0], null, argCount, argRemovable);
				// when something went wrong creating the child (due to bad condition etc...) linked filter is set to empty which is not equal to the condition sent -> return the unclonable node
				bool couldNotCreateNode = !foundField.GetLinkedFilter().ConditionEquals(argConditions[0]);
				// The failed node is not added to either set, so the caller's ConditionEquals
				// check fails on it.
				if (couldNotCreateNode)
				{
					return foundField;
				}

				bool addedToHierarchalList = m_fieldMetadataList.Add(foundField);
				bool addedToFlatList = m_flatListFields.Add(foundField);
				// Only a node newly inserted into both sets is reported.
				if (addedToHierarchalList && addedToFlatList)
				{
					addedNodes.Add(foundField);
				}
			}

			BaseFilterFieldMetadata lastResult = foundField;
			if (argConditions.Length > 1)
			{
				object[] childConditions = argConditions.Skip(1).ToArray();
				// Existing children along the path are reused, and the returned list ends with the
				// deepest node. Nodes already present in the flat set fail Add and are not
				// reported again.
				List<BaseFilterFieldMetadata> addedChildren = foundField.AddNestedChildren(childConditions);
				if (addedChildren != null)
				{
					foreach (BaseFilterFieldMetadata child in addedChildren)
					{
						if (m_flatListFields.Add(child))
						{
							addedNodes.Add(child);
						}
					}

					lastResult = addedChildren.Last();
				}
			}

			foreach (BaseFilterFieldMetadata addedMetadataField in addedNodes)
			{
				// Events are raised only after every insertion, so handlers see the complete tree.
				FieldAdded.RaiseEvent(this, new FilterMetadataFieldEventArgs(this, addedMetadataField));
			}

			return lastResult;
		}

		public static BaseFilterCategoryMetadata FromDictionary(string argCategoryName, Dictionary<string, long> argFieldsDictionary)
		{
			FilterCategoryType category = BaseFilterCategory.GetCategoryFromName(argCategoryName);

			BaseFilterCategoryMetadata retVal = new BaseFilterCategoryMetadata(category);


			IEnumerable<KeyValuePair<string, long>> dictionaryToUse;
			// For example, "a|b|c" (three segments) is processed before "a|b" (two).
			if (category == FilterCategoryType.BBOXPathList)
			{
				// make the code always sorted downwards hierarchically because set path creates hierarchies for child paths
				// but check the amount of '|' chars
				dictionaryToUse = argFieldsDictionary.OrderByDescending(kv => kv.Key.Split('|').Length);
			}
			else
			{
				dictionaryToUse = argFieldsDictionary;
			}
			foreach (KeyValuePair<string, long> kvItem in dictionaryToUse)
			{
				retVal.SetOrAddFieldFromString(kvItem.Key, kvItem.Value);
			}

			return retVal;
		}
		public override bool Equals(object argObject) => Equals(argObject as BaseFilterCategoryMetadata);
		public bool Equals(BaseFilterCategoryMetadata argCategory)
		{
			if (argCategory == null)
			{
				return false;
			}

			if (ReferenceEquals(this, argCategory))
			{
				return true;
			}

			if (this.CategoryType != argCategory.CategoryType)
			{
				return false;
			}

			if (this.ReadOnly != argCategory.ReadOnly)
			{
				return false;
			}

			if (!m_groupFilter.Equals(argCategory.m_groupFilter))
			{
				return false;
			}

			//moved at the end because this could have a bit higher performance impact due troublesome objects being compared
			if (argCategory.m_fieldMetadataList.Count != m_fieldMetadataList.Count)
			{
				return false;
			}
			// Set equality uses the fields' Equals, which compares IsRemovable, Count, parent and
			// linked filter, so categories with different counts are unequal.
			if (!new HashSet<BaseFilterFieldMetadata>(argCategory.m_fieldMetadataList).SetEquals(m_fieldMetadataList))
			{
				return false;
			}

			if (argCategory.m_flatListFields.Count != m_flatListFields.Count)
			{
				return false;
			}
			if (!new HashSet<BaseFilterFieldMetadata>(argCategory.m_flatListFields).SetEquals(m_flatListFields))
			{
				return false;
			}

			return true;
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}



		public void Dispose()
		{
		}
	}



}
