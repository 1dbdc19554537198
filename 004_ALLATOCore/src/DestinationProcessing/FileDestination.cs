/*
 * Holds one export destination's settings (format, quality, resolution, sharpening, metadata,
 * content credentials, guides and image overlays) as a serializable object, and translates them
 * into the native image core structures. GetICFileDestination builds an IC_FileDestination from
 * the properties, turning strings into UTF-8 buffers and filling the guide and alpha-channel
 * arrays. OverrideSettings takes a process-settings value, rewrites its crop, sharpening, color
 * profile, proofing and overlay fields, and returns the changed copy. Overlays are read out of
 * process settings by LoadOverlayInfo into sixteen fixed slots and written back by
 * OverrideOverlayInfo inside OverrideSettings. If LoadOverlayInfo was never called, default slots
 * and a count of zero are written back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ALLATO.Core.Guides;
using ALLATO.Common;
using ALLATO.Common.ImageCore;
using ALLATO.Core.Resources;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.DestinationProcessing
{
	// This class can now be seralized. IC_FileDestination cannot and should not be.
	[Serializable]
	public class FileDestination
	{
		public int AutoImportToAlbum { get; set; }
		public string AutoOpenProgram { get; set; }
		public string DestinationName { get; set; }
		public string DestinationProfileOverride { get; set; }

		/// <summary>
		/// GetICFileDestination passes Resolution to the native side truncated to an int, so 299.9
		/// becomes 299. The viewing-distance conversion uses the full value as pixels per unit, and
		/// any value below 0.01 there turns the viewing distance off.
		/// </summary>
		public double Resolution { get; set; }
		public ResolutionUnit ResolutionUnit { get; set; }

		[SuppressMessage(
			"Microsoft.Design",
			"CA1051:DoNotDeclareVisibleInstanceFields",
			Justification = "This is a serialized class, the field is here to allow backwards compatibility with an older version of the " +
							"serialized format without the filename property")]
		public string mFileName;

		/// <summary>
		/// Reads and writes mFileName directly, so the property and the public field always hold
		/// the same value.
		/// </summary>
		public string FileName
		{
			get => mFileName;
			set => mFileName = value;
		}

		public ImgCore.IC_FileType FileType { get; set; }

		public TiffCompressionMethod TiffCompression { get; set; }

		public ProcessedFileOverwriteAction FileAction { get; set; }

		public int TileDimension { get; set; }

		public bool SkipThumbnail { get; set; }

		public int Bits { get; set; }

		public int JpegQuality { get; set; }

		/// <summary>
		/// Converted with Convert.ToUInt64 in GetICFileDestination, which throws OverflowException
		/// for a negative value.
		/// </summary>
		public int JpegFileSizeTargetInBytes { get; set; }

		/// <summary>
		/// Copied unchanged, as a float, into cropScale at the end of OverrideSettings, in both
		/// proofing and normal mode.
		/// </summary>
		public double Scale { get; set; }

		public bool DisableSharpening { get; set; }

		/// <summary>
		/// Decides three things. It decides whether OverrideSettings resets the active crop
		/// (through DoIgnoreActiveCrop). CropToJPeg sets includeCropAsPath. ExportOriginalUncropped
		/// makes percentage viewing distances use the raw image diagonal instead of the crop
		/// diagonal.
		/// </summary>
		public CropExportMethod CropExportMethod { get; set; }

		public ExportOriginalAdjustments IncludeAdjustments { get; set; }

		public bool IncludeRatingMetadata { get; set; }

		public bool IncludeCopyrightMetadata { get; set; }

		public bool IncludeOtherMetadata { get; set; }

		public bool IncludeContentCredentials { get; set; }

		public bool ContentCredentialsIncludeAuthor { get; set; }

		/// <summary>
		/// Sent as the content-credentials author only while ContentCredentialsIncludeAuthor is
		/// true; otherwise an empty string is sent.
		/// </summary>
		public string ContentCredentialsAuthorName { get; set; }

		public bool ContentCredentialsIncludeEditsAndActivity { get; set; }

		public float SharpeningOutputAmount { get; set; }

		public float SharpeningOutputRadius { get; set; }

		public float SharpeningOutputThreshold { get; set; }

		/// <summary>
		/// Its meaning depends on SharpeningOutputViewingDistanceUnit; ComputeViewDistanceInPixels
		/// converts it to pixels before it reaches the settings.
		/// </summary>
		public float SharpeningOutputViewingDistance { get; set; }

		public SharpeningOutputViewingDistanceUnit SharpeningOutputViewingDistanceUnit { get; set; }

		/// <summary>
		/// Chooses which sharpening values OverrideSettings keeps or zeroes; see OverrideSettings
		/// for each case.
		/// </summary>
		public SharpeningOutputControl SharpeningOutputControl { get; set; }

		#region IDM fields passed through
		public string Copyright { get; set; }

		public string Caption { get; set; }

		/// <summary>
		/// Handed to the native destination as a UTF-8 handle in xmpMetadata.
		/// </summary>
		public string XMPSerializedVariantInfo { get; set; }

		public string Title { get; set; }

		public string Category { get; set; }

		public string SupplementalCategories { get; set; }

		public string Keywords { get; set; }

		public string Instructions { get; set; }

		public string DateCreated { get; set; }

		public string TimeCreated { get; set; }

		public string Author { get; set; }

		public string AuthorsPosition { get; set; }

		public string City { get; set; }

		public string State { get; set; }

		public string Country { get; set; }

		public string CountryCode { get; set; }

		public string Location { get; set; }

		public string TransmissionReference { get; set; }

		public string Headline { get; set; }

		public string Credit { get; set; }

		public string Source { get; set; }

		public string DescriptionWriter { get; set; }

		public string EditStatus { get; set; }

		public string SubjectReference { get; set; }

		public string FixtureIdentifier { get; set; }

		public string Contact { get; set; }

		public string CiAdrExtadr { get; set; }

		public string CiAdrCity { get; set; }

		public string CiAdrCtry { get; set; }

		public string CiAdrRegion { get; set; }

		public string CiAdrPcode { get; set; }

		public string CiTelWork { get; set; }

		public string CiEmailWork { get; set; }

		public string CiUrlWork { get; set; }

		public string Scene { get; set; }

		public string IntellectualGenre { get; set; }

		public string RightsUsageTerms { get; set; }

		public string GettyOriginalFilename { get; set; }

		public string GettyPersonality { get; set; }

		public string GettyParentMEID { get; set; }

		#endregion

		public int Rating { get; set; }

		public int Urgency { get; set; }

		public string Label { get; set; }

		public bool UseQuickProof { get; set; }

		public string RootLocation { get; set; }

		public bool IncludeMasksAsAlphaChannels { get; set; }

		/// <summary>
		/// Only read when IncludeMasksAsAlphaChannels is true, and only its first 16 entries are
		/// used; a shorter list leaves the remaining channel names empty.
		/// </summary>
		public List<string> AlphaChannelLayerNames { get; set; }

		/// <summary>
		/// Starts as an empty list. Null skips guide export without touching numGuides, while an
		/// empty list sends a count of zero.
		/// </summary>
		public List<ProcessedGuide> Guides { get; set; } = new List<ProcessedGuide>();

		#region OverlayInfo.. fields this is utter nonsense but useful for confirmed OverlayInfo serialization for a safe upgrade
		public OverlayInfo OverlayInfo0 { get; set; }

		public OverlayInfo OverlayInfo1 { get; set; }

		public OverlayInfo OverlayInfo2 { get; set; }

		public OverlayInfo OverlayInfo3 { get; set; }

		public OverlayInfo OverlayInfo4 { get; set; }

		public OverlayInfo OverlayInfo5 { get; set; }

		public OverlayInfo OverlayInfo6 { get; set; }

		public OverlayInfo OverlayInfo7 { get; set; }

		public OverlayInfo OverlayInfo8 { get; set; }

		public OverlayInfo OverlayInfo9 { get; set; }

		public OverlayInfo OverlayInfo10 { get; set; }

		public OverlayInfo OverlayInfo11 { get; set; }

		public OverlayInfo OverlayInfo12 { get; set; }

		public OverlayInfo OverlayInfo13 { get; set; }

		public OverlayInfo OverlayInfo14 { get; set; }

		public OverlayInfo OverlayInfo15 { get; set; }

		/// <summary>
		/// Written back as the overlay count by OverrideOverlayInfo; all sixteen slots are still
		/// written back whatever its value.
		/// </summary>
		public int OverlayCount { get; set; }

		/// <summary>
		/// Captures the sixteen overlay slots and the active overlay count from the given settings
		/// so they can be serialized with this object and restored later by OverrideSettings.
		/// </summary>
		public void LoadOverlayInfo(ref ImgCore.IC_ProcessSettings argSettings)
		{
			OverlayInfo0 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 0);
			OverlayInfo1 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 1);
			OverlayInfo2 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 2);
			OverlayInfo3 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 3);
			OverlayInfo4 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 4);
			OverlayInfo5 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 5);
			OverlayInfo6 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 6);
			OverlayInfo7 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 7);
			OverlayInfo8 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 8);
			OverlayInfo9 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 9);
			OverlayInfo10 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 10);
			OverlayInfo11 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 11);
			OverlayInfo12 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 12);
			OverlayInfo13 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 13);
			OverlayInfo14 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 14);
			OverlayInfo15 = IcProcessSettingsHelper.GetOverlayAtIndex(ref argSettings, 15);
			OverlayCount = IcProcessSettingsHelper.GetOverlayCount(ref argSettings);
		}

		/// <summary>
		/// Writes all sixteen stored overlays back into the settings slot by slot, then the count.
		/// Each slot goes through the implicit conversion to IC_BitmapOverlay, which may rebuild a
		/// native bitmap from the serialized copy.
		/// </summary>
		private void OverrideOverlayInfo(ref ImgCore.IC_ProcessSettings argSettings)
		{
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 0, OverlayInfo0);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 1, OverlayInfo1);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 2, OverlayInfo2);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 3, OverlayInfo3);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 4, OverlayInfo4);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 5, OverlayInfo5);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 6, OverlayInfo6);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 7, OverlayInfo7);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 8, OverlayInfo8);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 9, OverlayInfo9);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 10, OverlayInfo10);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 11, OverlayInfo11);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 12, OverlayInfo12);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 13, OverlayInfo13);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 14, OverlayInfo14);
			IcProcessSettingsHelper.SetOverlayAtIndex(ref argSettings, 15, OverlayInfo15);
			IcProcessSettingsHelper.SetOverlayCount(ref argSettings, OverlayCount);
		}

		/// <summary>
		/// Stores one overlay in serializable form. The native handle is not serialized, so a
		/// managed bitmap copy is kept beside it. After deserialization the handle is null, and the
		/// conversion back to IC_BitmapOverlay rebuilds a handle from that copy.
		/// </summary>
		[Serializable]
		public struct OverlayInfo
		{
			/// <summary>
			/// Excluded from serialization; after deserialization it is null, which is what the
			/// conversion back to IC_BitmapOverlay checks for.
			/// </summary>
			[NonSerialized] private readonly ImgCore.ImageCoreBitmapHandle m_imageReference;
			private readonly System.Drawing.Bitmap m_serializableImage;

			public int ImageCacheId;
			public float HorizontalPosition;
			public float VerticalPosition;
			public float ProportionalScale;
			public float Opacity;
			public ImgCore.IC_BitmapOverlayType Type;

			// ReSharper disable once SuggestBaseTypeForParameter
			public OverlayInfo(ImgCore.IC_BitmapOverlay argIcOverlay)
			{
				m_imageReference = argIcOverlay.imageReference;
				// A missing or invalid handle leaves no bitmap copy, so such an overlay cannot be
				// restored after deserialization.
				if (m_imageReference == null || m_imageReference.IsInvalid)
				{
					m_serializableImage = null;
				}
				else
				{
					// The temporary wrapper is disposed as soon as the clone is taken; only the
					// cloned bitmap is kept.
					using (ImageCoreBitmap imageCoreBitmap = new ImageCoreBitmap(m_imageReference, false))
					{
						m_serializableImage = imageCoreBitmap.ToClonedBitmap(false);
					}
				}

				ImageCacheId = argIcOverlay.imageCacheId;
				HorizontalPosition = argIcOverlay.horizontalPosition;
				VerticalPosition = argIcOverlay.verticalPosition;
				Opacity = argIcOverlay.opacity;
				ProportionalScale = argIcOverlay.proportionalScale;
				Type = argIcOverlay.type;
			}

			public static implicit operator OverlayInfo(ImgCore.IC_BitmapOverlay argIcOverlay)
			{
				return new OverlayInfo(argIcOverlay);
			}

			/// <summary>
			/// Prefers the live handle. A new native bitmap is built from the stored copy only when
			/// the handle is null (after deserialization) and a copy exists. A non-null but invalid
			/// handle is passed through as it is.
			/// </summary>
			public static implicit operator ImgCore.IC_BitmapOverlay(OverlayInfo argOverlayInfo)
			{
				var imageReference = argOverlayInfo.m_imageReference;
				try
				{
					if (imageReference == null && argOverlayInfo.m_serializableImage != null)
					{
						imageReference = new ImageCoreBitmap(argOverlayInfo.m_serializableImage, false).Handle;
					}
				}
				catch (Exception e)
				{
					Log.LogException(Log.TraceLevel.Error, Log.TraceTag.ImageCore, e, "Couldn't load the image for the OverlayInfo");
				}

				// A null handle, whether none was stored or rebuilding failed, becomes
				// ImageCoreBitmapHandle.Empty, so the native struct never holds null.
				return new ImgCore.IC_BitmapOverlay
				{
					imageReference = imageReference ?? ImgCore.ImageCoreBitmapHandle.Empty,
					imageCacheId = argOverlayInfo.ImageCacheId,
					horizontalPosition = argOverlayInfo.HorizontalPosition,
					verticalPosition = argOverlayInfo.VerticalPosition,
					proportionalScale = argOverlayInfo.ProportionalScale,
					opacity = argOverlayInfo.Opacity,
					type = argOverlayInfo.Type
				};
			}
		}
		#endregion

		/// <summary>
		/// Maps INCH and CM to their native equivalents; ORIGINAL and any other value map to
		/// IC_ORIGINAL.
		/// </summary>
		private static ImgCore.IC_ResolutionUnit ConvertToIcResolutionUnit(ResolutionUnit argValue)
		{
			switch (argValue)
			{
				case ResolutionUnit.INCH: return ImgCore.IC_ResolutionUnit.IC_INCH;
				case ResolutionUnit.CM: return ImgCore.IC_ResolutionUnit.IC_CM;
				case ResolutionUnit.ORIGINAL: return ImgCore.IC_ResolutionUnit.IC_ORIGINAL;
				default: return ImgCore.IC_ResolutionUnit.IC_ORIGINAL;
			}
		}

		/// <summary>
		/// Builds the native destination from this object's values. The embedded profile display
		/// name is used only when no DestinationProfileOverride is set. Guides are filled last,
		/// after all scalar fields and arrays.
		/// </summary>
		public ImgCore.IC_FileDestination GetICFileDestination(string argEmbeddedColorProfileDisplayName)
		{
			var dest = new ImgCore.IC_FileDestination
			{
				TileDim = TileDimension,
				SkipThumbnail = SkipThumbnail ? 1 : 0,
				bits = Bits,
				fileName = ImgCore.Utf8Marshaled_IC_MAX_PATH.Create(FileName),
				fileType = FileType,
				jpegQuality = JpegQuality,
				fileSizeTargetInBytes = Convert.ToUInt64(JpegFileSizeTargetInBytes),
				resolution = (int)Resolution,
				resolutionUnit = ConvertToIcResolutionUnit(ResolutionUnit),
				destBitmapHandle = ImgCore.ImageCoreBitmapHandle.Empty,
				tiffCompression = (ImgCore.IC_TiffCompression)TiffCompression,
				includeNonDisplayedMetadata = IncludeOtherMetadata,
				includeCropAsPath = CropExportMethod == CropExportMethod.CropToJPeg,
				includeMasksAsAlphaChannels = IncludeMasksAsAlphaChannels
			};

			dest.xmpMetadata = new UTF8BytyesSafeHandle(XMPSerializedVariantInfo);
			dest.c2paSign = IncludeContentCredentials;
			// With ContentCredentialsIncludeAuthor false, the name is replaced by an empty string
			// even if one is stored.
			string authorName = ContentCredentialsIncludeAuthor ? ContentCredentialsAuthorName : string.Empty;
			dest.c2paAuthor = new UTF8BytyesSafeHandle(authorName);
			dest.c2paWithEdits = ContentCredentialsIncludeEditsAndActivity;

			// With an override profile, embeddedICCDisplayName is left at its default; the
			// override itself is applied to the process settings in OverrideSettings.
			if (string.IsNullOrEmpty(DestinationProfileOverride))
			{
				dest.embeddedICCDisplayName = SerializeString(argEmbeddedColorProfileDisplayName);
			}

			// Always fills all 16 native slots. For example, names ["Mask A", "Mask B"] fill slots
			// 0 and 1 and leave slots 2 to 15 as empty names. Without masks or with a null list,
			// the array stays unset.
			if (IncludeMasksAsAlphaChannels && AlphaChannelLayerNames != null)
			{
				dest.alphaChannelNames = new ImgCore.Utf8Marshaled_IC_MAX_CHANNEL_NAME[16];
				for (var i = 0; i < 16; ++i)
				{
					var name = AlphaChannelLayerNames.ElementAtOrDefault(i) ?? string.Empty;
					dest.alphaChannelNames[i] = ImgCore.Utf8Marshaled_IC_MAX_CHANNEL_NAME.Create(name);
				}
			}

			FillGuides(ref dest);

			return dest;
		}

		/// <summary>
		/// Without the Guides feature, numGuides is forced to 0 even if guides exist. With a null
		/// list, both the array and the count stay as they were.
		/// </summary>
		private void FillGuides(ref ImgCore.IC_FileDestination argFileDestination)
		{
			if (!Caps.Has(Feature.Guides))
			{
				argFileDestination.numGuides = 0;
				return;
			}
			if (this.Guides == null)
			{
				return;
			}

			// A fresh 128-slot array is filled in list order from index 0, and numGuides is set to
			// the list count.
			argFileDestination.guides = new ImgCore.IC_Guide[128];
			argFileDestination.numGuides = this.Guides.Count;

			int i = 0;
			foreach (var guide in this.Guides)
			{
				argFileDestination.guides[i++] = new ImgCore.IC_Guide
				{
					position = guide.Position,
					direction = guide.Direction,
					color = ImgCore.IC_RGB32.FromColor(guide.Color)
				};
			}
		}

		/// <summary>
		/// Returns a fixed 128-byte, zero-padded buffer. Null is treated as empty and gives all
		/// zero bytes. At most the first 128 characters are encoded, so a 10-character ASCII name
		/// fills bytes 0 to 9 and leaves 10 to 127 zero.
		/// </summary>
		private static byte[] SerializeString(string argInput)
		{
			string outputString = argInput == null ? string.Empty : argInput;
			var outputArray = new byte[128];
			int outputCount = Math.Min(outputString.Length, 128);
			System.Text.Encoding.UTF8.GetBytes(outputString, 0, outputCount, outputArray, 0);
			return outputArray;
		}

		/// <summary>
		/// Zeroes all sharpening for DISABLE_ALL_SHARPENING: lens radial and diffraction blur, the
		/// global unsharp mask, the unsharp mask of each of the 16 local adjustment layers, and
		/// output sharpening. It sets the output control to the lens tool and the methods to
		/// standard.
		/// </summary>
		private void DisableSharpeningMethod(ref ImgCore.IC_ProcessSettings argSettings)
		{
			argSettings.imageProcessSettings.lensRadialBlur.enable = 0;
			argSettings.imageProcessSettings.lensRadialBlur.amount = 0;
			argSettings.imageProcessSettings.lensDiffractionBlur = false;
			argSettings.imageProcessSettings.USMAmount = 0.0f;
			argSettings.imageProcessSettings.USMMethod = ImgCore.IC_SharpeningMethod.IC_SMETHOD_STANDARD;
			argSettings.imageProcessSettings.USMRadius = 0.0f;
			argSettings.imageProcessSettings.USMThreshold = 0.0f;
			argSettings.imageProcessSettings.USMHaloControl = 0.0f;
			for (int index = 0; index < 16; index++)
			{
				var local = argSettings.GetLocalAdjustmentsSettings(index);
				local.USMAmount = 0.0f;
				local.USMMethod = ImgCore.IC_SharpeningMethod.IC_SMETHOD_STANDARD;
				local.USMRadius = 0.0f;
				local.USMThreshold = 0.0f;
				local.USMHaloControl = 0.0f;
				argSettings.SetLocalAdjustmentsSettings(index, ref local);
			}

			argSettings.outputSharpeningAmount = 0.0f;
			argSettings.outputSharpeningCtrl = ImgCore.IC_outputSharpeningCtrl.IC_OSHARPENING_CONTROL_LENS_TOOL;
			argSettings.outputSharpeningMethod = ImgCore.IC_SharpeningMethod.IC_SMETHOD_STANDARD;
			argSettings.outputSharpeningRadius = 0.0f;
			argSettings.outputSharpeningThreshold = 0.0f;
			argSettings.outputSharpeningViewingDistance = 0.0f;
			argSettings.outputSharpeningRadius = 0.0f;
			argSettings.outputSharpeningViewingDistance = 0.0f;
		}

		/// <summary>
		/// Used for ADVANCED_SHARPENING. It zeroes the global and per-layer unsharp mask and output
		/// sharpening like the full disable, but keeps the lens radial and diffraction blur
		/// settings.
		/// </summary>
		private void LensToolSharpeningOnly(ref ImgCore.IC_ProcessSettings argSettings)
		{
			argSettings.imageProcessSettings.USMAmount = 0.0f;
			argSettings.imageProcessSettings.USMMethod = ImgCore.IC_SharpeningMethod.IC_SMETHOD_STANDARD;
			argSettings.imageProcessSettings.USMRadius = 0.0f;
			argSettings.imageProcessSettings.USMThreshold = 0.0f;

			argSettings.imageProcessSettings.USMHaloControl = 0.0f;
			for (int index = 0; index < 16; index++)
			{
				var local = argSettings.GetLocalAdjustmentsSettings(index);
				local.USMAmount = 0.0f;
				local.USMMethod = ImgCore.IC_SharpeningMethod.IC_SMETHOD_STANDARD;
				local.USMRadius = 0.0f;
				local.USMThreshold = 0.0f;
				local.USMHaloControl = 0.0f;
				argSettings.SetLocalAdjustmentsSettings(index, ref local);
			}

			argSettings.outputSharpeningAmount = 0.0f;
			argSettings.outputSharpeningCtrl = ImgCore.IC_outputSharpeningCtrl.IC_OSHARPENING_CONTROL_LENS_TOOL;
			argSettings.outputSharpeningMethod = ImgCore.IC_SharpeningMethod.IC_SMETHOD_STANDARD;
			argSettings.outputSharpeningRadius = 0.0f;
			argSettings.outputSharpeningThreshold = 0.0f;
			argSettings.outputSharpeningViewingDistance = 0.0f;
			argSettings.outputSharpeningRadius = 0.0f;
			argSettings.outputSharpeningViewingDistance = 0.0f;
		}

		/// <summary>
		/// Used for SIMPLE_SHARPENING. It zeroes only the output sharpening values and switches the
		/// output control to the lens tool, keeping the global and per-layer unsharp mask.
		/// </summary>
		private void LensToolAndSharpeningTool(ref ImgCore.IC_ProcessSettings argSettings)
		{
			argSettings.outputSharpeningAmount = 0.0f;
			argSettings.outputSharpeningCtrl = ImgCore.IC_outputSharpeningCtrl.IC_OSHARPENING_CONTROL_LENS_TOOL;
			argSettings.outputSharpeningMethod = ImgCore.IC_SharpeningMethod.IC_SMETHOD_STANDARD;
			argSettings.outputSharpeningRadius = 0.0f;
			argSettings.outputSharpeningThreshold = 0.0f;
			argSettings.outputSharpeningViewingDistance = 0.0f;
			argSettings.outputSharpeningRadius = 0.0f;
			argSettings.outputSharpeningViewingDistance = 0.0f;
		}

		/// <summary>
		/// Converts the viewing distance to pixels. A distance near zero, or a resolution below
		/// 0.01, returns 0 for every unit, percentage included. Examples: 50 cm at 300 ppi gives 50
		/// / 2.54 * 300 ≈ 5905.5. 20 inches at 300 ppi gives 6000. 50% of a 3000 x 4000 crop gives
		/// half of the 5000-pixel diagonal, 2500. A unit not listed gives 0.
		/// </summary>
		private float ComputeViewDistanceInPixels(float ViewDistance, ImgCore.IC_ProcessSettings argSettings)
		{
			if ((Math.Abs(ViewDistance) < 0.00001) || (Math.Abs(Resolution) < 0.01))
			{
				return (0.0f); // ignore
			}

			float distanceInPixel = 0.0f;
			switch (SharpeningOutputViewingDistanceUnit)
			{
				case SharpeningOutputViewingDistanceUnit.CM:
					// convert 1 cm to PPI units
					distanceInPixel = (ViewDistance / 2.54f) * (float)Resolution;
					break;
				case SharpeningOutputViewingDistanceUnit.INCH:
					// convert 1 inch in PPI units
					distanceInPixel = (ViewDistance * (float)Resolution);
					break;
				case SharpeningOutputViewingDistanceUnit.DIM_PERCENTAGE:
					// convert DIM% in PPI units considering that 100% means max size equal to the diagonal of either the original or crop
					if (CropExportMethod == CropExportMethod.ExportOriginalUncropped)
					{
						distanceInPixel = ViewDistance / 100.0f * (float)Math.Sqrt((double)(argSettings.imageProcessSettings.rawWidth * argSettings.imageProcessSettings.rawWidth + argSettings.imageProcessSettings.rawHeight * argSettings.imageProcessSettings.rawHeight));
					}
					else
					{
						distanceInPixel = ViewDistance / 100.0f * (float)Math.Sqrt((double)(argSettings.cropWidth * argSettings.cropWidth + argSettings.cropHeight * argSettings.cropHeight));
					}
					break;
			}

			return (distanceInPixel);
		}

		/// <summary>
		/// Returns a changed copy of the given settings. The crop reset comes first, so percentage
		/// viewing distances are measured on the crop that remains. The output sharpening values
		/// are set next and may then be zeroed by the chosen control. In proofing mode the crop
		/// reset, profile override and overlay restore are skipped and the proof fields are set
		/// instead.
		/// </summary>
		public ImgCore.IC_ProcessSettings OverrideSettings(
			ImgCore.IC_ProcessSettings argSettings,
			bool argRecipeProofingMode = false)
		{
			if (VariantProcessCropHelper.DoIgnoreActiveCrop(CropExportMethod) && argRecipeProofingMode == false)
			{
				ImgCore.ImgCoreDll.IC_ResetCrop(ref argSettings);
			}

			// set sharpening parameters
			argSettings.outputSharpeningAmount = SharpeningOutputAmount;
			argSettings.outputSharpeningRadius = SharpeningOutputRadius;
			argSettings.outputSharpeningThreshold = SharpeningOutputThreshold;
			// For example, with DISABLE_ALL_SHARPENING the amount, radius, threshold and distance
			// set here are zeroed again just below. USE_ORIGINAL_SHARPENING and
			// OVERRIDE_ALL_SHARPENING keep them and only change the control.
			argSettings.outputSharpeningViewingDistance = ComputeViewDistanceInPixels(SharpeningOutputViewingDistance, argSettings);
			if (SharpeningOutputControl == SharpeningOutputControl.DISABLE_ALL_SHARPENING)
			{
				DisableSharpeningMethod(ref argSettings);
			}
			if (SharpeningOutputControl == SharpeningOutputControl.ADVANCED_SHARPENING)
			{
				LensToolSharpeningOnly(ref argSettings);
			}
			if (SharpeningOutputControl == SharpeningOutputControl.SIMPLE_SHARPENING)
			{
				LensToolAndSharpeningTool(ref argSettings);
			}

			if (SharpeningOutputControl == SharpeningOutputControl.USE_ORIGINAL_SHARPENING)
			{
				argSettings.outputSharpeningCtrl = ImgCore.IC_outputSharpeningCtrl.IC_OSHARPENING_CONTROL_LENS_TOOL;
			}
			if (SharpeningOutputControl == SharpeningOutputControl.OVERRIDE_ALL_SHARPENING)
			{
				argSettings.outputSharpeningCtrl = ImgCore.IC_outputSharpeningCtrl.IC_OSHARPENING_CONTROL_SHARPENING_TOOL;
			}

			// The override goes into the second profile entry. A count of 1 is raised to 2 so that
			// entry is counted; any other count is left as it is.
			if (!string.IsNullOrEmpty(DestinationProfileOverride) && argRecipeProofingMode == false)
			{
				argSettings.colorProfileList.profile2 = ImgCore.Utf8Marshaled_IC_MAX_PATH.Create(DestinationProfileOverride);
				if (argSettings.colorProfileList.count == 1)
				{
					argSettings.colorProfileList.count = 2;
				}
			}

			if (argRecipeProofingMode)
			{
				argSettings.proofMode = true;
				argSettings.proofFileType = FileType;
				argSettings.proofBits = Bits;
				argSettings.proofJpegQuality = JpegQuality;
			}

			// Overlays captured by LoadOverlayInfo replace the overlays in the settings only
			// outside proofing mode.
			if (!argRecipeProofingMode)
			{
				OverrideOverlayInfo(ref argSettings);
			}

			argSettings.cropScale = (float)Scale;

			return argSettings;
		}
	}
}
