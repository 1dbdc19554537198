/*
 * Carries a retouching layer's property values and its masks by type through ISerializable.
 * Properties are written as one byte array under a single key and include only the names listed in
 * s_serializableRetouchingLayerProperties. Each mask is written under its enum name, and a null
 * mask is stored as an empty array. Reading reverses this: properties become a snapshot, and masks
 * are looked up for each implemented mask type, skipping types absent from the stream. Property
 * failures and most mask failures are logged and rethrown.
 */
using System.Runtime.Serialization;
using ImgCore;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Serialization;
using ALLATO.Framework;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Retouching;

[Serializable]
public class SerializableCoreRetouchingLayer : ISerializable
{
	/// <summary>
	/// Key for the properties blob; reading and writing both use it, so a stream written under
	/// another key cannot be read.
	/// </summary>
	internal const string SerializedPropertiesName = "serializedRetouchingProperties";

	public IReadOnlyPropertySet Properties { get; private set; }
	/// <summary>
	/// A type mapped to null was stored without a mask; a type with no key was not stored at all.
	/// </summary>
	public Dictionary<IC_RetouchingMaskType, LocalAdjustmentsMask?> Masks { get; private set; }

	/// <summary>
	/// Field initializers run before either constructor body, so both serializers are ready during
	/// deserialization.
	/// </summary>
	private readonly IBinarySerializer<PropertySet> m_propertiesSerializer = new GenericBinarySerializer<PropertySet>();
	private readonly LocalAdjustmentsMaskSerializer m_maskSerializer = new ();


	public SerializableCoreRetouchingLayer(IReadOnlyPropertySet argValues, Dictionary<IC_RetouchingMaskType, LocalAdjustmentsMask?> argMasks)
	{
		Properties = argValues;
		Masks = argMasks;
	}

	/// <summary>
	/// Properties are read first, then masks; any exception is logged and rethrown so the
	/// serialization framework sees the failure.
	/// </summary>
	protected SerializableCoreRetouchingLayer(SerializationInfo argInfo, StreamingContext argContext)
	{
		try
		{
			Properties = DeserializeLayerPropertiesCanThrow(argInfo);
			Masks = DeserializeMask(argInfo);
		}
		catch (Exception ex)
		{
			Log.LogLineAndDebugFail($"Failed deserializing CoreRetouchingLayer: {ex.Message}");
			throw;
		}
	}

	/// <summary>
	/// Two separate try blocks let the log tell a property failure from a mask failure; both
	/// rethrow.
	/// </summary>
	public void GetObjectData(SerializationInfo argInfo, StreamingContext argContext)
	{
		try
		{
			var serializedRetouchingProperties = SerializeLayerPropertiesCanThrow();
			argInfo.AddValue(SerializedPropertiesName, serializedRetouchingProperties);
		}
		catch (Exception ex)
		{
			Log.LogLineAndDebugFail($"Failed serializing CoreRetouchingLayer properties: {ex}");
			throw;
		}

		try
		{
			SerializeMasks(argInfo, Masks);
		}
		catch (Exception ex)
		{
			Log.LogLineAndDebugFail($"Failed serializing Retouching Mask: {ex}");
			throw;
		}
	}

	private IReadOnlyPropertySet DeserializeLayerPropertiesCanThrow(SerializationInfo argInfo)
	{
		// GetValue throws a SerializationException if the key is absent, which the constructor
		// logs and rethrows.
		var serializedLayer = (byte[])argInfo.GetValue(SerializedPropertiesName, typeof(byte[]))!;
		return m_propertiesSerializer.DeserializeCanThrow(serializedLayer)
			.GetValues(); // Create a snapshot of current deserialized values
	}

	private byte[] SerializeLayerPropertiesCanThrow()
	{
		var layer = new PropertySet();
		// Only the names in s_serializableRetouchingLayerProperties are copied, so no other
		// property on the layer is written.
		var layerProperties = Properties.GetValues(s_serializableRetouchingLayerProperties);
		layer.SetValues(layerProperties);

		return m_propertiesSerializer.SerializeCanThrow(layer);
	}

