/*
 * Orders stacks: SortBase.GetSort picks a manual-index sort or an image-based sort for a
 * SortedOrder, and both run through SortObjectBase.Compare, which settles identical and null
 * arguments before calling CompareCore. SortBase then hands its Ascending flag to the subclass
 * CompareCore, where each subclass applies the direction itself and, in some tie cases, falls back
 * to ascending file-name order. Two sorts compare equal when order and direction match, while the
 * hash uses only the order.
 */
using ALLATO.Core.ModelEntities.Internals;
using System;
using System.Collections.Generic;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core
{
	/// <summary>
	/// Fixes one null rule for every derived comparer: null sorts after any non-null value, and the
	/// same reference, including two nulls, compares equal.
	/// </summary>
	internal abstract class SortObjectBase<T> : IComparer<T>
		where T : class
	{
		protected const int RES_X_GREATER = 1;
		protected const int RES_Y_GREATER = -1;
		protected const int RES_EQUAL     = 0;

		#region IComparer<T> Members

		int IComparer<T>.Compare(T x, T y)
		{
			return Compare(x, y);
		}

		#endregion

		#region IComparer<T> Members

		public int Compare(T x, T y)
		{
			if (ReferenceEquals(x, y))
			{
				return RES_EQUAL;
			}

			// A null x counts as greater, so nulls go to the end of an ascending list; CompareCore
			// only ever sees two distinct non-null items.
			if (x == null)
			{
				return RES_X_GREATER;
			}

			if (y == null)
			{
				return RES_Y_GREATER;
			}

			return CompareCore(x, y);
		}

		#endregion

		#region Abstract Members
		/// <summary>
		/// Does the core work of comparing the two items.
		/// </summary>
		protected abstract int CompareCore(T x, T y);

		#endregion
	}

	/// <summary>
	/// The constructor is private, so only the nested sort classes can derive, and callers get
	/// instances from GetSort.
	/// </summary>
	internal abstract class SortBase : SortObjectBase<Stack>
	{
		#region Fields

		readonly SortedOrder m_order;

		#endregion

		#region Constructors

		SortBase(bool sortAscending, SortedOrder order)
		{
			m_order   = order;
			Ascending = sortAscending;
		}

		#endregion

		#region Properties

		public bool Ascending { get; set; }

		public SortedOrder SortedOrder => m_order;

		#endregion

		#region Overrides

		protected sealed override int CompareCore(Stack x, Stack y)
		{
			return CompareCore(x, y, Ascending);
		}

		public void ToggleSort()
		{
			Ascending = !Ascending;
		}

		#endregion

		#region Abstract Properties

		protected abstract int CompareCore(Stack x, Stack y, bool ascending);

		#endregion

		#region Object Overrides

		public override bool Equals(object obj)
		{
			var comp = obj as SortBase;
			return !ReferenceEquals(null, comp) && this == comp;
		}

		/// <summary>
		/// Only the order is hashed because ToggleSort can change Ascending after the sort is
		/// stored; instances equal under == always share an order, so they share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			return m_order.GetHashCode();
		}

		public static bool operator ==(SortBase a, SortBase b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (a is null || b is null) return false;
			return a.SortedOrder == b.SortedOrder && a.Ascending == b.Ascending;
		}

		public static bool operator !=(SortBase a, SortBase b)
		{
			return !(a == b);
		}

		#endregion

		/// <summary>
		/// Manual order always starts ascending whatever ascending says; any other order goes to
		/// ImageBasedStackSort, and GetImageSort throws ArgumentOutOfRangeException for an order it
		/// does not map.
		/// </summary>
		public static SortBase GetSort(SortedOrder sortOrder, bool ascending)
		{
			if (sortOrder == SortedOrder.manual)
			{
				return new ManualStackSort(true);
			}
			else
			{
				return new ImageBasedStackSort(ascending, sortOrder);
			}
		}

		sealed class ImageBasedStackSort : SortBase
		{
			readonly SortImageBase m_imageSort;

			const SortedOrder c_fallbackSortOrder = SortedOrder.filename;
			// Sort the stacks alphanumerically by file name.
			// This is used to resolve a sort if the sort options have the same value.
			static readonly SortImageBase s_fallbackSort = GetImageSort(SortedOrder.filename);

			public ImageBasedStackSort(bool sortAscending, SortedOrder primaryImageSort)
				: base(sortAscending, primaryImageSort)
			{
				m_imageSort = GetImageSort(primaryImageSort);
				if (m_imageSort == null)
				{
					throw new ArgumentOutOfRangeException(nameof(primaryImageSort));
				}
			}

			protected override int CompareCore(Stack x, Stack y, bool ascending)
			{
				var ici1 = x.Image as BriviVelImage;
				var ici2 = y.Image as BriviVelImage;
				if (ReferenceEquals(ici1, ici2))
				{
					return 0;
					// Both stacks hold the same image or are both empty, we don't have to sort them
				}
				// With one image missing, whether empty or not a BriviVelImage after the cast,
				// direction is forced to ascending so a descending sort does not flip where
				// m_imageSort places it.
				if (ici1 == null || ici2 == null)
				{
					ascending = true; 
					// Empty stacks are always on the front of the list, no matter how the image sort is orientated 
				}
				int res = m_imageSort.Compare(ici1, ici2);

				// Ties on a non-filename order go to the name comparer and are returned without
				// applying direction, so two stacks with equal ratings stay in ascending name
				// order even when sorting descending; a filename sort has no further tiebreak.
				if (res == 0 && SortedOrder != c_fallbackSortOrder)
				{
					// They were equal; our secondary sort is method is SortImageNames, which is always ascending.
					return s_fallbackSort.Compare(ici1, ici2);
				}

				return ascending ? res : -res;
			}

			static SortImageBase GetImageSort(SortedOrder primaryImageSort)
			{
				switch (primaryImageSort)
				{
					case SortedOrder.filename:    return SortImageBase.NameComparer;
					case SortedOrder.date:        return SortImageBase.MetadataDateComparer;
					case SortedOrder.rating:      return SortImageBase.PrimaryVariantRatingComparer;
					case SortedOrder.iso:         return SortImageBase.MetadataISOComparer;
					case SortedOrder.size:        return SortImageBase.FileSizeComparer;
					case SortedOrder.colorTag:    return SortImageBase.PrimaryVariantColorTagComparer;
					case SortedOrder.processState:return SortImageBase.PrimaryVariantProcessedComparer;
					case SortedOrder.width:       return SortImageBase.MetadataWidthComparer;
					case SortedOrder.cameraLens:  return SortImageBase.MetadataLensComparer;
					case SortedOrder.focalLength: return SortImageBase.MetadataFocalLengthComparer;
					case SortedOrder.aperture:    return SortImageBase.MetadataApertureComparer;
					case SortedOrder.shutterSpeed:return SortImageBase.MetadataShutterSpeedComparer;
					case SortedOrder.extension:   return SortImageBase.ExtensionComparer;
					case SortedOrder.height:      return SortImageBase.MetadataHeightComparer;
					case SortedOrder.SequenceId:  return SortImageBase.MetadataSequenceIdComparer;
					default:
						throw new ArgumentOutOfRangeException(nameof(primaryImageSort));
				}
			}
		}

		sealed class ManualStackSort : SortBase
		{
			// Sort the stacks alphanumerically by file name if the stacks have no manual sort index.
			// This is used to resolve a sort if the sort options have the same value.
			static readonly ImageBasedStackSort s_fallbackSort = new ImageBasedStackSort(true, SortedOrder.filename);

			public ManualStackSort(bool sortAscending) : base(sortAscending, SortedOrder.manual) {}
			protected override int CompareCore(Stack x, Stack y, bool ascending)
			{
				// A ManualSortIndex of -1 means no index: indexed stacks come before unindexed
				// ones in either direction, and two unindexed stacks fall back to ascending
				// file-name order.
				long xInt = x.ManualSortIndex;
				long yInt = y.ManualSortIndex;
				if (xInt == -1 || yInt == -1)
				{
					if (xInt == yInt)
					{
						return s_fallbackSort.Compare(x, y);
					}
					else if (xInt != -1)
					{
						return RES_Y_GREATER;
					}
					else
					{
						return RES_X_GREATER;
					}
				}

				// For indices 3 and 7, CompareTo gives -1, so x comes first when ascending and
				// after when descending; equal indices return 0 with no tiebreak.
				int res = xInt.CompareTo(yInt);
				return Ascending ? res : -res;
			}
		}
	}
}
