/*
 * Classifies styles by what they contain: local adjustment layers, smart adjustments, AI crop or
 * color grading references, retouching adjustments, and generated or luma-range masks. Every
 * IStyle check except IsStyleWithLayers returns false for a style that isn't an IStyleInLibrary.
 * IsSlowToApply and IsProxyDependent combine these checks.
 */
using System;
using System.Linq;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.StylesSupport
{
	public static class StyleExtensions
	{
		/// <summary>
		/// Mask types that HasGeneratedMask treats as generated.
		/// </summary>
		private static readonly MaskType[] s_generatedMaskTypes = { MaskType.Land, MaskType.Sky, MaskType.Horizon };
		public static bool IsStyleWithLayers (this IStyle argStyle)
		{
			return argStyle.LocalAdjDescriptors.Count > 0;
		}
		public static bool IsSmartStyle(this IStyle argStyle)
		{
			var style = argStyle as IStyleInLibrary;
			return style != null && style.IsSmartStyle();
		}
		public static bool IsAICropStyle(this IStyle argStyle)
		{
			var style = argStyle as IStyleInLibrary;
			return style != null && style.IsAICropStyle();
		}

		public static bool IsMatchLookStyle(this IStyle argStyle)
		{
			var style = argStyle as IStyleInLibrary;
			return style != null && style.IsMatchLookStyle();
		}

		public static bool ContainsRetouchingAdjustments(this IStyle argStyle)
		{
			var style = argStyle as IStyleInLibrary;
			return style != null && style.ContainsRetouchingAdjustments();
		}

		/// <summary>
		/// For a receiver typed as IStyleInLibrary, overload resolution picks these versions; the
		/// IStyle versions above cast and forward to them.
		/// </summary>
		public static bool IsSmartStyle(this IStyleInLibrary argStyleInLibrary)
		{
			return argStyleInLibrary.SmartAdjustmentsCalculator != null;
		}

		public static bool IsAICropStyle(this IStyleInLibrary argStyleInLibrary)
		{
			return argStyleInLibrary.AICropReference != null;
		}

		public static bool IsMatchLookStyle(this IStyleInLibrary argStyleInLibrary)
		{
			return argStyleInLibrary.AIColorGradingReference != null;
		}

		public static bool ContainsRetouchingAdjustments(this IStyleInLibrary argStyleInLibrary)
		{
			return argStyleInLibrary.ContainsRetouchingAdjustments;
		}

		public static bool HasGeneratedMask(this IStyle argStyle)
		{
			var style = argStyle as IStyleInLibrary;
			if (!(argStyle is IStyleInLibrary))
			{
				return false;
			}
			// A layer whose CoreMaskDescriptors is null counts as having no generated mask,
			// because a null result compared with true is false.
			return (style.LocalAdjDescriptors.Any(x =>
				x.CoreMaskDescriptors?.Any(md => s_generatedMaskTypes.Contains(md.MaskType)) == true));
		}

		public static bool IsSlowToApply(this IStyle argStyle)
		{
			// True if any single check holds. For example, a library style with one layer carrying
			// a Sky mask is slow because HasGeneratedMask is true.
			return argStyle.IsSmartStyle() || argStyle.IsAICropStyle() || argStyle.IsMatchLookStyle() || argStyle.HasGeneratedMask() || argStyle.HasLumaRange() || argStyle.ContainsRetouchingAdjustments();
		}

		public static bool HasLumaRange(this IStyle argStyle)
		{
			var style = argStyle as IStyleInLibrary;
			if (style != null)
			{
				// Any mask with non-null LumaParameters on any layer makes this true; null mask
				// lists are skipped as in HasGeneratedMask.
				return style.LocalAdjDescriptors.Any(x => x.CoreMaskDescriptors?.Any(md => md.LumaParameters != null) == true);
			}
			return false;
		}

		public static bool IsProxyDependent(this IStyleInLibrary argStyleInLibrary)
		{
			// Unlike IsSlowToApply, this ignores Match Look references and luma masks. It adds a
			// DehazeAmount entry in the style itself or in any local adjustment layer's property
			// set.
			var isProxyDependent = argStyleInLibrary.IsSmartStyle() || argStyleInLibrary.IsAICropStyle() || argStyleInLibrary.HasGeneratedMask() || argStyleInLibrary.ContainsRetouchingAdjustments() || argStyleInLibrary.Contains("DehazeAmount") || argStyleInLibrary.LocalAdjDescriptors.Any(l => l.LocalAdjLayerPropertySet.Contains("DehazeAmount"));
			return isProxyDependent;
		}
	}
}
