/*
 * Copies the spots of one removal type and pastes them onto another image, merged with the
 * target's spots of other types. Copy keeps the whole source spot list plus the source canvas size
 * and raw dimensions. Pasting into a style property set also stores a relative form of the spots.
 * TransferSpots converts spots to relative coordinates (position as a fraction of the raw size,
 * radius as a share of the image area). It then maps them back into the target's raw coordinates,
 * clamping each radius between limits derived from 5 and 100 canvas units.
 */
using ImgCore;

using ALLATO.Common;
using ALLATO.Common.ImageCore;
using ALLATO.Core.SpotRemoval;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using GARTARO.WpfToolkit.Extensions;

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace ALLATO.Core.Adjustments {
	public class AdjustmentsClipboardSpotRemovalEntry : AdjustmentsClipboardEntry {
		/// <summary>
		/// spotType selects which spots this entry carries; forceUnchecked makes every Copy report
		/// IsDefaultValue true, even when spots were found.
		/// </summary>
		public AdjustmentsClipboardSpotRemovalEntry(string argName, IC_SpotRemovalType spotType, bool forceUnchecked) : base(argName) {
			this.spotType = spotType;
			this.forceUnchecked = forceUnchecked;
		}

		public override IEnumerable<string> AffectedProperties =>
			new[] { "SpotRemovalList", "RelativeDust", "RelativeSpots" };

		public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
			DefaultCopy(argPs, "SpotRemovalList", out ImmutableList<Spot> spots);
			// hasAny is true when at least one saved spot has this entry's type.
			bool hasAny = spots.SafeGetChild(spotsList => spotsList.Any(s => s.Type == (int)spotType));
			IsDefaultValue = !hasAny;
			if (forceUnchecked) {
				IsDefaultValue = true;
			}
			// The full list, including other types, is kept; filtering by type happens at paste
			// time.
			savedSpots = spots;
			if (hasAny) {
				if (argV != null) {
					canvasSize = VariantGeometryTransformer.FromVariant(argV).CanvasSize.ToSize();
					imageDimensions = argV.ImageDimensions;
				} else {
					// Without a variant, the sizes and any relative spot lists come from the
					// property set, where PasteToStylePropertySet writes them.
					argPs.TryGetValue("CanvasSize", out canvasSize);
					argPs.TryGetValue("ImageDimensions", out imageDimensions);
					argPs.TryGetValue("RelativeSpots", out relativeSpots);
					argPs.TryGetValue("RelativeDust", out relativeDust);
				}
			} else {
				// Clearing the sizes and relative lists stops values from an earlier copy from
				// carrying over into the next paste.
				canvasSize = Size.Empty;
				imageDimensions = Size.Empty;
				relativeSpots = null;
				relativeDust = null;
			}
		}

		public override void Copy(ICoreVariant argV) {
			// A null variant leaves every field from the previous copy in place.
			if (argV != null) {
				ImmutableList<Spot> spots = argV.SpotRemovalList;
				bool hasAny = spots.SafeGetChild(spotsList => spotsList.Any(s => s.Type == (int)spotType));
				IsDefaultValue = !hasAny;
				if (forceUnchecked) {
					IsDefaultValue = true;
				}
				savedSpots = spots;
				if (hasAny) {
					VariantGeometryTransformer t = VariantGeometryTransformer.FromVariant(argV);
					canvasSize = Size.Round(t.CanvasSize);
					imageDimensions = argV.ImageDimensions;
				} else {
					canvasSize = Size.Empty;
					imageDimensions = Size.Empty;
					relativeSpots = null;
					relativeDust = null;
				}
			}
		}


		public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
			if (this.savedSpots != null) {
				// Saved spots of this type come first, followed by the target's spots of every
				// other type, so the target's own spots of this type are replaced.
				List<Spot> res = this.savedSpots.Where(x => x.Type == (int)this.spotType).ToList();
				ImmutableList<Spot> existingSpots = argTargetLayer.GetValue<ImmutableList<Spot>>("SpotRemovalList");
				if (existingSpots != null) {
					res.AddRange(existingSpots.Where(x => x.Type != (int)this.spotType));
				}
				argTargetLayer.SetValue("SpotRemovalList",
					ImmutableList<Spot>.Create(res));
				if (this.canvasSize != Size.Empty) {
					argTargetLayer.SetValue("CanvasSize", this.canvasSize);
				}

				if (this.imageDimensions != Size.Empty) {
					argTargetLayer.SetValue("ImageDimensions", this.imageDimensions);
					// Relative copies are kept only for the auto and dust types, each under its
					// own key, so PasteToStyleLayer has a fallback when the absolute list yields
					// nothing.
					if (this.spotType == IC_SpotRemovalType.IC_SPT_AUTO) {
						var relativeSpots = SaveSpotsInRelativeRawCoords(res, this.imageDimensions, this.spotType);
						if (relativeSpots != null && relativeSpots.Any()) {
							argTargetLayer.SetValue("RelativeSpots", ImmutableList<Spot>.Create(relativeSpots));
						}
					}
					if (this.spotType == IC_SpotRemovalType.IC_SPT_DUST) {
						var relativeDust = SaveSpotsInRelativeRawCoords(res, this.imageDimensions, this.spotType);
						if (relativeDust != null && relativeDust.Any()) {
							argTargetLayer.SetValue("RelativeDust", ImmutableList<Spot>.Create(relativeDust));
						}
					}
				}
			}
		}

		public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
			// The layer's current list is read before the new one is built, so its spots of other
			// types can be appended.
			ImmutableList<Spot> spotRemovalList = argTargetLayer.GetValue<ImmutableList<Spot>>("SpotRemovalList");
			List<Spot> res = TransferSpots(argReadOnlyVariant, this.savedSpots);
			// When the saved spots yield nothing, the relative list stored for the auto or dust
			// type is tried instead.
			if (res.Count < 1) {
				if (this.spotType == IC_SpotRemovalType.IC_SPT_AUTO) {
					res = TransferSpots(argReadOnlyVariant, this.relativeSpots);
				}
				if (this.spotType == IC_SpotRemovalType.IC_SPT_DUST) {
					res = TransferSpots(argReadOnlyVariant, this.relativeDust);
				}
			}
			if (spotRemovalList != null && res != null) {
				res.AddRange(spotRemovalList.Where(x => x.Type != (int)this.spotType));
			}
			argTargetLayer.SetValue("SpotRemovalList", ImmutableList<Spot>.Create(res));
		}

		public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
			// Nothing is pasted without saved spots and a variant.
			if (this.savedSpots != null && argV != null) {
				List<Spot> res = TransferSpots(argV, this.savedSpots);
				if (argV.SpotRemovalList != null) {
					res.AddRange(argV.SpotRemovalList.Where(x => x.Type != (int)this.spotType));
				}

				argV.SpotRemovalList = ImmutableList<Spot>.Create(res);
			}
		}

		[NotNull]
		private List<Spot> TransferSpots(
			[NotNull] ICoreVariant argV, IEnumerable<Spot> argSpotsInSourceImageRaWorRelativeCoordinates) {
			// Null or empty input gives an empty list, which the caller's Count check and its
			// fallbacks rely on.
			if (argSpotsInSourceImageRaWorRelativeCoordinates == null || !argSpotsInSourceImageRaWorRelativeCoordinates.Any()) {
				return new List<Spot>();
			}

			IEnumerable<Spot> spotsInRelativeRawCoords;
			// Absolute spots are normalized against the source raw dimensions. Without those
			// dimensions there is nothing to scale by, so the matching spots are returned with
			// their source coordinates.
			if (!CoordinatesAreRelative(argSpotsInSourceImageRaWorRelativeCoordinates)) {
				if (this.imageDimensions.IsEmpty) {
					//no transfer
					return new List<Spot>(argSpotsInSourceImageRaWorRelativeCoordinates.Where(x => x.Type == (int)this.spotType));
				}

				spotsInRelativeRawCoords = SaveSpotsInRelativeRawCoords(
					argSpotsInSourceImageRaWorRelativeCoordinates, this.imageDimensions, this.spotType);
			} else {
				spotsInRelativeRawCoords = argSpotsInSourceImageRaWorRelativeCoordinates;
			}

			//we operate on spots and pasting them to the destination image (destination v)
			SizeF destRawSize = argV.ImageDimensions;
			//we convert to the target image
			float areaDst = destRawSize.Width * destRawSize.Height;
			var transferred = new List<Spot>();

			// For example, the relative position (0.25, 0.5) on a 6000×4000 raw image becomes
			// (1500, 2000). A relative radius of 0.0001 on 24,000,000 pixels gives sqrt(0.0001 ×
			// 24e6 / π) ≈ 27.6 before clamping.
			foreach (Spot s in spotsInRelativeRawCoords.Where(x => x.Type == (int)this.spotType)) {
				//rawsize to scale to
				System.Windows.Point dstPoint = new System.Windows.Point(destRawSize.Width * s.Position.X, destRawSize.Height * s.Position.Y);
				//we're storing relative spot sizes in copied data
				float maybeReasonableSpotRadius = (float)Math.Sqrt(s.Radius * areaDst / Math.PI);
				VariantGeometryTransformer vgt = VariantGeometryTransformer.FromVariant(argV);
				// The 5 and 100 limits are converted from canvas to raw units at the spot's own
				// position, so the clamp follows the target's geometry at that point.
				float minRadius = SpotRemovalUtilities.SpotRadiusCanvasToRaw(5f, dstPoint, vgt, true);
				float maxRadius = SpotRemovalUtilities.SpotRadiusCanvasToRaw(100f, dstPoint, vgt, true);

				// A radius below minRadius becomes minRadius, one above maxRadius becomes
				// maxRadius, and anything in between is kept.
				float withinLimitsDestinationRadius =
					Math.Max(Math.Min(maybeReasonableSpotRadius, maxRadius), minRadius);
				Spot dstSpot = new Spot(withinLimitsDestinationRadius,
					new ImmutablePoint(dstPoint), s.Type);
				transferred.Add(dstSpot);
			}

			return transferred;
		}

		/// <summary>
		/// savedSpots holds the whole copied list; relativeSpots and relativeDust hold relative
		/// lists read back from a property set.
		/// </summary>
		ImmutableList<Spot> savedSpots;
		ImmutableList<Spot> relativeSpots;
		ImmutableList<Spot> relativeDust;
		/// <summary>
		/// Source canvas size and raw dimensions; Size.Empty means unknown.
		/// </summary>
		Size canvasSize;
		Size imageDimensions;
		private readonly IC_SpotRemovalType spotType;
		private readonly bool forceUnchecked;

		/// <summary>
		/// Turns each spot of the given type into relative form: position divided by the raw width
		/// and height, radius replaced by the spot's area πr² over the image area. A 20-pixel
		/// radius on a 6000×4000 image gives 1256.6 / 24,000,000 ≈ 0.0000524. Input that already
		/// passes the relative check is returned whole, without filtering by type.
		/// </summary>
		static IEnumerable<Spot> SaveSpotsInRelativeRawCoords(IEnumerable<Spot> argSpots,
			Size argSrcImageDimensions, IC_SpotRemovalType argSpottype) {
			List<Spot> translatedSpots = new List<Spot>();
			if (argSpots != null && argSpots.Any()) {
				if (CoordinatesAreRelative(argSpots)) {
					return argSpots;
				}

				Size rawRawSize = argSrcImageDimensions;

				foreach (var spot in argSpots) {
					//store values in relative terms
					if (spot.Type == (int)argSpottype) {
						PointF p = spot.Position.ToPointF();
						Spot t = new Spot((float)(Math.PI * spot.Radius * spot.Radius)
							/ ((float)argSrcImageDimensions.Width * (float)argSrcImageDimensions.Height),
							new ImmutablePoint(p.X / (float)rawRawSize.Width, p.Y / (float)rawRawSize.Height), spot.Type);
						translatedSpots.Add(t);
					}
				}
			}
			return translatedSpots;
		}

		/// <summary>
		/// A list counts as relative when every spot has X, Y and radius below 1.01, and the loop
		/// stops at the first spot that fails. Null gives false, while an empty list gives true.
		/// </summary>
		static bool CoordinatesAreRelative(IEnumerable<Spot> argSpots) {
			if (argSpots == null) {
				return false;
			}
			bool ret = true;
			const float UPPER_BOUND = 1.01f;
			foreach (var spot in argSpots) {
				ret &= spot.Position.X < UPPER_BOUND && spot.Position.Y < UPPER_BOUND && spot.Radius < UPPER_BOUND;
				if (!ret) {
					break;
				}
			}
			return ret;
		}

		private static IC_POINTF ToIC_POINTF(float x, float y) {
			return new IC_POINTF { x = x, y = y };
		}

		private static IC_POINTF ToIC_POINTF(PointF p) {
			return new IC_POINTF { x = p.X, y = p.Y };
		}

		private static PointF ToPointF(IC_POINTF p) {
			return new PointF(p.x, p.y);
		}
	}
}
