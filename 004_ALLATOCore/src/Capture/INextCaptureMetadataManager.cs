/*
 * Extends the next capture manager with metadata: it copies metadata from a source property set,
 * exposes the list of metadata keys in use, and returns the metadata as a property set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ALLATO.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Capture
{
	public interface INextCaptureMetadataManager : INextCaptureManager, INotifyPropertyChanged
	{
		void ApplyMetadataFromSource([NotNull] IReadOnlyPropertySet argPropertySetSource);

		[NotNull]
		List<string> UsedMetadataPropertiesKeys { get; }

		IPropertySet GetMetadata();
	}
}
