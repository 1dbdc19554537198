using System;
using ImgCore;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Framework;

namespace ALLATO.Core.LocalAdjustments.Serialization
{
    /// <summary>
    /// Turns a mask into bytes through SerializableLocalAdjustmentsMask, and back.
    /// </summary>
    public sealed class LocalAdjustmentsMaskSerializer : IBinarySerializer<LocalAdjustmentsMask>
    {
        /// <summary>
        /// Serializes the mask into a byte buffer
        /// </summary>
        /// <param name="argMask">Mask to serialize</param>
        /// <returns>byte data buffer</returns>
        /// <exception cref="System.Exception">When the object cannot be serialized</exception>
        public byte[] SerializeCanThrow(LocalAdjustmentsMask argMask)
        {
            SerializableLocalAdjustmentsMask serializable = ConvertToSerializable(argMask);
            return m_serializer.SerializeCanThrow(serializable);
        }

        /// <summary>
        /// Deserializes the mask out of the byte buffer. Data would have been created by serializing a previous mask data object.
        /// </summary>
        /// <param name="argData">The byte data buffer to deserialize</param>
        /// <returns>Deserialized mask instance</returns>
        /// <exception cref="System.Exception">When the mask cannot be deserialized</exception>
        public LocalAdjustmentsMask DeserializeCanThrow(byte[] argData)
        {
            return ConvertFromSerializable(m_serializer.DeserializeCanThrow(argData));
        }

        /// <summary>
        /// Create a serializable version of the LocalAdjustmentsMask
        /// </summary>
        /// <param name="argMask">The mask to convert to a serializable version</param>
        /// <returns>A serializable version of argMask</returns>
        /// <exception cref="System.NullReferenceException">Thrown if the mask data is unable to load</exception>
        internal static SerializableLocalAdjustmentsMask ConvertToSerializable(LocalAdjustmentsMask argMask)
        {
            // A null handle throws, so a mask whose data is not loaded cannot be serialized.
            LocalAdjustmentsMaskHandle maskHandle = argMask.GetHandle();
            if (maskHandle == null)
            {
                throw new NullReferenceException("Mask handle was null when ConvertToSerializable");
            }

            // The metadata is written on the clone, not on maskHandle. This way the serialized
            // handle carries name, contents type and skin options next to its data.
            LocalAdjustmentsMaskHandle clone = maskHandle.CloneWithLogging("ConvertToSerializable");
            LocalAdjustmentsMask.SetHandleMetadata(clone, argMask.Name, argMask.GeneratedMaskContents, argMask.SkinMaskOptions);
            return new SerializableLocalAdjustmentsMask(argMask.GUID, argMask.GeneratedMaskContents, argMask.SkinMaskOptions, clone);
        }

        /// <summary>
        /// Create a LocalAdjustmentsMask from a serializable version
        /// </summary>
        /// <param name="argSerializable">The serializable version to create the LocalAdjustmentsMask</param>
        /// <returns>A LocalAdjustmentsMask based on argSerializable</returns>
        internal static LocalAdjustmentsMask ConvertFromSerializable(SerializableLocalAdjustmentsMask argSerializable)
        {
            // The restored mask keeps the stored GUID and uses the default broadcaster and memory
            // usage control instances.
            var mask = new LocalAdjustmentsMask(argSerializable.Guid, MaskMissingErrorBroadcaster.DefaultInstance, LocalAdjustmentsMemoryUsageControl.Instance);
            mask.SetHandle(argSerializable.Handle, false, argSerializable.GeneratedMaskContents, argSerializable.SkinMaskOptions);
            return mask;
        }

        /// <summary>
        /// A null or invalid handle returns null instead of throwing. Otherwise a clone is wrapped
        /// with a fresh GUID, no generated contents and default skin options, so each call yields a
        /// different GUID.
        /// </summary>
        internal static SerializableLocalAdjustmentsMask CreateSerializableMaskFromMaskHandle(LocalAdjustmentsMaskHandle blemishProtectionMask)
        {
            LocalAdjustmentsMaskHandle maskHandle = blemishProtectionMask;
            if (maskHandle == null || maskHandle.IsInvalid)
            {
                return null;
            }

            return new SerializableLocalAdjustmentsMask(Guid.NewGuid(), LocalAdjustmentsMask.GeneratedMaskContentsType.None, default(LocalAdjustmentsMask.SkinMaskType), maskHandle.CloneWithLogging("CreateSerializableMaskFromMaskHandle"));
        }

        private readonly IBinarySerializer<SerializableLocalAdjustmentsMask> m_serializer = new GenericBinarySerializer<SerializableLocalAdjustmentsMask>();
    }
}
