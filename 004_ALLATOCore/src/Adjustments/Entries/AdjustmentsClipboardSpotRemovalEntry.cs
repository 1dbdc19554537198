/*
 * Copies the spots of one removal type (spot or dust) from a variant or property set, then pastes
 * them onto a variant or style layer, where they replace the target's spots of that type and keep
 * its spots of other types. Copy stores the matching spots with the source canvas size and image
 * dimensions. Paste rescales them through TransferSpots, which turns raw pixel coordinates into
 * relative ones and then into the target image's pixels. Copy must run before any paste, because
 * every paste reads only the fields Copy sets.
 */
using GARTARO.ResharperAnnotations;
using ALLATO.Core.SpotRemoval;
using ALLATO.Common;
using ALLATO.Framework;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using static ALLATO.Core.SpotRemovalList;


namespace ALLATO.Core.Adjustments.Entries
{
	/// <summary>
	/// Contains values of the <see cref="IVariantNotSealed.Settings"/> Variant node
	/// for use in the auto spot/dust removal logic using <see cref="AdjustmentsClipboard"/>.
	/// <see cref="Copy(ICoreVariant,IReadOnlyPropertySet)"/> and paste through
	/// <see cref="PasteToStylePropertySet"/> <see cref="AdjustmentsClipboard.PasteOperation"></see>
	/// and <see cref="PasteToStyleLayer"/> <see cref="AdjustmentsClipboard.PasteOperation"></see>
	/// operations, and <see cref="Copy(ALLATO.Core.ICoreVariant)"/> and
	/// <see cref="Paste"/> operation.
	/// It is the implementation of <see cref="AdjustmentsClipboardEntry"/>.
	/// </summary>
	public class AdjustmentsClipboardSpotRemovalEntry : AdjustmentsClipboardEntry
	{
		/// <summary>
		/// Holds only spots whose Type equals spotType; null after a copy that found none, which
		/// makes Paste and PasteToStylePropertySet do nothing.
		/// </summary>
		private ImmutableList<Spot> savedSpots;
		/// <summary>
		/// These two lists are filled only by the property-set copy without a variant, from the
		/// RelativeSpots and RelativeDust keys, and serve as the fallback in PasteToStyleLayer.
		/// </summary>
		private ImmutableList<Spot> relativeSpots;
		private ImmutableList<Spot> relativeDust;
		/// <summary>
		/// SizeF.Empty here means the source size is unknown; TransferSpots then returns raw spots
		/// without rescaling them.
		/// </summary>
		private SizeF canvasSize;
		private SizeF imageDimensions;
		private readonly ImgCore.IC_SpotRemovalType spotType;
		private readonly bool forceUnchecked;
		/// <summary>
		/// Supplies the geometry transformer used for the source canvas size and for the radius
		/// limits in TransferSpots.
		/// </summary>
		[NotNull]
		private readonly Func<ICoreVariant, IGeometryTransformer> m_getGeometryFromVariant;

		/// <summary>
		/// Uses VariantGeometryTransformer.FromVariant as the geometry source.
		/// </summary>
		public AdjustmentsClipboardSpotRemovalEntry( [NotNull] string argName, ImgCore.IC_SpotRemovalType spotType, bool forceUnchecked )
			: this( argName, spotType, forceUnchecked, VariantGeometryTransformer.FromVariant )
		{ }

		/// <summary>
		/// Takes the geometry source as a delegate so that another one can be passed in.
		/// </summary>
		public AdjustmentsClipboardSpotRemovalEntry( [NotNull] string argName, ImgCore.IC_SpotRemovalType spotType, bool forceUnchecked, [NotNull] Func<ICoreVariant, IGeometryTransformer> argGetGeometryFromVariant ) : base( argName )
		{
			this.spotType = spotType;
			this.forceUnchecked = forceUnchecked;
			this.m_getGeometryFromVariant = argGetGeometryFromVariant;
		}

		/// <inheritdoc />
		public override IEnumerable<string> AffectedProperties { get; } = new[] { "SpotRemovalList", "RelativeDust", "RelativeSpots" };

