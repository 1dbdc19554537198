/*
 * Converts a layer collection to and from its serializable array form. ConvertToSerializable
 * snapshots the current layers into an array. ConvertFromSerializable builds a new
 * LocalAdjustmentsLayerCollection bound to the given undo manager and adds the layers in array
 * order through AddWithNoUndo.
 */
using System;
using System.Linq;
using ALLATO.Core.UndoSupport;


namespace ALLATO.Core.LocalAdjustments.Serialization
{
    public sealed class LocalAdjustmentsLayerCollectionSerializer
    {
        internal static SerializableLocalAdjustmentsLayerCollection ConvertToSerializable(ILocalAdjustmentsLayerCollection argLayers)
        {
            return new SerializableLocalAdjustmentsLayerCollection(argLayers.ToArray());
        }

        internal static ILocalAdjustmentsLayerCollection ConvertFromSerializable(SerializableLocalAdjustmentsLayerCollection argSerializableLayers, IUndoManager argUndoManager)
        {
            // Null input throws ArgumentNullException rather than yielding an empty collection.
            if (argSerializableLayers == null)
            {
                throw new ArgumentNullException("argSerializableLayers");
            }

            var layers = new LocalAdjustmentsLayerCollection(argUndoManager, null);
            foreach (var l in argSerializableLayers.Layers)
            {
                layers.AddWithNoUndo(l, false);
            }

            return layers;
        }
    }
}
