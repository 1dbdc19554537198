using System;
using System.Collections.Generic;
using System.IO;
using File = System.IO.File;
using Directory = System.IO.Directory;
using ALLATO.Core.LocalAdjustments.Serialization;
using ImgCore;

namespace ALLATO.Core.LocalAdjustments
{
	/// <summary>
	/// The image's mask sidecar (the local adjustment, retouching, blemish and stray hair masks of
	/// all its variants, keyed by mask GUID). The masks' pixels are the image engine's; this class
	/// reads and writes the sidecar file and hands out the engine handles with their metadata.
	/// </summary>
	public static class SideCarsPersistency
	{
		/// <summary>
		/// A loaded mask: its engine handle and what generated it.
		/// </summary>
		public sealed class HandleWithExtraData
		{
			public HandleWithExtraData(LocalAdjustmentsMaskHandle argHandle, LocalAdjustmentsMask.GeneratedMaskContentsType argMaskContent,
				LocalAdjustmentsMask.SkinMaskType argSkinMaskOptions)
			{
				Handle = argHandle;
				MaskContent = argMaskContent;
				SkinMaskOptions = argSkinMaskOptions;
			}

			public LocalAdjustmentsMaskHandle Handle { get; }

			public LocalAdjustmentsMask.GeneratedMaskContentsType MaskContent { get; }

			public LocalAdjustmentsMask.SkinMaskType SkinMaskOptions { get; }
		}

		/// <summary>
		/// The masks of a sidecar file; none when the file is not there.
		/// </summary>
		public static Dictionary<Guid, HandleWithExtraData> Load(string argPath, bool argLoadInExternalProcess)
		{
			if (string.IsNullOrEmpty(argPath) || !File.Exists(argPath))
			{
				return new Dictionary<Guid, HandleWithExtraData>();
			}

			return Load(File.ReadAllBytes(argPath));
		}

		/// <summary>
		/// The masks of a sidecar's bytes.
		/// </summary>
		public static Dictionary<Guid, HandleWithExtraData> Load(byte[] argBuffer)
		{
			return MaskSidecarFormat.Read(argBuffer);
		}

		/// <summary>
		/// One mask as sidecar bytes (what a copied mask carries).
		/// </summary>
		public static MemoryStream SaveToBuffer(SerializableLocalAdjustmentsMask argMask)
		{
			if (argMask?.Handle == null)
			{
				return null;
			}

			return new MemoryStream(MaskSidecarFormat.Write(new Dictionary<Guid, HandleWithExtraData>
			{
				{ argMask.Guid, new HandleWithExtraData(argMask.Handle, argMask.GeneratedMaskContents, argMask.SkinMaskOptions) }
			}));
		}

		/// <summary>
		/// Writes the image's settings sidecars: its masks.
		/// </summary>
		public static bool Save(ICoreImage argImage, bool argVerify, bool argForce)
		{
			return SaveMasks(argImage, argVerify);
		}

		/// <summary>
		/// Writes the image's masks to its local adjustments sidecar; an image without masks has
		/// its sidecar removed.
		/// </summary>
		public static bool SaveMasks(ICoreImage argImage, bool verify = false, bool saveBlemishRemovalMask = true, bool saveStrayHairMask = true,
			bool saveRetouchingLayerCollection = true)
		{
			var path = argImage?.LocalAdjustmentsPath;
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}

			var masks = MaskSidecarFormat.CollectMasks(argImage);
			if (masks.Count == 0)
			{
				if (File.Exists(path))
				{
					File.Delete(path);
				}
				return true;
			}

			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, MaskSidecarFormat.Write(masks, argImage.ImageDimensions));
			return !verify || File.Exists(path);
		}
	}
}
