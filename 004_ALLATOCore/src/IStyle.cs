/*
 * Defines a style as a property set with change notification. It has a processing engine, LCC
 * compatibility checks, an origin, a name, a UUID, a checkmark with its own change event, an
 * owning document, the source directory parts and path, and local adjustment layer descriptors
 * that are never null. Its model-core layer comes in two forms, with or without sidecars.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.StylesSupport;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
	public interface IStyle : IPropertySet, IReadOnlyPropertySet, INotifyPropertyChanged
	{
		CoProcessingEngine ProcessingEngine { get; }

		bool IsLCCCompatible(IImage argImg);

		int GetLCCMatch(IVariant argImg);

		bool IsStyle { get; }

		bool IsStyleBrush { get; }

		bool IsModified { get; set; }

		string StyleSource { get; }

		StyleOrigins Origin { get; }

		string StyleName { get; }

		Guid UUID { get; }

		McVariantLayer GetMcLayer();

		McVariantLayer GetMcLayerWithSideCars();

		string DisplayName { get; }

		bool Checkmark { get; set; }

		event EventHandler CheckmarkChangedEvent;

		IBriviVelDocument Document { get; set; }

		IEnumerable<string> RelativeSourceDirectory { get; }

		string StylePath { get; }

		[NotNull]
		List<LocalAdjLayerInStyleDescriptor> LocalAdjDescriptors { get; }
	}
}
