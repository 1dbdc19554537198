/*
 * Returns the range for a named variant property and exposes a processing engine value.
 */
using GARTARO.ModelCoreWrapper;
using ALLATO.ModelEntities;
using ALLATO.Common.ImageCore;

namespace ALLATO.Core.Ranges
{
	public interface IVariantPropertyRangesSource
	{
		PropertyRange GetVariantPropertyRange(string propertyName);

		CoProcessingEngine ProcessingEngine { get; }
	}
}