	private Dictionary<IC_RetouchingMaskType, LocalAdjustmentsMask?> DeserializeMask(SerializationInfo argInfo)
	{
		try
		{
			var masks = new Dictionary<IC_RetouchingMaskType, LocalAdjustmentsMask?>();

			// Only implemented mask types are looked up, so a key for any other type in the stream
			// is ignored.
			foreach (var maskType in CoreRetouchingLayer.ImplementedMaskTypes)
			{
				var maskTypeName = Enum.GetName(typeof(IC_RetouchingMaskType), maskType) ?? "";
				byte[]? serializedData;
				try
				{
					// A missing key throws SerializationException; catching it here skips only
					// that type.
					serializedData = argInfo.GetValue(maskTypeName, typeof(byte[])) as byte[];
				}
				catch (SerializationException)
				{
					continue;
				}
				if (serializedData is not null)
				{
					// An empty array, which is what a null mask is written as, restores a null
					// entry.
					masks[maskType] = serializedData.Length == 0
						? null
						: m_maskSerializer.DeserializeCanThrow(serializedData);
				}
			}

			return masks;
		}
		catch (SerializationException) // this may happen when deserializing old (pre-masking) clip versions
		{
			return new Dictionary<IC_RetouchingMaskType, LocalAdjustmentsMask?>();
		}
	}

	/// <summary>
	/// Writes every dictionary entry, not just implemented types, while only implemented types are
	/// read back.
	/// </summary>
	private void SerializeMasks(SerializationInfo argInfo, Dictionary<IC_RetouchingMaskType, LocalAdjustmentsMask?> argMask)
	{
		foreach (var maskEntry in argMask)
		{
			// A null mask is written as an empty array so the reader can restore it as null.
			var serializedMask = maskEntry.Value == null
				? []
				: m_maskSerializer.SerializeCanThrow(maskEntry.Value);
			argInfo.AddValue(Enum.GetName(typeof(IC_RetouchingMaskType), maskEntry.Key), serializedMask);
		}
	}

