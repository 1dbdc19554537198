/*
 * Read-only layer list: enumeration, an indexer, a count, a nullable active layer, and indices
 * that either count or skip disabled layers.
 */
using System.Collections.Generic;

namespace ALLATO.Core.LocalAdjustments
{
	public interface IReadOnlyLocalAdjustmentsLayerCollection : IEnumerable<CoreLocalAdjustmentsLayer>
	{
		CoreLocalAdjustmentsLayer? ActiveLayer { get; }

		int Count { get; }

		int SelectedLayerIndexIgnoringDisabledLayers { get; }
		int IndexOf(CoreLocalAdjustmentsLayer argLayer, bool argCountDisabledLayers);
		int IndexOf(LocalAdjustmentsMask argMask, bool argCountDisabledLayers);

		CoreLocalAdjustmentsLayer this[int argIndex] { get; }
		IList<CoreLocalAdjustmentsLayer> GetEnabledLayers();
	}
}
