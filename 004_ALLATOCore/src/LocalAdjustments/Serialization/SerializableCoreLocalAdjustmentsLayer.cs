/*
 * Serializable carrier for one local adjustments layer, pairing its property set with its mask.
 * GetObjectData writes two byte-array entries: the properties, limited to
 * s_serializableAdjustmentLayerProperties and binary-serialized as a PropertySet, and the mask,
 * serialized through LocalAdjustmentsMaskSerializer. The protected constructor reads them back in
 * the same order. Each step logs, reports to MaskAnalyticsReporter and rethrows on failure, so a
 * failing layer aborts the enclosing serialization.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework;
using ALLATO.ModelEntities;

namespace ALLATO.Core.LocalAdjustments.Serialization
{
    [Serializable]
    public class SerializableCoreLocalAdjustmentsLayer : ISerializable
    {
        /// <summary>
        /// These names key the stored entries; changing them stops existing data from being read.
        /// </summary>
        internal const string SerializedPropertiesName = "serializedProperties";
        internal const string SerializedMaskPropertyName = "serializedMask";

        /// <summary>
        /// Names requested from Properties on save: every supported adjustment property key plus
        /// four layer-level names.
        /// </summary>
        internal static readonly string[] s_serializableAdjustmentLayerProperties = LocalAdjustmentsSupport.AdjustmentLayerSupportedProperties.Keys.Concat(
            new[] {"LayerEnabled",
                   "Name",
                   "LayerSelectPoint",
                   "MatchLook"}).ToArray();

        public SerializableCoreLocalAdjustmentsLayer([NotNull] IReadOnlyPropertySet argValues, [NotNull] LocalAdjustmentsMask argMask)
        {
            Properties = argValues;
            Mask = argMask;
        }

        protected SerializableCoreLocalAdjustmentsLayer(SerializationInfo argInfo, StreamingContext argContext)
        {
            try
            {
                // Properties are read before the mask. A failure in either is logged, tracked and
                // rethrown, so the constructor never hands back a partly built object.
                Properties = DeserializeLayerPropertiesCanThrow(argInfo);
                var serializedMask = (byte[]) argInfo.GetValue(SerializedMaskPropertyName, typeof(byte[]));
                Mask = m_maskSerializer.DeserializeCanThrow(serializedMask);
            }
            catch (Exception exception)
            {
                Log.LogLineAndDebugFail("Failed deserializing CoreLocalAdjustmentsLayer: " + exception.Message);
                MaskAnalyticsReporter.Instance.TrackSerializationFailedByDeserializingLayer(exception);
                throw;
            }
        }

        public void GetObjectData(SerializationInfo argInfo, StreamingContext argContext)
        {
            try
            {
                // Because the exception is rethrown, the mask step below is never attempted when
                // the properties fail.
                byte[] values = SerializeLayerPropertiesCanThrow();
                argInfo.AddValue(SerializedPropertiesName, values);
            }
            catch (Exception exception)
            {
                Log.LogLineAndDebugFail("Failed serializing CoreLocalAdjustmentsLayer properties: " + exception?.ToString());
                MaskAnalyticsReporter.Instance.TrackSerializationFailedBySerializingLayerProperties(exception);
                throw;
            }

            try
            {
                byte[] serializedMask = m_maskSerializer.SerializeCanThrow(Mask);
                argInfo.AddValue(SerializedMaskPropertyName, serializedMask);
            }
            catch (Exception exception)
            {
                Log.LogLineAndDebugFail("Failed serializing CoreLocalAdjustmentsLayer Mask: " + exception?.ToString());
                MaskAnalyticsReporter.Instance.TrackSerializationFailedBySerializingLayerMask(exception);
                throw;
            }
        }

        [NotNull]
        private IReadOnlyPropertySet DeserializeLayerPropertiesCanThrow([NotNull] SerializationInfo argInfo)
        {
            var serializedProperties = (byte[]) argInfo.GetValue(SerializedPropertiesName, typeof(byte[]));
            return m_propertiesSerializer.DeserializeCanThrow(serializedProperties).GetValues();
        }

        [NotNull]
        private byte[] SerializeLayerPropertiesCanThrow()
        {
            // Only the values requested by the name list are copied into a fresh PropertySet, and
            // that set is what gets binary-serialized.
            var newProperties = new PropertySet();
            var savedProperties = Properties.GetValues(s_serializableAdjustmentLayerProperties);
            newProperties.SetValues(savedProperties);
            return m_propertiesSerializer.SerializeCanThrow(newProperties);
        }

        [NotNull]
        private readonly IBinarySerializer<PropertySet> m_propertiesSerializer = new GenericBinarySerializer<PropertySet>();

        /// <summary>
        /// Field initializers run before either constructor body, so this serializer is also ready
        /// inside the deserializing constructor.
        /// </summary>
        [NotNull]
        private readonly LocalAdjustmentsMaskSerializer m_maskSerializer = new LocalAdjustmentsMaskSerializer();

        [NotNull]
        public IReadOnlyPropertySet Properties { get; private set; }

        [NotNull]
        public LocalAdjustmentsMask Mask { get; private set; }
    }
}
