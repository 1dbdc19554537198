/*
 * Orders stacks by one metadata value, read with a key that each subclass supplies, from each
 * stack's first image. A flag set at construction picks numeric or logical string comparison.
 * Ties, missing images and empty values fall back to the name order in SortName.
 */
using ALLATO.Common;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Framework.Collections;

namespace ALLATO.Core
{
	internal abstract class MetaSort : SortBase
	{
		private readonly bool NumericCompare;

		protected MetaSort(bool sortdDown, bool numericCompare) : base(sortdDown)
		{
			NumericCompare = numericCompare;
		}

		public override int Compare(Stack x, Stack y)
		{
			var result = 0;

			string metaDataX = null;
			string metaDataY = null;
			// If either stack has no images, result stays 0 and the name order decides.
			if (x.Images.Count > 0 && y.Images.Count > 0)
			{
				metaDataX = x.Images[0].GetMetaDataValue(MetaKey);
				metaDataY = y.Images[0].GetMetaDataValue(MetaKey);
				// Values are compared only when at least one is non-empty, so two empty values
				// count as a tie.
				if (!string.IsNullOrEmpty(metaDataX) || !string.IsNullOrEmpty(metaDataY))
				{
					result = NumericCompare
						? CompareHelper.NumericCompare(metaDataX, metaDataY)
						: StringLogicalComparer.CompareStrings(metaDataX, metaDataY);
				}
			}

			if (result == 0)
			{
				return SortName.Compare(x, y, Ascending);
			}

			// A non-zero result is negated for descending order. The name fallback above applies
			// the direction on its own.
			return sortAscending ? result : -result;
		}

		protected abstract string MetaKey { get; }
	}
}
