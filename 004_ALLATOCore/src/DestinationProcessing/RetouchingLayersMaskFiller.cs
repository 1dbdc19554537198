using ImgCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.Retouching;

namespace ALLATO.Core.DestinationProcessing;

/// <summary>
/// This class is in charge of appending the retouching layers masks to the IC retouching structure.
/// The masks were given to us from the GUI. There is a mask for each type of skin (face,body) and each type of feature (brow, skin, etc,)
///
/// For backward compatibility, in the case of a missing mask, we need to use an empty mask. An empty mask in our case means a certain invalid address.
/// </summary>
/// <param name="argRetouchingLayers"></param>
public class RetouchingLayersMaskFiller(
	IReadOnlyList<IReadOnlyDictionary<IC_RetouchingMaskType, LocalAdjustmentsMaskHandle>> argRetouchingLayers)
{
	private IReadOnlyList<IReadOnlyDictionary<IC_RetouchingMaskType, LocalAdjustmentsMaskHandle>> Layers { get; } = argRetouchingLayers;

	/// <summary>
	/// Use this constructor when we know which layers were actually used in the next IC process stage and filter away all the others
	/// </summary>
	/// <param name="argRetouchingLayers"></param>
	/// <param name="argLayersUsedInIcProcessSettings"></param>
	public RetouchingLayersMaskFiller(IEnumerable<IReadOnlyDictionary<IC_RetouchingMaskType, LocalAdjustmentsMaskHandle>> argRetouchingLayers, IReadOnlyList<int> argLayersUsedInIcProcessSettings) :
		this(FilterAwayUnusedLayers(argRetouchingLayers, argLayersUsedInIcProcessSettings))
	{ }

	private static List<IReadOnlyDictionary<IC_RetouchingMaskType, LocalAdjustmentsMaskHandle>> FilterAwayUnusedLayers(
		IEnumerable<IReadOnlyDictionary<IC_RetouchingMaskType, LocalAdjustmentsMaskHandle>> argRetouchingLayers, IReadOnlyList<int> argLayersUsedInIcProcessSettings)
	{
		List<IReadOnlyDictionary<IC_RetouchingMaskType, LocalAdjustmentsMaskHandle>> layers = [];
		foreach (int l in argLayersUsedInIcProcessSettings)
		{
			// ElementAtOrDefault returns null for an index that is out of range or negative, which
			// sends it to the empty-result path.
			var layerMaps = argRetouchingLayers.ElementAtOrDefault(l);
			// A single unknown index discards every layer, not just that one, so the caller
			// receives an empty list rather than a partial one.
			if (layerMaps == null)
				// This shouldn't happen, we should always have retouching layers data for all the used layers.
				return [];
			Dictionary<IC_RetouchingMaskType, LocalAdjustmentsMaskHandle> map = [];
			foreach (var type in CoreRetouchingLayer.ImplementedMaskTypes)
				map[type] = layerMaps[type] ?? LocalAdjustmentsMaskHandle.Empty;
			layers.Add(map);
		}
		return layers;
	}

	/// <summary>
	/// Use this constructor when we have the information about the layers, masks, and which layer is actually logically used in the ic process.
	/// This is purely for code clarity
	/// </summary>
	/// <param name="argRetouchingLayers"></param>
	/// <param name="argUsedRetouchingLayers"></param>
	public RetouchingLayersMaskFiller(IEnumerable<CoreRetouchingLayer> argRetouchingLayers, List<int> argUsedRetouchingLayers) : 
		this(argRetouchingLayers.Select(l => CoreRetouchingLayer.ImplementedMaskTypes.ToDictionary(
			t => t,
			t => l.GetMaskWithType(t)?.GetHandle())), argUsedRetouchingLayers)
	{
	}

	/// <summary>
	/// Fills up to 32 layers in the retouching structure.
	/// Note that using an uninitialized LocalAdjustmentsMaskHandle (implicit default constructor) is undefined behaviour in this context.
	/// As such, you must make sure that you fill all the masks or at-least actively use LocalAdjustmentsMaskHandle.Empty for all masks despite them being useless masks in your use-case
	///
	/// Also note that when using missing masks in the data array (null masks are filled with the 0 startIndex invalid mask), the SW might crash or cause undefined behaviour
	/// </summary>
	/// <param name="argIcSettings"></param>
	public void FillRetouchingLayersMasks(ref IC_ProcessSettings argIcSettings)
	{
		FillRetouchingLayersMasks(ref argIcSettings, Layers);
	}

	public static void FillRetouchingLayersMasks(ref IC_ProcessSettings argIcSettings,
		IEnumerable<IReadOnlyDictionary<IC_RetouchingMaskType, LocalAdjustmentsMaskHandle>> argLayers)
	{
		// Position l in the sequence becomes settings layer l. After filtering, that is the
		// position in the used-layer list, not the original layer number. The enumerable is
		// counted and walked again on every pass, so a lazy sequence is re-evaluated each time.
		for (var l = 0; l < argLayers.Count(); l++)
		{
			var layer = argLayers.ElementAt(l);
			// A null entry leaves that settings layer with whatever handles it already held.
			if (layer == null)
				continue;

			argIcSettings.retouchingSettings.layers[l].blemishRemoval.maskHdl = layer[IC_RetouchingMaskType.BlemishRemoval];
			argIcSettings.retouchingSettings.layers[l].faceSkinEvening.maskHdl = layer[IC_RetouchingMaskType.FaceSkinEvening];
			argIcSettings.retouchingSettings.layers[l].darkCirclesReduction.maskHdl = layer[IC_RetouchingMaskType.DarkCirclesReduction];
			argIcSettings.retouchingSettings.layers[l].faceSculpting.maskHdl = layer[IC_RetouchingMaskType.FaceSculpting];
			// Each layer entry must hold every mask type the settings read, or the dictionary
			// indexer throws. FilterAwayUnusedLayers and CreateFromFlattenedArrayOfMasks fill
			// every ImplementedMaskType, but the primary constructor passes layers through
			// unchecked.
			argIcSettings.retouchingSettings.layers[l].teethWhitening.maskHdl = layer[IC_RetouchingMaskType.TeethWhitening];
			argIcSettings.retouchingSettings.layers[l].eyeBrightLeft.irisMaskHdl = layer[IC_RetouchingMaskType.EyeBrightLeftIris];
			argIcSettings.retouchingSettings.layers[l].eyeBrightLeft.scleraMaskHdl = layer[IC_RetouchingMaskType.EyeBrightLeftSclra];
			argIcSettings.retouchingSettings.layers[l].eyeBrightRight.irisMaskHdl = layer[IC_RetouchingMaskType.EyeBrightRightIris];
			argIcSettings.retouchingSettings.layers[l].eyeBrightRight.scleraMaskHdl = layer[IC_RetouchingMaskType.EyeBrightRightSclra];
			argIcSettings.retouchingSettings.layers[l].bodySkinEvening.maskHdl = layer[IC_RetouchingMaskType.BodySkinEvening];
			argIcSettings.retouchingSettings.layers[l].faceSkinTone.maskHdl = layer[IC_RetouchingMaskType.FaceSkinTone];
			argIcSettings.retouchingSettings.layers[l].bodySkinTone.maskHdl = layer[IC_RetouchingMaskType.BodySkinTone];
		}
	}

	/// <summary>
	/// Using an array here as the structure is fixed-size and only full when fully loaded with masks
	/// </summary>
	/// <param name="argTypesPerLayer">The mask types populated per layer index, in the same order same as the flattened array. Needed to represent missing masks for backwards compatibility </param>
	/// <returns></returns>
	public List<LocalAdjustmentsMask> ExtractFlatArrayOfMasks(out List<List<IC_RetouchingMaskType>> argTypesPerLayer)
	{
		List<LocalAdjustmentsMask> flatArray = [];
		// There is one entry per layer, even when it is empty, so layer positions stay aligned on
		// rebuild.
		argTypesPerLayer = [];
		for (var l = 0; l < Layers.Count; l++)
		{
			var layerMasks = Layers[l];
			List<IC_RetouchingMaskType> typesInLayer = [];
			foreach (var type in CoreRetouchingLayer.ImplementedMaskTypes)
			{
				var maskHandle = layerMasks[type];
				// Null and Empty handles are both left out of the flat list. Only the types that
				// remain are recorded, so the rebuild can tell which slots were missing.
				if (maskHandle == null || maskHandle == LocalAdjustmentsMaskHandle.Empty)
					continue;

				// The mask is built from a clone of the handle, so the flat list does not share
				// the layer's handle.
				flatArray.Add(LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(maskHandle));
				typesInLayer.Add(type);
			}
			argTypesPerLayer.Add(typesInLayer);
		}

		return flatArray;
	}

	/// <summary>
	/// Recreates the masks filler from the flattened array created from ExtractFlatArrayOfMasks
	/// </summary>
	/// <param name="argMasks"></param>
	/// <param name="argTypesPerLayer">returned from ExtractFlatArrayOfMasks</param>
	/// <returns></returns>
	public static RetouchingLayersMaskFiller CreateFromFlattenedArrayOfMasks(Span<LocalAdjustmentsMaskHandle> argMasks, List<List<IC_RetouchingMaskType>> argTypesPerLayer)
	{
		var currentMaskIndex = 0;
		List<IReadOnlyDictionary<IC_RetouchingMaskType, LocalAdjustmentsMaskHandle>> layers = [];
		foreach (var layerMasks in argTypesPerLayer)
		{
			Dictionary<IC_RetouchingMaskType, LocalAdjustmentsMaskHandle> map = [];
			foreach (var type in layerMasks)
			{
				// Masks are consumed strictly in the recorded order, layer by layer. If argMasks
				// is shorter than the total count of recorded types, the Span indexer throws.
				map.Add(type, argMasks[currentMaskIndex++]);
			}
			// The map is still filled after it is added, and the layer sees those later entries
			// because the same instance is shared.
			layers.Add(map);

			// Types that were skipped during extraction come back as Empty, so every layer again
			// holds all ImplementedMaskTypes. For example, a layer recorded with 2 types ends up
			// with those 2 plus Empty for the rest.
			foreach (var type in CoreRetouchingLayer.ImplementedMaskTypes)
			{
				if (!map.ContainsKey(type))
					map.Add(type, LocalAdjustmentsMaskHandle.Empty);
			}
		}

		return new RetouchingLayersMaskFiller(layers);
	}
}
