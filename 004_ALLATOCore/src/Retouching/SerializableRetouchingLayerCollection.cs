/*
 * Serializes an array of retouching layers by writing their count, then each layer as a byte array
 * under a key built from its index, and rebuilds the array in the same order on read; errors on
 * either side are logged and rethrown.
 */
using System.Runtime.Serialization;
using ALLATO.Framework;

namespace ALLATO.Core.Retouching;

[Serializable]
public class SerializableRetouchingLayerCollection : ISerializable
{
	/// <summary>
	/// Filled with the layer index, so index 2 gives "SerializedRetouchingLayer 2"; reader and
	/// writer must format it the same way.
	/// </summary>
	private const string c_serializedLayerName = "SerializedRetouchingLayer {0}";
	private const string c_serializedListCountName = "SerializedRetouchingLayersListCount";

	/// <summary>
	/// Initialized before the deserialization constructor body runs, so it is available there.
	/// </summary>
	private readonly CoreRetouchingLayerSerializer m_layerSerializer = new ();

	public SerializableRetouchingLayerCollection(CoreRetouchingLayer[] argLayers)
	{
		Layers = argLayers;
	}

	public CoreRetouchingLayer[] Layers { get; private set; }

	public SerializableRetouchingLayerCollection(SerializationInfo argInfo, StreamingContext argContext)
	{
		try
		{
			// A missing count key makes GetValue throw, which is logged and rethrown; a count of
			// zero gives an empty array.
			var nrOfLayers = (int?) (argInfo.GetValue(c_serializedListCountName, typeof(int)) ?? 0)!;
			var deserializedLayers = new List<CoreRetouchingLayer>();
			for (var i = 0; i < nrOfLayers; i++)
			{
				var serializedLayerPropertyName = string.Format(c_serializedLayerName, i);
				var serializedLayer = (byte[])argInfo.GetValue(serializedLayerPropertyName, typeof(byte[]))!;
				var deserializedLayer = m_layerSerializer.DeserializeCanThrow(serializedLayer);
				deserializedLayers.Add(deserializedLayer);
			}

			Layers = deserializedLayers.ToArray();
		}
		catch (Exception ex)
		{
			Log.LogLineAndDebugFail($"Deserialization of Retouching layers failed: {ex}");

			throw;
		}
	}

	public void GetObjectData(SerializationInfo argInfo, StreamingContext argContext)
	{
		try
		{
			argInfo.AddValue(c_serializedListCountName, Layers.Length);
			var i = 0;
			foreach (var layer in Layers)
			{
				// The index starts at 0 and rises by one for each layer, matching the order the
				// reader uses to rebuild the array.
				var serializedLayerName = string.Format(c_serializedLayerName, i++);
				var serializedLayer = m_layerSerializer.SerializeCanThrow(layer);
				argInfo.AddValue(serializedLayerName, serializedLayer);
			}
		}
		catch (Exception ex)
		{
			Log.LogLineAndDebugFail($"Serialization of Retouching layers failed: {ex}");
			throw;
		}
	}
}