        /// <inheritdoc />
        public override void Copy( ICoreVariant argV, IReadOnlyPropertySet argPs )
        {
            DefaultCopy(argPs, "SpotRemovalList", out ImmutableList<SpotRemovalList.Spot> spotRemovalList);
			bool containsSpots = NullHelper.SafeGetChild(spotRemovalList, sl => sl.Any(s => s.Type == spotType));
            IsDefaultValue = !containsSpots;
            // forceUnchecked only marks the entry as default; the spots are still copied below, so
            // a paste still writes them.
            if (forceUnchecked)
                IsDefaultValue = true;
            if (containsSpots)
			{
                IEnumerable<Spot> iEnumerable = NullHelper.SafeGetChild( spotRemovalList, sl => sl.Where( s => s.Type == spotType ) );
                SetSavedSpots(iEnumerable);
                // With a variant, sizes come from its geometry; without one, sizes and the
                // relative lists are read from the property set's own keys.
                if (argV != null)
				{
					canvasSize = m_getGeometryFromVariant(argV).CanvasSize;
					imageDimensions = (SizeF)argV.ImageDimensions;
				}
				else
				{
                    argPs.TryGetValue("CanvasSize", out canvasSize);
                    argPs.TryGetValue("ImageDimensions", out imageDimensions);
                    argPs.TryGetValue("RelativeSpots", out relativeSpots);
                    argPs.TryGetValue("RelativeDust", out relativeDust);
                }
            }
			else
			{
                // Clearing every list and size keeps data from an earlier copy out of the next
                // paste.
                ResetSavedSpots();
                canvasSize = SizeF.Empty;
				imageDimensions = SizeF.Empty;
			}
        }

        private void ResetSavedSpots( )
        {
            savedSpots = null;
            relativeSpots = null;
            relativeDust = null;
        }

        private void SetSavedSpots( [NotNull] IEnumerable<Spot> argSpots )
		{
			IEnumerable<Spot> newSpots = argSpots.Where( s => s.Type == spotType );
			if (newSpots.Count( ) != newSpots.Count( ))
			{
				IEnumerable<Spot> disturbingSpots = argSpots.Where( s => s.Type != spotType ).Distinct( );
				Log.LogLineAndDebugFail( $"ERROR Entry contains other spot types than this type of entry should. Entry spot type: '{spotType}'. Not relevant spot types: '{string.Join( ",", disturbingSpots )}'" );
			}
			// Keeps only spots of this entry's type.
			savedSpots = ImmutableList<Spot>.Create( newSpots );
		}

		public override void Copy( ICoreVariant argV )
		{
			// A null variant returns early and leaves the previous copy's state unchanged.
			if (argV == null)
				return;
			ImmutableList<Spot> argVSpotRemovalList = argV.SpotRemovalList;
			bool containsSpots = NullHelper.SafeGetChild( argVSpotRemovalList, sl => sl.Any( s => s.Type == spotType ) );

			IEnumerable<Spot> iEnumerable = NullHelper.SafeGetChild( argVSpotRemovalList, sl => sl.Where( s => s.Type == spotType ) );
            IsDefaultValue = iEnumerable == null || !containsSpots;
            if (forceUnchecked)
				IsDefaultValue = true;
			if (containsSpots)
			{
                SetSavedSpots(iEnumerable);
                IGeometryTransformer geometryTransformer = m_getGeometryFromVariant(argV);
				canvasSize = geometryTransformer.CanvasSize;
				imageDimensions = (SizeF)argV.ImageDimensions;
			}
			else
			{
                ResetSavedSpots();
                canvasSize = SizeF.Empty;
				imageDimensions = SizeF.Empty;
			}
		}

