using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.Serialization
{
    /// <summary>
    /// Converts a layer to its serializable form and back, and hands the byte encoding to a
    /// GenericBinarySerializer.
    /// </summary>
    public sealed class CoreLocalAdjustmentsLayerSerializer : IBinarySerializer<CoreLocalAdjustmentsLayer>
    {
        /// <summary>
        /// Serializes the object instance into a byte buffer
        /// </summary>
        /// <param name="argLayer">object to serialize</param>
        /// <returns>byte data buffer</returns>
        /// <exception cref="System.Exception">When the object cannot be serialized</exception>
        [NotNull]
        public byte[] SerializeCanThrow([NotNull] CoreLocalAdjustmentsLayer argLayer)
        {
            var serializable = ConvertToSerializable(argLayer);
            return m_serializer.SerializeCanThrow(serializable);
        }

        /// <summary>
        /// Deserializes the object out of the byte buffer. Data would have been created by serializing a previous object instance of the same type.
        /// </summary>
        /// <param name="argData">The byte data buffer to deserialize</param>
        /// <returns>Deserialized object instance of the same type as was serialized</returns>
        /// <exception cref="System.Exception">When the object cannot be deserialized</exception>
        [NotNull]
        public CoreLocalAdjustmentsLayer DeserializeCanThrow([NotNull] byte[] argData)
        {
            // Exceptions from the formatter and from the nested ISerializable constructors
            // propagate unchanged.
            return ConvertFromSerializable(m_serializer.DeserializeCanThrow(argData));
        }

        [NotNull]
        internal static SerializableCoreLocalAdjustmentsLayer ConvertToSerializable([NotNull] CoreLocalAdjustmentsLayer argLayer)
        {
            // Only the layer's values and mask are carried over. ConvertFromSerializable rebuilds
            // the layer from just these two.
            var values = argLayer.GetValues();
            return new SerializableCoreLocalAdjustmentsLayer(values, argLayer.Mask);
        }

        [NotNull]
        internal static CoreLocalAdjustmentsLayer ConvertFromSerializable([NotNull] SerializableCoreLocalAdjustmentsLayer argSerializable)
        {
            // Returns a layer built by the factory, not the instance that was serialized.
            return CoreLocalAdjustmentsLayerFactory.CreateWithProperties(argSerializable.Mask, argSerializable.Properties);
        }

        [NotNull]
        private readonly IBinarySerializer<SerializableCoreLocalAdjustmentsLayer> m_serializer = new GenericBinarySerializer<SerializableCoreLocalAdjustmentsLayer>();
    }
}
