/*
 * Observable adapter that exposes a variant, its retouching layers and the selected layer index.
 */
using System.ComponentModel;

namespace ALLATO.Core.Retouching
{
	public interface IRetouchingLayersAdapter : INotifyPropertyChanged
	{
		IRetouchingLayerCollection Layers { get; }

		int SelectedLayerIndex { get; set; }

		ICoreVariant Variant { get; set; }
	}
}
