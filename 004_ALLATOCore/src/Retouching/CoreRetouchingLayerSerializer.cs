/*
 * Turns a CoreRetouchingLayer into bytes and back. It maps the layer to a
 * SerializableCoreRetouchingLayer, which holds the layer's property values and a dictionary of
 * masks keyed by mask type, and passes that through a generic binary serializer. Deserializing
 * first rebuilds the layer from the stored properties, then sets each stored mask on it.
 */
using ImgCore;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Serialization;


namespace ALLATO.Core.Retouching;

public class CoreRetouchingLayerSerializer : IBinarySerializer<CoreRetouchingLayer>
{
    private readonly IBinarySerializer<SerializableCoreRetouchingLayer> m_serializer =
        new GenericBinarySerializer<SerializableCoreRetouchingLayer>();

    public byte[] SerializeCanThrow(CoreRetouchingLayer argLayer)
    {
        SerializableCoreRetouchingLayer serializable = CoreRetouchingLayerSerializer.ConvertToSerializable(argLayer);
        return m_serializer.SerializeCanThrow(serializable);
    }

    public CoreRetouchingLayer DeserializeCanThrow(byte[] argData)
    {
        SerializableCoreRetouchingLayer serializable = m_serializer.DeserializeCanThrow(argData);
        return ConvertFromSerializable(serializable);
    }

    internal static SerializableCoreRetouchingLayer ConvertToSerializable(CoreRetouchingLayer argLayer)
    {
        // Only the implemented mask types are written, each keyed by its mask type,
        // so a mask of any other type is dropped on round trip.
        return new SerializableCoreRetouchingLayer(argLayer.GetValues(),
            CoreRetouchingLayer.ImplementedMaskTypes
                .ToDictionary(t => t, argLayer.GetMaskWithType));
    }

    internal static CoreRetouchingLayer ConvertFromSerializable(SerializableCoreRetouchingLayer argSerializable)
    {
        // No undo manager is passed, so the factory gives the rebuilt layer a temporary no-undo
        // manager.
        CoreRetouchingLayer layer =
            CoreRetouchingLayerFactory.CreateRetouchingLayerWithProperties(argSerializable.Properties);

        // Masks are set only after the layer exists, because it is built from the properties
        // alone.
        foreach (var entry in argSerializable.Masks)
        {
            var (maskType, mask) = (entry.Key, entry.Value);
            layer.SetMaskWithType(maskType, mask);
        }
        
        return layer;
    }
}
