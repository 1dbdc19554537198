/*
 * Extension helpers over collections and their variants: finding a variant's nearest unfiltered
 * neighbours, choosing the variant that becomes primary after images are deleted and applying that
 * choice, listing images, and flattening collection trees. On the deletion path,
 * UnselectImagesThatWillBeDeleted first asks GetPostDeletionSelectedVariant for a successor while
 * the selection and primary are still intact. Only then does it unselect the doomed variants and
 * select that successor. The successor search tries the current selection first and falls back to
 * all filtered and visible variants. Flattening is depth-first, with each parent listed before its
 * children.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ALLATO.Core.Components.Library;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework;
using ALLATO.Framework.Collections;

namespace ALLATO.Core.ModelEntities
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Scans the full variant list outward from argVariant, skipping variants the collection
        /// filters out. An output stays null when argVariant is absent or no unfiltered variant
        /// exists on that side. Example: with list [A,B,C,D], B and D filtered, and argVariant C,
        /// before is A and after is null.
        /// </summary>
        public static void FindUnfilteredNeighbors(
            this ISimpleCollection argCollection, 
            IVariant argVariant, 
            out IVariant argLastUnfilteredBeforePrimary,
            out IVariant argFirstUnfilteredAfterPrimary)
        {
            argLastUnfilteredBeforePrimary = null;
            argFirstUnfilteredAfterPrimary = null;

            var allVariants = argCollection.GetAllVariants();
            int indexOfPrimaryInAll = allVariants.IndexOf(argVariant);

            if (indexOfPrimaryInAll == -1)
            {
                return;
            }

            for (int i = indexOfPrimaryInAll - 1; i >= 0; i--)
            {
                if (!argCollection.IsVariantFilteredOut(allVariants[i]))
                {
                    argLastUnfilteredBeforePrimary = allVariants[i];
                    break;
                }
            }

            for (int i = indexOfPrimaryInAll + 1; i < allVariants.Count; i++)
            {
                if (!argCollection.IsVariantFilteredOut(allVariants[i]))
                {
                    argFirstUnfilteredAfterPrimary = allVariants[i];
                    break;
                }
            }
        }

        public static void UnselectImagesThatWillBeDeleted(this ICollection argCollection, 
            IEnumerable<IImage> argImages, 
            bool argNoUndo = false)
        {
            if (argCollection != null)
            {
                // The successor must be computed before Unselect runs, because the lookup reads
                // the current primary and selected variants.
                var postOperationSelectedVariant = argCollection.GetPostDeletionSelectedVariant(argImages);
                var variants = argImages.SelectMany(i => i.Variants).ToArray();
                // With no successor, the deleted variants are only unselected and no new primary
                // is set.
                if (postOperationSelectedVariant != null)
                {
                    argCollection.SelectedVariants.Unselect(variants, argNoUndo);
                    if (argCollection.CompareVariants != null)
                    {
                        // Each variant being deleted is also removed from CompareVariants, and the
                        // returned set is assigned back to the property.
                        foreach (var variant in variants.Intersect(argCollection.CompareVariants))
                        {
                            argCollection.CompareVariants = argCollection.CompareVariants.Remove(variant);
                        }
                    }
                    argCollection.SelectedVariants.SelectAndSetAsPrimary(postOperationSelectedVariant, argNoUndo);
                }
                else
                {
                    argCollection.SelectedVariants.Unselect(variants, argNoUndo);
                }
            }
        }

        /// <summary>
        /// Expands the images into their variants. A NullReferenceException during that expansion
        /// or the lookup is logged and treated as no successor.
        /// </summary>
        public static IVariant GetPostDeletionSelectedVariant(this ICollection argCollection, IEnumerable<IImage> argImagesThatWillBeDeleted)
        {
            try
            {
                var allvariants = argImagesThatWillBeDeleted.SelectMany(i => i.Variants).ToArray();
                return argCollection.GetPostDeletionSelectedVariant(allvariants);
            }
            catch (System.NullReferenceException ex)
            {
                Log.LogLineAndDebugFail("Removing collection containing some Null variants. How did it happen? " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns null when there is no primary, nothing to delete, or the count to delete equals
        /// the filtered and visible count. Otherwise the current selection is searched first, then
        /// all filtered and visible variants. Example: visible [A,B,C,D], selection [B,C], primary
        /// B, deleting {B,C}. The selection yields nothing, and the full list yields D, the first
        /// survivor after B.
        /// </summary>
        public static IVariant GetPostDeletionSelectedVariant(this ICollection argCollection, IEnumerable<IVariant> argVariantsThatWillBeDeleted)
        {
            var allfilteredAndVisible = argCollection.GetAllFilteredAndVisibleVariants().ToArray();
            var primaryVariant = argCollection.PrimaryVariant;
            if (primaryVariant != null && 
                argVariantsThatWillBeDeleted.Any() && 
                argVariantsThatWillBeDeleted.Count() != allfilteredAndVisible.Count())
            {
                HashSet<IVariant> variantsThatWillBeDeletedSet = new HashSet<IVariant>(argVariantsThatWillBeDeleted.Distinct());

                IVariant previousVariantAvailable = FindVariantsThatWontBeDeleted(argCollection.SelectedVariants, primaryVariant, variantsThatWillBeDeletedSet);
                if (previousVariantAvailable != null)
                {
                    return previousVariantAvailable;
                }

                return FindVariantsThatWontBeDeleted(allfilteredAndVisible, primaryVariant, variantsThatWillBeDeletedSet);
            }
            return null;
        }

        /// <summary>
        /// Walks the candidates once, remembering the last survivor before the primary and stopping
        /// at the first survivor after it; the later survivor wins. If the primary is not among the
        /// candidates, the last survivor overall is returned. Example: [A,B,C] with primary B gives
        /// C, or A when C is being deleted.
        /// </summary>
        private static IVariant FindVariantsThatWontBeDeleted(IEnumerable<IVariant> argVariantToChooseFrom, IVariant argPrimaryVariant, HashSet<IVariant> argVariantsThatWillBeDeleted)
        {
            IVariant previousVariantAvailable = null;
            IVariant nextVariantAvailable = null;
            bool hasReachedPrimary = false;
            foreach (var variant in argVariantToChooseFrom)
            {
                if (!hasReachedPrimary)
                {
                    if (variant == argPrimaryVariant)
                    {
                        hasReachedPrimary = true;
                    }
                    else if (!argVariantsThatWillBeDeleted.Contains(variant))
                    {
                        previousVariantAvailable = variant;
                    }
                }
                else if (!argVariantsThatWillBeDeleted.Contains(variant))
                {
                    nextVariantAvailable = variant;
                    break;
                }
            }
            return nextVariantAvailable ?? previousVariantAvailable;
        }

        /// <summary>
        /// Collects the collection's own images through FullICollectionImageEnumerator, which is
        /// disposed before any recursion. When argRecursive is true, each sub-collection's images
        /// are appended after the parent's. A null Collections list ends the recursion.
        /// </summary>
        public static IEnumerable<IImage> GetImagesInCollection(this ICollection argCollection, bool argRecursive)
        {
            var images = new List<IImage>();

            using (var imageEnum = new FullICollectionImageEnumerator(argCollection))
            {
                IImage image;
                while (imageEnum.GetNext(out image))
                {
                    images.Add(image);
                }
            }

            if (!argRecursive || argCollection.Collections == null)
            {
                return images;
            }

            foreach (var subCollection in argCollection.Collections)
            {
                images.AddRange(subCollection.GetImagesInCollection(argRecursive));
            }

            return images;
        }

        public static IEnumerable<IVariant> GetAdjustedAndEditableVariants(this IVariant[] argVariants, 
            Func<IVariant, bool> argIsEditable)
        {
            // Lazily keeps variants that are modified and pass argIsEditable; the predicate is
            // called only for modified variants.
            return argVariants.Where(v => v.IsModified && argIsEditable(v));
        }

        public static IEnumerable<T> FlattenCollections<T>(this IEnumerable<T> argCollections) where T : ICollection
        {
            return argCollections.Flatten(c => c.Collections.OfType<T>());
        }

        public static IEnumerable<T> FlattenAllCollections<T>(this IEnumerable<T> argAllRootCollections) where T : ICollection
        {
            // A null root list yields an empty list instead of an exception.
            if (argAllRootCollections == null)
            {
                return new List<T>();
            }
            var allCollections = new List<T>();
            foreach (var rootCollection in argAllRootCollections)
            {
                allCollections.AddRange(FlattenCollections(rootCollection));
            }
            return allCollections;
        }

        /// <summary>
        /// Pre-order and depth-first: the collection comes first, then each child of type T with
        /// its own subtree. A null Collections list makes the node a leaf. Example: root R with
        /// children X (which has child Y) and Z gives [R, X, Y, Z].
        /// </summary>
        private static List<T> FlattenCollections<T>(this T argCollection) where T : ICollection
        {
            List<T> l = new List<T>() { argCollection };
            var subCollections = argCollection.Collections?.OfType<T>();
            if (subCollections == null)
            {
                return l;
            }
            foreach (var subCollection in subCollections)
            {
                l.AddRange(FlattenCollections(subCollection));
            }
            return l;
        }
    }

	internal class DeveloperTaskReferenceList
	{
		public DeveloperTaskReferenceList()
		{
		}
	}
}
