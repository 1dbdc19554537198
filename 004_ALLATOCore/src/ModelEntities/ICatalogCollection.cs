/*
 * Adds to ICollection the making of a clone for another catalog document.
 */
using System.Collections.Immutable;
using ALLATO.Core.Interfaces;
using ALLATO.FileSystem;
using ALLATO.ModelEntities;

namespace ALLATO.Core.ModelEntities
{
	public interface ICatalogCollection : ICollection, IVariantsCollection, IPopulatableSearchProvider
	{
		/// <summary>
		/// argExactClone defaults to false, so a plain call asks for a clone that is not exact.
		/// </summary>
		ICatalogCollection MakeCloneForAnotherCatalog(IBriviVelDocument argDestinationDocument,
													  bool argExactClone = false);
	}
}
