/*
 * Defines a stack of images with an owning image, an expanded state, a collection, and an event
 * for when its images collection is changing.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core
{
	public interface IImagesStack : INotifyPropertyChanged
	{
		ISimpleCollection Collection { get; }

		bool Expanded { get; set; }

		IImage Image { get; }

		event NotifyCollectionChangedEventHandler ImagesCollectionChanging;
	}
}
