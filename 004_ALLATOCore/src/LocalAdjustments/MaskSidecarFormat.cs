/*
 * Turns the masks of an image's local adjustment layers into a JSON sidecar and back. CollectMasks
 * gathers one engine handle per mask GUID across all variants. Write makes one Entry per mask
 * holding the size, the generator fields and the engine's info block in Base64. Read creates a
 * fresh engine mask of each entry's size and gives it back that info block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ImgCore;
using Newtonsoft.Json;

namespace ALLATO.Core.LocalAdjustments
{
	/// <summary>
	/// The mask sidecar's contents: per mask GUID the mask's size (the image's), what generated it
	/// and the engine's metadata block of the mask (name, generator, sub masks). The masks are the
	/// engine's: reading makes an engine mask of that size and gives it back its metadata.
	/// </summary>
	internal static class MaskSidecarFormat
	{
		/// <summary>
		/// One JSON element per mask; Info is the engine's info bytes as Base64 text.
		/// </summary>
		private sealed class Entry
		{
			public Guid Guid { get; set; }
			public int Width { get; set; }
			public int Height { get; set; }
			public LocalAdjustmentsMask.GeneratedMaskContentsType MaskContent { get; set; }
			public LocalAdjustmentsMask.SkinMaskType SkinMaskOptions { get; set; }
			public string Info { get; set; }
		}

		/// <summary>
		/// The masks of every variant's local adjustment layers, by GUID.
		/// </summary>
		public static Dictionary<Guid, SideCarsPersistency.HandleWithExtraData> CollectMasks(ICoreImage argImage)
		{
			var result = new Dictionary<Guid, SideCarsPersistency.HandleWithExtraData>();
			// ToList takes a snapshot of the variants before they are walked.
			foreach (var variant in argImage.CoreVariants.ToList())
			{
				var layers = variant.LocalAdjustmentsLayers;
				if (layers == null)
				{
					continue;
				}

				foreach (var layer in layers)
				{
					var mask = layer?.Mask;
					var handle = mask?.GetHandle();
					// Layers without a mask or with an invalid handle are skipped; the first mask
					// seen for a GUID is kept and later ones with the same GUID are ignored.
					if (handle == null || handle.IsInvalid || result.ContainsKey(mask.GUID))
					{
						continue;
					}

					result.Add(mask.GUID, new SideCarsPersistency.HandleWithExtraData(handle, mask.GeneratedMaskContents, mask.SkinMaskOptions));
				}
			}
			return result;
		}

		public static byte[] Write(Dictionary<Guid, SideCarsPersistency.HandleWithExtraData> argMasks, System.Drawing.Size argSize)
		{
			// Every entry gets the same argSize, the image's dimensions when the caller passes
			// them.
			var entries = argMasks.Select(m => new Entry
			{
				Guid = m.Key,
				Width = argSize.Width,
				Height = argSize.Height,
				MaskContent = m.Value.MaskContent,
				SkinMaskOptions = m.Value.SkinMaskOptions,
				Info = Convert.ToBase64String(GetInfo(m.Value.Handle))
			}).ToList();
			return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(entries));
		}

		public static byte[] Write(Dictionary<Guid, SideCarsPersistency.HandleWithExtraData> argMasks)
		{
			// Without a size, every entry records 1 by 1.
			return Write(argMasks, new System.Drawing.Size(1, 1));
		}

		public static Dictionary<Guid, SideCarsPersistency.HandleWithExtraData> Read(byte[] argBuffer)
		{
			var result = new Dictionary<Guid, SideCarsPersistency.HandleWithExtraData>();
			if (argBuffer == null || argBuffer.Length == 0)
			{
				return result;
			}

			// JSON text "null" deserializes to null, which becomes an empty list.
			var entries = JsonConvert.DeserializeObject<List<Entry>>(Encoding.UTF8.GetString(argBuffer)) ?? new List<Entry>();
			foreach (var entry in entries)
			{
				// Sizes below 1 are raised to 1, so an entry of 0 by 0 makes a 1 by 1 mask; an
				// entry whose mask cannot be created is left out.
				if (ImgCoreDll.IC_MaskCreate(Math.Max(1, entry.Width), Math.Max(1, entry.Height), out var pointer) != IC_Result.resOK)
				{
					continue;
				}

				var handle = LocalAdjustmentsMaskHandle.FromHandle(pointer, true);
				// A missing Info gives an empty info block.
				SetInfo(handle, Convert.FromBase64String(entry.Info ?? string.Empty));
				// Assigning by index means a GUID repeated later in the file replaces the earlier
				// entry.
				result[entry.Guid] = new SideCarsPersistency.HandleWithExtraData(handle, entry.MaskContent, entry.SkinMaskOptions);
			}
			return result;
		}

		private static byte[] GetInfo(LocalAdjustmentsMaskHandle argHandle)
		{
			// The first call passes no buffer and only asks for the size of the info block; a
			// failure or a size of 0 gives an empty array.
			if (ImgCoreDll.IC_MaskGetInfo(argHandle, out var length, 0, IntPtr.Zero) != IC_Result.resOK || length <= 0)
			{
				return new byte[0];
			}

			var buffer = Marshal.AllocHGlobal(length);
			try
			{
				// The second call fills the buffer, and length is refreshed from it before
				// copying.
				ImgCoreDll.IC_MaskGetInfo(argHandle, out length, length, buffer);
				var bytes = new byte[length];
				Marshal.Copy(buffer, bytes, 0, length);
				return bytes;
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		private static void SetInfo(LocalAdjustmentsMaskHandle argHandle, byte[] argInfo)
		{
			// At least one byte is allocated so an empty block still has a buffer; the length
			// handed to the engine stays 0.
			var buffer = Marshal.AllocHGlobal(Math.Max(1, argInfo.Length));
			try
			{
				Marshal.Copy(argInfo, 0, buffer, argInfo.Length);
				ImgCoreDll.IC_MaskSetInfo(argHandle, argInfo.Length, buffer);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}
}
