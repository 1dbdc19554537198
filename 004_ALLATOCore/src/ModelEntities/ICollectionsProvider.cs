/*
 * Exposes a read-only observable list of child collections.
 */
using ALLATO.Framework.Collections;

namespace ALLATO.Core.ModelEntities
{
	public interface ICollectionsProvider
	{
		IP1ReadOnlyObservableCollection<ICollection> Collections { get; }
	}
}