		public override void PasteToStylePropertySet( IPropertySet argTargetLayer, bool argAddStandAloneStyleData )
		{
			if (savedSpots != null)
			{
				// The copied spots come first, then the target's spots of other types are
				// appended, so the target's own spots of this type are replaced.
				var realSpots = savedSpots.Where( x => x.Type == spotType ).ToList();

				ImmutableList<Spot> spotRemovalList = argTargetLayer.GetValue<ImmutableList<Spot>>("SpotRemovalList");
				if (spotRemovalList != null)
					realSpots.AddRange( spotRemovalList.Where( x => x.Type != spotType ) );
                argTargetLayer.SetValue("SpotRemovalList", ImmutableList<Spot>.Create(realSpots));
				// Empty sizes are not written, so the layer keeps whatever values it already had.
				if (canvasSize != SizeF.Empty)
                    argTargetLayer.SetValue("CanvasSize", canvasSize); //fix sizes for local layers
                if (imageDimensions != SizeF.Empty)
				{
					// this is for faster copy/paste when on the same image
                    argTargetLayer.SetValue("ImageDimensions", imageDimensions);

					// Writes a relative copy under RelativeSpots or RelativeDust, matching the
					// type, which PasteToStyleLayer can fall back on when no saved raw spots carry
					// over.
					if (spotType == ImgCore.IC_SpotRemovalType.spotRemovalSpot)
					{
						IEnumerable<Spot> relativeSpotsRaw = SaveSpotsInRelativeRawCoords( realSpots, imageDimensions, spotType );
						if (relativeSpotsRaw != null && relativeSpotsRaw.Any( ))
                            argTargetLayer.SetValue("RelativeSpots", ImmutableList<Spot>.Create(relativeSpotsRaw));
					}
					if (spotType == ImgCore.IC_SpotRemovalType.spotRemovalDust)
					{
						IEnumerable<Spot> relativeDustRaw = SaveSpotsInRelativeRawCoords( realSpots, imageDimensions, spotType );
						if (relativeDustRaw != null && relativeDustRaw.Any( ))
                            argTargetLayer.SetValue("RelativeDust", ImmutableList<Spot>.Create(relativeDustRaw));
					}
				}
			}
		}

        /// <summary>
        /// Always Global or customized to fit into
        /// Paste family of options in <see cref="PhotoStudioSettings.AutoAdjustmentsApplication"/>.
        /// </summary>
        public override void PasteToStyleLayer( ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation )
		{
			ImmutableList<Spot> spotRemovalList = argTargetLayer.GetValue<ImmutableList<Spot>>("SpotRemovalList");

            // When the saved spots give nothing, the relative list for this type is tried instead.
            var realSpots = TransferSpots(argReadOnlyVariant, savedSpots);
            if (realSpots.Count < 1)
			{
				if (spotType == ImgCore.IC_SpotRemovalType.spotRemovalSpot)
					realSpots = TransferSpots( argReadOnlyVariant, relativeSpots );
				if (spotType == ImgCore.IC_SpotRemovalType.spotRemovalDust)
					realSpots = TransferSpots( argReadOnlyVariant, relativeDust );
			}

            if (spotRemovalList != null && realSpots != null)
				realSpots.AddRange( spotRemovalList.Where( x => x.Type != spotType ) );

            // Overwrites the layer's whole list with the merged result.
            argTargetLayer.SetValue("SpotRemovalList", ImmutableList<Spot>.Create(realSpots));
		}

        /// <summary>
        /// Always natural v.
        /// </summary>
        public override void Paste( ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation )
        {
            // Without saved spots or a target variant nothing is changed.
            if (savedSpots != null && argV != null)
			{
                var realSpots = TransferSpots(argV, savedSpots);

                if (argV.SpotRemovalList != null)
					realSpots.AddRange( argV.SpotRemovalList.Where( x => x.Type != spotType ) );
				argV.SpotRemovalList = ImmutableList<Spot>.Create( realSpots );
			}
		}

