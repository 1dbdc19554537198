using System.Linq;

using ALLATO.Core.LocalAdjustments.Serialization;
using ALLATO.Core.UndoSupport;

namespace ALLATO.Core.Retouching
{
	public class RetouchingLayerCollectionSerializer
	{
		internal static SerializableRetouchingLayerCollection ConvertToSerializable(IRetouchingLayerCollection argLayers)
		{
			// Stores a snapshot array of the current layers.
			return new SerializableRetouchingLayerCollection(argLayers.ToArray());
		}

		/// <summary>
		/// Creates a new layer collection based on the data found in the given serializable layer collection.
		/// </summary>
		/// <param name="argSerializableLayers"></param>
		/// <param name="argUndoManager"></param>
		/// <returns></returns>
		internal static IRetouchingLayerCollection? ConvertFromSerializable(SerializableRetouchingLayerCollection argSerializableLayers, IUndoManager? argUndoManager)
		{
			RetouchingLayerCollection layers = new RetouchingLayerCollection(argUndoManager);
			// Layers are added without undo, since loading saved data should not create undo
			// steps.
			foreach (CoreRetouchingLayer layer in argSerializableLayers.Layers)
			{
				layers.AddWithNoUndo(layer);
			}
			// Never returns null here, despite the nullable return type.
			return layers;
		}
	}
}