	/// <summary>
	/// Whitelist of property names saved for a layer; a name missing here is dropped on save and
	/// absent after load.
	/// </summary>
	internal static readonly string[] s_serializableRetouchingLayerProperties =
	[
		nameof(CoreRetouchingLayer.RetouchingOpacity),

		nameof(CoreRetouchingLayer.BlemishRemovalMaskUUID),
		nameof(CoreRetouchingLayer.BlemishRemovalMaskCrop),
		nameof(CoreRetouchingLayer.BlemishRemovalAmount),

		nameof(CoreRetouchingLayer.DarkCirclesReductionMaskUUID),
		nameof(CoreRetouchingLayer.DarkCirclesReductionMaskCrop),
		nameof(CoreRetouchingLayer.DarkCirclesReductionAmount),

		nameof(CoreRetouchingLayer.FaceSculptingMaskUUID),         // String, store as is
		nameof(CoreRetouchingLayer.FaceSculptingMaskCrop),         // RectangleF, store as is
		nameof(CoreRetouchingLayer.FaceSculptingContouring),       // Float, store as is

		nameof(CoreRetouchingLayer.SkinEveningMaskUUID),           // String, store as is
		nameof(CoreRetouchingLayer.SkinEveningMaskCrop),           // RectangleF, store as is
		nameof(CoreRetouchingLayer.SkinEveningAmount),             // Float, store as is
		nameof(CoreRetouchingLayer.SkinEveningTexture),

		nameof(CoreRetouchingLayer.TeethWhiteningMaskUUID),       // String, store as is
		nameof(CoreRetouchingLayer.TeethWhiteningMaskCrop),       // RectangleF, store as is
		nameof(CoreRetouchingLayer.TeethWhiteningDesaturation),   // Float, store as is
		nameof(CoreRetouchingLayer.TeethWhiteningBrightness),     // Float, store as is

		nameof(CoreRetouchingLayer.EyeBrightLeftIrisMaskUUID),    // String, store as is
		nameof(CoreRetouchingLayer.EyeBrightLeftIrisMaskCrop),    // RectangleF, store as is
		nameof(CoreRetouchingLayer.EyeBrightLeftIrisAmount),      // Float, store as is

		nameof(CoreRetouchingLayer.EyeBrightLeftScleraMaskUUID),  // String, store as is
		nameof(CoreRetouchingLayer.EyeBrightLeftScleraMaskCrop),  // RectangleF, store as is
		nameof(CoreRetouchingLayer.EyeBrightLeftScleraAmount),    // Float, store as is

		nameof(CoreRetouchingLayer.EyeBrightRightIrisMaskUUID),   // String, store as is
		nameof(CoreRetouchingLayer.EyeBrightRightIrisMaskCrop),   // RectangleF, store as is
		nameof(CoreRetouchingLayer.EyeBrightRightIrisAmount),     // Float, store as is

		nameof(CoreRetouchingLayer.EyeBrightRightScleraMaskUUID), // String, store as is
		nameof(CoreRetouchingLayer.EyeBrightRightScleraMaskCrop), // RectangleF, store as is
		nameof(CoreRetouchingLayer.EyeBrightRightScleraAmount),   // Float, store as is

		nameof(CoreRetouchingLayer.EyeBrightBothIrisAmount),      // Float, store as is

		nameof(CoreRetouchingLayer.EyeBrightBothScleraAmount),

		nameof(ICoreVariant.IncludeNeckInBlemishRemoval),
		nameof(ICoreVariant.IncludeNeckInSkinEvening),
		nameof(CoreRetouchingLayer.StrayHairRemovalInnerAmount),
		nameof(CoreRetouchingLayer.StrayHairRemovalOuterAmount),

		nameof(CoreRetouchingLayer.BodySkinEveningMaskUUID),           // String, store as is
		nameof(CoreRetouchingLayer.BodySkinEveningMaskCrop),           // RectangleF, store as is
        nameof(CoreRetouchingLayer.BodySkinEveningAmount),             // Float, store as is
		nameof(CoreRetouchingLayer.BodySkinEveningTexture),

		nameof(CoreRetouchingLayer.AllSkinToneTemperature),
		nameof(CoreRetouchingLayer.AllSkinToneTint),
		nameof(CoreRetouchingLayer.AllSkinToneSaturation),
		nameof(CoreRetouchingLayer.AllSkinToneLightness),

		nameof(CoreRetouchingLayer.FaceSkinToneTemperature),
		nameof(CoreRetouchingLayer.FaceSkinToneTint),
		nameof(CoreRetouchingLayer.FaceSkinToneSaturation),
		nameof(CoreRetouchingLayer.FaceSkinToneLightness),

		nameof(CoreRetouchingLayer.BodySkinToneTemperature),
		nameof(CoreRetouchingLayer.BodySkinToneTint),
		nameof(CoreRetouchingLayer.BodySkinToneSaturation),
		nameof(CoreRetouchingLayer.BodySkinToneLightness),

		nameof(CoreRetouchingLayer.AllSkinToneUniformityAmount),
		nameof(CoreRetouchingLayer.FaceSkinToneUniformityAmount),
		nameof(CoreRetouchingLayer.BodySkinToneUniformityAmount),

		nameof(CoreRetouchingLayer.FaceSkinToneMaskUUID),
		nameof(CoreRetouchingLayer.FaceSkinToneMaskCrop),

		nameof(CoreRetouchingLayer.BodySkinToneMaskUUID),
		nameof(CoreRetouchingLayer.BodySkinToneMaskCrop),
		nameof(CoreRetouchingLayer.AllSkinToneUniformityChroma),
		nameof(CoreRetouchingLayer.AllSkinToneUniformityChromaDefault),

		nameof(CoreRetouchingLayer.Face),        // McFace should already be serializable, store as is
	];
}
