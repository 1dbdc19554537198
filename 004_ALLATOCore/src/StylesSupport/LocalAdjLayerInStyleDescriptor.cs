/*
 * Pairs one local adjustment layer's property values with its list of mask descriptors; both start
 * empty rather than null.
 */
using System.Collections.Generic;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.ModelEntities;

namespace ALLATO.Core.StylesSupport
{
	public class LocalAdjLayerInStyleDescriptor
	{
		public IPropertySet LocalAdjLayerPropertySet { get; set; } = new PropertySet();

		public List<CoreMaskDescriptor> CoreMaskDescriptors { get; set; } = new List<CoreMaskDescriptor>();
	}
}
