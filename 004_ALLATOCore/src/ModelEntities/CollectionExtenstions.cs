/*
 * Helpers over collections that work out which variant becomes primary once others are deleted,
 * find unfiltered neighbours of a variant, and gather images. Deletion handling first picks a
 * successor from the current primary and selection, and only then changes the selection. A
 * successor is looked for first among selected variants, then among filtered visible ones.
 */
using ALLATO.Framework;
using ALLATO.Framework.Collections;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core.ModelEntities
{
	public static class CollectionExtenstions
	{
		/// <summary>
		/// For variants [A,B,C,D,E] with C given and B filtered out, the outputs are A and D; both
		/// stay null when the variant is absent or no unfiltered neighbour exists.
		/// </summary>
		public static void FindUnfilteredNeighbors( this ISimpleCollection argCollection, IVariant argVariant, out IVariant? argLastUnfilteredBeforePrimary, out IVariant? argFirstUnfilteredAfterPrimary )
		{
			argLastUnfilteredBeforePrimary = null;
			argFirstUnfilteredAfterPrimary = null;

			IReadOnlyList<IVariant> variants = argCollection.GetAllVariants();
			int indexOfPrimary = variants.IndexOf( argVariant );
			if (indexOfPrimary == -1)
				return;

			for (int i = indexOfPrimary - 1; i >= 0; --i) // Find last unfiltered variant before primary.
			{
				if (argCollection.IsVariantFilteredOut( variants[i] ))
					continue;

				argLastUnfilteredBeforePrimary = variants[i];
				break;
			}

			for (int i = indexOfPrimary + 1; i < variants.Count; ++i) // Find first unfiltered variant after primary.
			{
				if (argCollection.IsVariantFilteredOut( variants[i] ))
					continue;

				argFirstUnfilteredAfterPrimary = variants[i];
				break;
			}
		}

		public static void UnselectImagesThatWillBeDeleted
		(
			this ICollection argCollection, 
			IEnumerable<IImage> argImages,
			bool argNoUndo = false
		)
        {
			if (argCollection != null)
            { 
				// The successor is computed before Unselect runs, because it depends on the
				// current primary and selection.
				IVariant? postDeletionActiveVariant = argCollection.GetPostDeletionSelectedVariant(argImages);
				IVariant[] variants = argImages.SelectMany(i => i.Variants).ToArray();
				// Both branches unselect the deleted variants and clear a compare variant that is
				// among them; only a found successor is selected and made primary.
				if (postDeletionActiveVariant != null)
                {
					argCollection.SelectedVariants.Unselect( variants, argNoUndo );
					IVariant? compareVariant = argCollection.CompareVariant;
					if (compareVariant != null && variants.Contains( compareVariant ))
					{
						argCollection.CompareVariant = null;
					}

					argCollection.SelectedVariants.SelectAndSetAsPrimary( postDeletionActiveVariant, argNoUndo );
                }
                else
                {
					argCollection.SelectedVariants.Unselect( variants, argNoUndo );
					IVariant? compareVariant = argCollection.CompareVariant;
					if (compareVariant != null && variants.Contains( compareVariant ))
					{
						argCollection.CompareVariant = null;
					}
				}
			}
		}

		public static IVariant? GetPostDeletionSelectedVariant
		(
			this ICollection argCollection, 
			IEnumerable<IImage> argImagesThatWillBeDeleted
		)
        {
			try
			{
				// A NullReferenceException while flattening the images' variants is logged and
				// turns into a null result, meaning no successor.
				return argCollection.GetPostDeletionSelectedVariant(argImagesThatWillBeDeleted.SelectMany(i => i.Variants).ToArray());
			}
			catch(NullReferenceException ex)
            {
				Log.LogLineAndDebugFail("Removing collection containing some Null variants. How did it happen? " + ex.ToString());
				return null;
            }
		}

		public static IVariant? GetPostDeletionSelectedVariant
		(
			this ICollection argCollection, 
			IEnumerable<IVariant> argVariantsThatWillBeDeleted
		)
        {
			// Snapshot of the filtered, visible variants, used both for the count check and as the
			// fallback search order.
			IEnumerable<IVariant> currentFilteredVariants = argCollection.GetAllFilteredAndVisibleVariants().ToArray();
			IVariant? congregatedCollectionPrimary = argCollection.PrimaryVariant;
			// Only counts are compared, so deleting 3 variants from 3 visible ones yields null;
			// duplicates or invisible variants in the input also count toward this total.
			if ( congregatedCollectionPrimary is not null &&
				argVariantsThatWillBeDeleted.Any()            && // Pointless to search if no variants are going to be removed.
				argVariantsThatWillBeDeleted.Count() != currentFilteredVariants.Count() // If all variants are removed, there is no variant to keep.
			)
			{
				// A set gives fast membership checks during both searches and removes duplicates.
				HashSet<IVariant> variantsToRemove = new HashSet<IVariant>( argVariantsThatWillBeDeleted.Distinct() );

				// First, try to find a successor among already selected variants.
				IVariant? postDeletionVariantToPrimary = FindVariantsThatWontBeDeleted
					(
						argCollection.SelectedVariants, 
						congregatedCollectionPrimary,
						variantsToRemove
					);
				if (postDeletionVariantToPrimary != null)
					return postDeletionVariantToPrimary;

				// Otherwise try to find a successor among visible variants
				return FindVariantsThatWontBeDeleted( currentFilteredVariants, congregatedCollectionPrimary, variantsToRemove );
			}
			return null;
		}

		/// <summary>
		/// Walks the candidates in order, remembering the last survivor before the primary, and
		/// returns the first survivor after it, or else the last one before it. For [A,B,P,C,D],
		/// deleting {C} gives D, and deleting {C,D} gives B. If the primary is not in the list, the
		/// last survivor in the whole list is returned.
		/// </summary>
		private static IVariant? FindVariantsThatWontBeDeleted
		(
			IEnumerable<IVariant> argVariantToChooseFrom, 
			IVariant argPrimaryVariant, 
			HashSet<IVariant> argVariantsThatWillBeDeleted
		)
        {
			IVariant? lastVariantBeforePrimary = null;
			IVariant? firstVariantAfterPrimary = null;

			bool passedPrimary = false;
			foreach (IVariant variant in argVariantToChooseFrom)
			{
				if (passedPrimary == false)
				{
					// The primary is matched by reference, while deletion uses the set's equality.
					if (ReferenceEquals( variant, argPrimaryVariant ))
					{
						passedPrimary = true;
					}
					else if (!argVariantsThatWillBeDeleted.Contains( variant ))
						lastVariantBeforePrimary = variant;
				}
				else if (!argVariantsThatWillBeDeleted.Contains( variant ))
				{
					firstVariantAfterPrimary = variant;
					break;
				}
			}
			return firstVariantAfterPrimary ?? lastVariantBeforePrimary;
		}

		public static IEnumerable<IImage> GetImagesInCollection
		(
			this ICollection argCollection, 
			bool argRecursive
		)
        {
			List<IImage> imageList = new List<IImage>();

			// The enumerator is disposed by the using block even if adding an image throws.
			using (var enumerator = new FullICollectionImageEnumerator( argCollection ))
            {
                while (enumerator.GetNext( out IImage image ))
                {
					imageList.Add( image );
				}
			}

			// Non-recursive calls, or collections with no sub-collection list, stop after the
			// collection's own images.
			if (!argRecursive || argCollection.Collections is null)
				return imageList;

			// Depth-first order: a collection's own images come before those of each
			// sub-collection in turn.
			foreach (ICollection subCollection in argCollection.Collections)
			{
				imageList.AddRange( GetImagesInCollection( subCollection, argRecursive ) );
			}

			return imageList;
		}

		/// <summary>
		/// Get the adjusted and editable variants.
		/// </summary>
		/// <param name="argVariants">
        /// The variants to filter.
        /// </param>
		/// <param name="argIsEditable">
		/// The is editable.
		/// </param>
		/// <returns>
		/// The variants that are modified and editable.
		/// </returns>
		public static IVariant[] GetAdjustedAndEditableVariants
		(
			this IVariant[] argVariants,
			Func<IVariant, bool> argIsEditable
		)
		{
			// An empty input returns the same array instance; otherwise a new array holds only the
			// variants that are modified and accepted by the callback.
			if (argVariants.Length == 0)
				return argVariants;

			return argVariants.Where( v => v.IsModified && argIsEditable( v ) ).ToArray();
		}

		public static IEnumerable<T> FlattenCollections<T>(this IEnumerable<T> argCollections) where T : ICollection
        {
			// Passes Flatten a selector that yields each collection's sub-collections, keeping
			// only those of type T.
			return argCollections.Flatten(c => c.Collections.OfType<T>());
        }
	}
}