		[NotNull]
		private List<Spot> TransferSpots( [NotNull] ICoreVariant argV, IEnumerable<Spot> argSpotsInSourceImageRaWorRelativeCoordinates )
		{
			// Null or empty input gives an empty list, so callers can always add to the result.
			if (argSpotsInSourceImageRaWorRelativeCoordinates == null || !argSpotsInSourceImageRaWorRelativeCoordinates.Any( ))
				return new List<Spot>( );

			IEnumerable<Spot> relativeSpotsRaw;
			// Raw coordinates with unknown source dimensions cannot be scaled and are returned as
			// they are.
			if (!CoordinatesAreRelative( argSpotsInSourceImageRaWorRelativeCoordinates ))
			{
				if (imageDimensions.IsEmpty)
				{
					return new List<Spot>( argSpotsInSourceImageRaWorRelativeCoordinates );
				}
				relativeSpotsRaw = SaveSpotsInRelativeRawCoords( argSpotsInSourceImageRaWorRelativeCoordinates, imageDimensions, spotType );
			}
			else
			{
				relativeSpotsRaw = argSpotsInSourceImageRaWorRelativeCoordinates;
			}

			SizeF targetImageDimensions = (SizeF)argV.ImageDimensions;
			// Example: a relative spot at (0.5, 0.25) with radius 0.01 on a 4000 by 3000 target
			// gives position (2000, 750); imageArea is 12,000,000, so targetRadius is sqrt(0.01 *
			// 12,000,000 / π), about 195.4, before clamping.
			float imageArea = targetImageDimensions.Width * targetImageDimensions.Height;
			List<Spot> realSpots = new List<Spot>( );
			foreach (Spot spot in relativeSpotsRaw.Where( x => x.Type == spotType ))
			{
				System.Windows.Point position = new System.Windows.Point((targetImageDimensions.Width * spot.Position.X), (targetImageDimensions.Height * spot.Position.Y));
				float targetRadius = (float)Math.Sqrt( spot.Radius * imageArea / Math.PI );
				// The transformer is fetched again for each spot and gives the raw radius that
				// matches 5 and 100 canvas units at that position; the result is clamped to that
				// range.
				var geometryTransformer = m_getGeometryFromVariant(argV);
				float minAllowedRadValue = SpotRemovalUtilities.SpotRadiusCanvasToRaw( 5.0f, position, geometryTransformer, true );
				float maxAllowedRadValue = SpotRemovalUtilities.SpotRadiusCanvasToRaw( 100.0f, position, geometryTransformer, true );
				var s = new Spot( Math.Max( Math.Min( targetRadius, maxAllowedRadValue ), minAllowedRadValue ), (float)position.X, (float)position.Y, spot.Type );
				realSpots.Add( s );
			}
			return realSpots;
		}

		/// <summary>
		/// Turns each raw spot into fractions of the source image: position divided by width and
		/// height, and radius replaced by the spot's area π r² over the image area. Example: radius
		/// 100 at (2000, 750) in 4000 by 3000 gives about 0.00262 and (0.5, 0.25). Input already
		/// judged relative is returned as it is, without filtering by type.
		/// </summary>
		private static IEnumerable<Spot> SaveSpotsInRelativeRawCoords( IEnumerable<Spot> argSpots, SizeF argSrcImageDimensions, ImgCore.IC_SpotRemovalType argSpottype )
		{
			List<Spot> spots = new List<Spot>( );
			if (argSpots != null && argSpots.Any( ))
			{
				if (CoordinatesAreRelative( argSpots ))
				{
					return argSpots;
				}
				SizeF imageDimensions = argSrcImageDimensions;
				foreach (Spot spot in argSpots)
				{
					if (spot.Type == argSpottype)
					{
						PointF position = spot.Position.ToPointF();
						Spot spot2 = new Spot( (float)(System.Math.PI * spot.Radius * spot.Radius) / (argSrcImageDimensions.Width * argSrcImageDimensions.Height), position.X / imageDimensions.Width, position.Y / imageDimensions.Height, spot.Type );
						spots.Add( spot2 );
					}
				}
			}

			return spots;
		}

		/// <summary>
		/// Treats a set as relative when every spot has X, Y and Radius below 1.01; null gives
		/// false and an empty set gives true.
		/// </summary>
		private static bool CoordinatesAreRelative( IEnumerable<Spot> argSpots )
		{
			if (argSpots == null)
				return false;
			bool coordinatesAreRelative = true;
			float max = 1.01f;
			foreach (Spot spot in argSpots)
			{
				coordinatesAreRelative &= spot.Position.X < max && spot.Position.Y < max && spot.Radius < max;
				if (!coordinatesAreRelative)
					break;
			}
			return coordinatesAreRelative;
		}
	}
}
