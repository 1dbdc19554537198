/*
 * Serializable wrapper for an ordered array of layers. GetObjectData stores a count entry plus one
 * byte-array entry per layer, each produced by CoreLocalAdjustmentsLayerSerializer. The
 * deserializing constructor reads the count and then each indexed entry back in order. Failures on
 * either side are logged, tracked through MaskAnalyticsReporter and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework;

namespace ALLATO.Core.LocalAdjustments.Serialization
{
    [Serializable]
    public class SerializableLocalAdjustmentsLayerCollection : ISerializable
    {
        /// <summary>
        /// Format for the per-layer keys. With three layers the keys are
        /// "SerializedLocalAdjustmentsLayer 0", "SerializedLocalAdjustmentsLayer 1" and
        /// "SerializedLocalAdjustmentsLayer 2".
        /// </summary>
        private const string c_serializedLayerName = "SerializedLocalAdjustmentsLayer {0}";
        private const string c_serializedListCountName = "SerializedLocalAdjustmentsLayersListCount";

        [NotNull]
        private readonly CoreLocalAdjustmentsLayerSerializer m_layerSerializer = new CoreLocalAdjustmentsLayerSerializer();

        public SerializableLocalAdjustmentsLayerCollection([NotNull] CoreLocalAdjustmentsLayer[] argLayers)
        {
            Layers = argLayers;
        }

        [NotNull]
        public CoreLocalAdjustmentsLayer[] Layers { get; private set; }

        public SerializableLocalAdjustmentsLayerCollection(SerializationInfo argInfo, StreamingContext argContext)
        {
            try
            {
                // A count of zero yields an empty array. A count above the number of stored
                // entries makes GetValue throw at the first missing key, which lands in the catch
                // below.
                var count = (int)argInfo.GetValue(c_serializedListCountName, typeof(int));
                var layers = new List<CoreLocalAdjustmentsLayer>();
                for (var i = 0; i < count; i++)
                {
                    string key = string.Format(c_serializedLayerName, i);
                    var serializedLayer = (byte[])argInfo.GetValue(key, typeof(byte[]));
                    // Each buffer goes through CoreLocalAdjustmentsLayerSerializer, which rebuilds
                    // the layer from the stored mask and properties via
                    // CoreLocalAdjustmentsLayerFactory.
                    CoreLocalAdjustmentsLayer layer = m_layerSerializer.DeserializeCanThrow(serializedLayer);
                    layers.Add(layer);
                }

                Layers = layers.ToArray();
            }
            catch (Exception exception)
            {
                Log.LogLineAndDebugFail("Deserialization of LA layers failed: " + exception?.ToString());
                MaskAnalyticsReporter.Instance.TrackSerializationFailedByDeserializingLayers(exception);
                throw;
            }
        }

        public void GetObjectData(SerializationInfo argInfo, StreamingContext argContext)
        {
            try
            {
                // The count is written first and the indices start at zero, matching the loop the
                // deserializing constructor uses to rebuild the keys.
                argInfo.AddValue(c_serializedListCountName, Layers.Length);

                var i = 0;
                foreach (CoreLocalAdjustmentsLayer l in Layers)
                {
                    string key = string.Format(c_serializedLayerName, i++);

                    byte[] values = m_layerSerializer.SerializeCanThrow(l);
                    argInfo.AddValue(key, values);
                }
            }
            catch (Exception exception)
            {
                Log.LogLineAndDebugFail("Serialization of LA layers failed: " + exception?.ToString());
                MaskAnalyticsReporter.Instance.TrackSerializationFailedBySerializingLayers(exception);
                throw;
            }
        }
    }
}
