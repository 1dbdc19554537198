using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.CrossPlatformWrapping;
using ALLATO.Core.Lens;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.StylesSupport;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core
{
	/// <summary>
	/// A style held as a variant layer: its adjustment values live in the model engine's layer
	/// (with the layer's LCC and ICC side cars); name, UUID, source, modified flag and engine are
	/// the special style keys beside them.
	/// </summary>
	public abstract class StyleBase : McVariantLayerWrapper, IStyle
	{
		/// <summary>
		/// The keys that describe the style itself rather than an adjustment.
		/// </summary>
		public static readonly IReadOnlyCollection<string> SpecialStyleProperties = new[]
		{
			VariantPropertyStrings.StyleNameProperty,
			VariantPropertyStrings.StyleUUIDProperty,
			VariantPropertyStrings.StyleSourceProperty,
			VariantPropertyStrings.StyleModifiedProperty,
			VariantPropertyStrings.StyleProcessingEngineProperty
		};

		/// <summary>
		/// Ids under which the style keys live in the style's engine layer, beside the variant
		/// layer's own ids, so they go wherever the layer goes (the variant's copies and undo
		/// snapshots of its style stack, which rebuild styles from their layers).
		/// </summary>
		private enum StylePropertyId
		{
			StyleName = 9000,
			UUID,
			StyleSource,
			StyleModified,
			StyleProcessingEngine
		}

		private static readonly Dictionary<string, McProperty> s_crossPlatformProperties =
			new Dictionary<string, McProperty>(McVariantLayerWrapper.s_crossPlatformProperties)
			{
				{ VariantPropertyStrings.StyleNameProperty, new McPropertyString((int)StylePropertyId.StyleName) },
				{ VariantPropertyStrings.StyleUUIDProperty, new McPropertyGuid((int)StylePropertyId.UUID) },
				{ VariantPropertyStrings.StyleSourceProperty, new McPropertyString((int)StylePropertyId.StyleSource) },
				{ VariantPropertyStrings.StyleModifiedProperty, new McPropertyBool((int)StylePropertyId.StyleModified) },
				{ VariantPropertyStrings.StyleProcessingEngineProperty, new McPropertyEnumWithMapping<CoProcessingEngine>((int)StylePropertyId.StyleProcessingEngine, (l, p) => l.TryGetInt(p, out int v) ? (CoProcessingEngine?)v : null, (l, p, v) => l.SetInt(p, (int)v)) }
			};

		private static readonly Dictionary<int, List<string>> s_mcPlatformEnumToCoPropertyString = BuildPlatformEnumToCoPropertyStringDict(s_crossPlatformProperties);

		protected override Dictionary<string, McProperty> CrossPlatformProperties => s_crossPlatformProperties;

		protected override Dictionary<int, List<string>> McPlatformEnumToCoPropertyString => s_mcPlatformEnumToCoPropertyString;

		private bool m_checkmark;
		private List<LocalAdjLayerInStyleDescriptor> m_localAdjDescriptors = new List<LocalAdjLayerInStyleDescriptor>();

		protected StyleBase(McVariantLayer argLayer, StyleOrigins argOrigin)
			: base(argLayer ?? new McVariantLayer())
		{
			Origin = argOrigin;
		}

		/// <summary>
		/// Copies the values (special keys included), side cars, descriptors and origin of another style.
		/// </summary>
		protected StyleBase(IStyle argStyle)
			: this(new McVariantLayer(), argStyle.Origin)
		{
			SetValues(argStyle);
			var source = argStyle.GetMcLayerWithSideCars();
			var target = GetMcLayerWithSideCars();
			if (source != null && source.TryGetLCC(out var lcc))
			{
				target.SetLCC(lcc);
			}
			if (source != null && source.TryGetICC(out var icc))
			{
				target.SetICC(icc);
			}
			m_localAdjDescriptors = new List<LocalAdjLayerInStyleDescriptor>(argStyle.LocalAdjDescriptors);
			m_checkmark = argStyle.Checkmark;
			Document = argStyle.Document;
		}

		public StyleOrigins Origin { get; protected set; }

		public CoProcessingEngine ProcessingEngine
		{
			get => GetValue(VariantPropertyStrings.StyleProcessingEngineProperty, CoProcessingEngine.current);
			set => SetValue(VariantPropertyStrings.StyleProcessingEngineProperty, value);
		}

		public bool IsStyleBrush => Origin.IsStyleBrush();

		public bool IsStyle => !Origin.IsStyleBrush() && !Origin.IsPreset();

		public bool IsModified
		{
			get => GetValue(VariantPropertyStrings.StyleModifiedProperty, false);
			set => SetValue(VariantPropertyStrings.StyleModifiedProperty, value);
		}

		public string StyleSource
		{
			get => GetValue<string>(VariantPropertyStrings.StyleSourceProperty);
			set => SetValue(VariantPropertyStrings.StyleSourceProperty, value);
		}

		public string StyleName => GetValue<string>(VariantPropertyStrings.StyleNameProperty);

		public Guid UUID
		{
			get => GetValue(VariantPropertyStrings.StyleUUIDProperty, Guid.Empty);
			set => SetValue(VariantPropertyStrings.StyleUUIDProperty, value);
		}

		public virtual string DisplayName => StyleName;

		public bool Checkmark
		{
			get => m_checkmark;
			set
			{
				if (m_checkmark == value)
				{
					return;
				}
				m_checkmark = value;
				CheckmarkChangedEvent?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler CheckmarkChangedEvent;

		public IBriviVelDocument Document { get; set; }

		public virtual IEnumerable<string> RelativeSourceDirectory => Enumerable.Empty<string>();

		public virtual string StylePath => StyleSource;

		public List<LocalAdjLayerInStyleDescriptor> LocalAdjDescriptors
		{
			get => m_localAdjDescriptors;
			set => m_localAdjDescriptors = value ?? new List<LocalAdjLayerInStyleDescriptor>();
		}

		public new McVariantLayer GetMcLayer()
		{
			return (McVariantLayer)McLayer;
		}

		/// <summary>
		/// The engine's layer keeps its LCC and ICC side cars with it.
		/// </summary>
		public McVariantLayer GetMcLayerWithSideCars()
		{
			return (McVariantLayer)McLayer;
		}

		/// <summary>
		/// A style without an LCC side car suits every image; one with it, the images the profile
		/// is compatible with.
		/// </summary>
		public bool IsLCCCompatible(IImage argImg)
		{
			return !GetMcLayerWithSideCars().TryGetLCC(out var lcc) || LccManager.IsProfileCompatible(argImg as ICoreImage, lcc);
		}

		/// <summary>
		/// 0 when the style carries no LCC, 1 when its LCC suits the variant's image, -1 otherwise.
		/// </summary>
		public int GetLCCMatch(IVariant argImg)
		{
			if (!GetMcLayerWithSideCars().TryGetLCC(out var lcc))
			{
				return 0;
			}
			return LccManager.IsProfileCompatible(argImg?.CoreImage, lcc) ? 1 : -1;
		}
	}
}
