/*
 * Converts styles between the managed form and McStyle model objects. The managed form is an
 * adjustment layer plus local adjustment layer descriptors, each with core mask descriptors. Going
 * to McStyle builds two parallel lists indexed by layer position, one of local adjustment layers
 * and one of mask descriptor groups. The library overload then attaches smart, AI crop and AI
 * color grading references when present. Going back pairs layer i with the mask group at index i,
 * and each mask descriptor is copied field by field in both directions.
 */
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.CrossPlatformWrapping;
using ALLATO.Core.LocalAdjustments.Mask;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.StylesSupport
{
    static class StyleConverter
    {
        #region  ToMcStyle

        /// <summary>
        /// Builds the base McStyle first, then adds only the optional parts that are non-null, so a
        /// plain style gets none of the three extra set calls.
        /// </summary>
        internal static McStyle ToMcStyle(IStyleInLibrary argStyle)
        {
            var mcStyle = ToMcStyle((IStyle)argStyle);
            if (argStyle.SmartAdjustmentsCalculator != null)
            {
                mcStyle.SetSmartAdjustments(argStyle.SmartAdjustmentsCalculator);
            }
            if (argStyle.AICropReference != null)
            {
                mcStyle.SetAICropReference(argStyle.AICropReference);
            }
            if (argStyle.AIColorGradingReference != null)
            {
                mcStyle.SetAIColorGradeReference(argStyle.AIColorGradingReference);
            }
            return mcStyle;
        }

        internal static McStyle ToMcStyle(IStyle argStyle)
        {
            var mcAdjustments = argStyle.GetMcLayer();
            // Both lists are built from the same LocalAdjDescriptors in the same order, so mask
            // group i belongs to local adjustment layer i.
            var mcLocalAdjustments = ToMcLocalAdjustmentsList(argStyle.LocalAdjDescriptors);
            var mcMasks = ToMcMaskDescriptorList(argStyle.LocalAdjDescriptors);

            var mcStyle = new McStyle();
            mcStyle.SetAdjustmentsValues(mcAdjustments);
			mcStyle.SetLALayers(mcLocalAdjustments);
			mcStyle.SetMaskDescriptors(mcMasks);

            return mcStyle;
        }

        #endregion

        /// <summary>
        /// The loop runs over the layer count only, so argMcMaskDescriptors is expected to hold a
        /// mask group for every layer index.
        /// </summary>
        internal static List<LocalAdjLayerInStyleDescriptor> ToLocalAdjLayerInStyleDescriptorList(McLocalAdjustmentsList argMcLocalAdjustments, McMaskDescriptorList argMcMaskDescriptors)
        {
            List<LocalAdjLayerInStyleDescriptor> localAdjustmentsListInStyleDescriptor = new List<LocalAdjLayerInStyleDescriptor>();
            for (int i = 0, count = argMcLocalAdjustments.Length(); i < count; i++)
            {
                LocalAdjLayerInStyleDescriptor localAdjustmentsInStyleDescriptor = new LocalAdjLayerInStyleDescriptor();

                var mcLocalAdjustmentsLayer = argMcLocalAdjustments.GetItem(i);
                // Unsets the point-values-except-mask field on the model layer before wrapping it,
                // so the descriptor's property set does not carry those values.
                mcLocalAdjustmentsLayer.UnSet(MC_LOCALADJUSTMENTSLAYER_FIELD.MC_LOCALADJUSTMENTSLAYER_POINT_VALUES_EXECPT_MASK);
                var mcLocalAdjustmentsLayerWrapper = new McLocalAdjustmentsLayerWrapper(mcLocalAdjustmentsLayer);
                localAdjustmentsInStyleDescriptor.LocalAdjLayerPropertySet = mcLocalAdjustmentsLayerWrapper;

                var mcMaskDescriptors = argMcMaskDescriptors.GetMcMaskDescriptors(i);
                // Each McMaskDescriptor is converted through ToCoreMaskDescriptor, and the masks
                // keep their order.
                localAdjustmentsInStyleDescriptor.CoreMaskDescriptors.AddRange(mcMaskDescriptors.Select(ToCoreMaskDescriptor));
                localAdjustmentsListInStyleDescriptor.Add(localAdjustmentsInStyleDescriptor);
            }

            return localAdjustmentsListInStyleDescriptor;
        }


        /// <summary>
        /// Copies each descriptor's property set into a new layer wrapper and inserts its McLayer
        /// at position i, so the layer order matches argLayerDescriptors.
        /// </summary>
        static McLocalAdjustmentsList ToMcLocalAdjustmentsList(List<LocalAdjLayerInStyleDescriptor> argLayerDescriptors)
        {
            var mcLocalAdjustments = new McLocalAdjustmentsList();
            for (var i = 0; i < argLayerDescriptors.Count; i++)
            {
                var mcLalayer = new McLocalAdjustmentsLayerWrapper();
                mcLalayer.SetValues(argLayerDescriptors[i].LocalAdjLayerPropertySet);
                mcLocalAdjustments.InsertLayer(i, (McLocalAdjustmentsLayer)mcLalayer.McLayer);
            }
            return mcLocalAdjustments;
        }

        /// <summary>
        /// Inserts one mask array per layer at the same index that ToMcLocalAdjustmentsList uses; a
        /// layer without masks gets an empty array.
        /// </summary>
        static McMaskDescriptorList ToMcMaskDescriptorList( List<LocalAdjLayerInStyleDescriptor> argLayerDescriptors)
        {
            var mcMaskDescriptors = new McMaskDescriptorList();
            for (var i = 0; i < argLayerDescriptors.Count; i++)
            {
                var maskDescriptors = ToMCMaskDescriptors(argLayerDescriptors[i].CoreMaskDescriptors);
                mcMaskDescriptors.InsertDescriptors(i, maskDescriptors);
            }
            return mcMaskDescriptors;
        }

        static McMaskDescriptor[] ToMCMaskDescriptors(IReadOnlyList<CoreMaskDescriptor> argCoreMaskDescriptors)
        {
            var mcMasksList = new List<McMaskDescriptor>();
            foreach (var coreMask in argCoreMaskDescriptors)
            {
                var mcMask = new McMaskDescriptor();
                mcMask.SetMaskType(coreMask.MaskType);
                // Color masks get no density; every other mask type has its density written.
                if (coreMask.MaskType != MaskType.Color)
                {
                    mcMask.SetDensity(coreMask.Density);
                }
                if (coreMask.LumaParameters != null)
                {
                    mcMask.SetLumaParameters(coreMask.LumaParameters);
                }
                if (coreMask.SkinOptions != null)
                {
                    mcMask.SetSkinOptions(coreMask.SkinOptions);
                }

                // Gradient geometry is copied only for the matching mask type, and only when its
                // parameters are present. For example, a Linear mask with no LinearParameters gets
                // no gradient call at all.
                if (coreMask.MaskType == MaskType.Linear)
                {
                    if (coreMask.LinearParameters.HasValue)
                    {
                        var linearParameters = coreMask.LinearParameters.Value;
                        var start = new ImmutablePoint(linearParameters.StartX, linearParameters.StartY);
                        var stop = new ImmutablePoint(linearParameters.StopX, linearParameters.StopY);
                        mcMask.SetLinearGradientParameters(start, stop, linearParameters.Midpoint);
                    }
                }
                else if (coreMask.MaskType == MaskType.Radial)
                {
                    if (coreMask.RadialParameters.HasValue)
                    {
                        var radialParameters = coreMask.RadialParameters.Value;
                        var center = new ImmutablePoint(radialParameters.CenterX, radialParameters.CenterY);
                        var locus0 = new ImmutablePoint(radialParameters.Locus0X, radialParameters.Locus0Y);
                        var locus1 = new ImmutablePoint(radialParameters.Locus1X, radialParameters.Locus1Y);


                        mcMask.SetRadialGradientParameters
                        (
                            center,
                            locus0,
                            locus1,
                            radialParameters.InnerScale,
                            radialParameters.Fill
                        );
                    }
                }

                // The blend mode is passed as its underlying integer value.
                mcMask.SetBlendMode((int) coreMask.BlendMode);
                mcMask.SetSubmaskName(coreMask.SubmaskName);

                mcMasksList.Add(mcMask);
            }

            return mcMasksList.ToArray();
        }

        #region Mask

        /// <summary>
        /// A Linear or Radial mask whose gradient parameters can be read goes through its dedicated
        /// factory. Every other case ends at the general constructor, including a gradient whose
        /// parameters can't be read.
        /// </summary>
        static CoreMaskDescriptor ToCoreMaskDescriptor(McMaskDescriptor argMcMaskDescriptor)
        {
            var type = argMcMaskDescriptor.GetMaskType();
            // If the cast blend mode is null, Normal is used.
            var blendMode = (ImgCore.IC_CompositeMaskBlendMode?)argMcMaskDescriptor.GetBlendMode() ?? ImgCore.IC_CompositeMaskBlendMode.Normal;
            var submaskName = argMcMaskDescriptor.GetSubmaskName();
            // Only Brush masks read their density back, and every other type gets 0, although
            // ToMCMaskDescriptors writes density for every type except Color.
            var density = (type == MaskType.Brush) ? argMcMaskDescriptor.GetDensity() : 0;

            switch (type)
            {
                case MaskType.Linear:
                {
					ImmutablePoint start = new ImmutablePoint();
					ImmutablePoint stop = new ImmutablePoint();
		            var midpoint = 0.0f;
					// The ref locals are only used when the call reports success; on failure the
					// switch breaks out to the general constructor below.
					if (argMcMaskDescriptor.TryGetLinearGradientParameters(ref start, ref stop, ref midpoint))
					{
			            var parms = new CoreMaskDescriptor.LinearGradientParameters
			            {
				            StartX = start.X,
				            StartY = start.Y,
				            StopX = stop.X,
				            StopY = stop.Y,
				            Midpoint = midpoint
			            };
						return CoreMaskDescriptor.CreateLinear(blendMode, submaskName, parms);
					}
                }
                    break;

                case MaskType.Radial:
                {
		            ImmutablePoint center = new ImmutablePoint();
					ImmutablePoint locus0 = new ImmutablePoint();
		            ImmutablePoint locus1 = new ImmutablePoint();
		            // innerScale is a float while fill is an integer, matching the types of
		            // RadialGradientParameters.
		            var innerScale = 0.0f;
		            var fill = 0;
		            if (argMcMaskDescriptor.TryGetRadialGradientParameters(ref center, ref locus0, ref locus1, ref innerScale, ref fill))
		            {
			            var parms = new CoreMaskDescriptor.RadialGradientParameters
			            {
				            CenterX = center.X,
				            CenterY = center.Y,
				            Locus0X = locus0.X,
				            Locus0Y = locus0.Y,
				            Locus1X = locus1.X,
				            Locus1Y = locus1.Y,
				            InnerScale = innerScale,
				            Fill = fill
			            };
			            return CoreMaskDescriptor.CreateRadial(blendMode, submaskName, parms);
		            }
	            }
				break;
			}

			// Luma parameters and skin options are read only on this path, so masks returned by
			// the Linear and Radial factories don't receive them here.
			return new CoreMaskDescriptor(
				blendMode,
				submaskName,
				type,
				argMcMaskDescriptor.GetLumaParameters(),
				argMcMaskDescriptor.GetSkinOptions(),
                density);
		}

		#endregion
	}
}
