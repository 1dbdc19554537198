using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.Serialization
{
    /// <summary>
    /// T must be serializable by BinaryFormatter, either [Serializable] or ISerializable, or
    /// Serialize throws.
    /// </summary>
    public sealed class GenericBinarySerializer<T> : IBinarySerializer<T>
    {
        /// <summary>
        /// Serializes the object instance into a byte buffer
        /// </summary>
        /// <param name="argObject">object to serialize</param>
        /// <returns>byte data buffer</returns>
        /// <exception cref="System.Exception">When the object cannot be serialized</exception>
        [NotNull]
        public byte[] SerializeCanThrow([NotNull] T argObject)
        {
            using (var memoryStream = new MemoryStream())
            {
                m_formatter.Serialize(memoryStream, argObject);
                // ToArray copies the written bytes, so the result stays valid after the stream is
                // disposed.
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Deserializes the object out of the byte buffer. Data would have been created by serializing a previous object instance of the same type.
        /// </summary>
        /// <param name="argData">The byte data buffer to deserialize</param>
        /// <returns>Deserialized object instance of the same type as was serialized</returns>
        /// <exception cref="System.Exception">When the object cannot be deserialized</exception>
        [NotNull]
        public T DeserializeCanThrow([NotNull] byte[] argData)
        {
            using (var memoryStream = new MemoryStream(argData))
            {
                // The cast throws InvalidCastException if the root object in the data is of
                // another type.
                return (T) m_formatter.Deserialize(memoryStream);
            }
        }

        [NotNull]
        private readonly IFormatter m_formatter = new BinaryFormatter();
    }
}
