using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALLATO.Core.CrossPlatformWrapping;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.StylesSupport
{
	/// <summary>
	/// A style, preset or style brush loaded from a file of a style folder, with its smart
	/// adjustments and AI crop and colour grading references. Its name is its file's; a style
	/// without a UUID or source gets a new UUID and its file as source.
	/// </summary>
	public class StyleInLibrary : StyleBase, IStyleInLibrary
	{
		private readonly string[] m_relativeSourceDirectory;

		/// <summary>
		/// A style brush: one layer, no local layers or references.
		/// </summary>
		public StyleInLibrary(McVariantLayer argLayer, StyleOrigins argOrigin, string argFullPathFilename, string[] argRelativeSourceDirectory)
			: this(argLayer, argFullPathFilename, argOrigin, argRelativeSourceDirectory, null, null, null, null)
		{
		}

		/// <summary>
		/// A preset with an AI crop or colour grading reference; the preset's folder is the first of
		/// the relative source directories.
		/// </summary>
		public StyleInLibrary(McVariantLayer argLayer, StyleOrigins argOrigin, string argPresetFolder, string argFullPathFilename, string[] argRelativeSourceDirectory, List<LocalAdjLayerInStyleDescriptor> argLocalAdjDescriptors, McSmartAdjustments argSmartAdjustments, McAICropReference argAICropReference, McAIColorGradingReference argAIColorGradingReference)
			: this(argLayer, argFullPathFilename, argOrigin, argRelativeSourceDirectory, argLocalAdjDescriptors, argSmartAdjustments, argAICropReference, argAIColorGradingReference)
		{
		}

		public StyleInLibrary(McVariantLayer argLayer, string argFullPathFilename, StyleOrigins argOrigin, string[] argRelativeSourceDirectory)
			: this(argLayer, argFullPathFilename, argOrigin, argRelativeSourceDirectory, null, null, null, null)
		{
		}

		public StyleInLibrary(McVariantLayer argLayer, string argFullPathFilename, StyleOrigins argOrigin, string[] argRelativeSourceDirectory, List<LocalAdjLayerInStyleDescriptor> argLocalAdjDescriptors, McSmartAdjustments argSmartAdjustments, McAICropReference argAICropReference, McAIColorGradingReference argAIColorGradingReference)
			: base(argLayer, argOrigin)
		{
			FullPathFilename = argFullPathFilename;
			m_relativeSourceDirectory = argRelativeSourceDirectory ?? new string[0];
			LocalAdjDescriptors = argLocalAdjDescriptors;
			SmartAdjustmentsCalculator = argSmartAdjustments;
			AICropReference = argAICropReference;
			AIColorGradingReference = argAIColorGradingReference;
			if (!string.IsNullOrEmpty(FullPathFilename) || !Contains(VariantPropertyStrings.StyleNameProperty))
			{
				SetValue(VariantPropertyStrings.StyleNameProperty, FileNameWithoutExtension);
			}
			if (!Contains(VariantPropertyStrings.StyleUUIDProperty))
			{
				UUID = Guid.NewGuid();
			}
			if (!Contains(VariantPropertyStrings.StyleSourceProperty))
			{
				StyleSource = FullPathFilename;
			}
		}

		/// <summary>
		/// A new instance of a library style with the given values (the same style: its UUID too).
		/// </summary>
		public static StyleInLibrary StyleFromPropertySet(IReadOnlyPropertySet argValues, CoProcessingEngine argEngine, StyleOrigins argOrigin, string argFullPathFilename, List<LocalAdjLayerInStyleDescriptor> argLocalAdjDescriptors, McSmartAdjustments argSmartAdjustments, McAICropReference argAICropReference, McAIColorGradingReference argAIColorGradingReference)
		{
			var source = argValues as StyleInLibrary;
			var style = new StyleInLibrary(new McVariantLayer(), argFullPathFilename, argOrigin, source?.m_relativeSourceDirectory, argLocalAdjDescriptors, argSmartAdjustments, argAICropReference, argAIColorGradingReference);
			style.SetValues(argValues);
			if (source != null)
			{
				var layer = source.GetMcLayerWithSideCars();
				if (layer.TryGetLCC(out var lcc))
				{
					style.GetMcLayerWithSideCars().SetLCC(lcc);
				}
				if (layer.TryGetICC(out var icc))
				{
					style.GetMcLayerWithSideCars().SetICC(icc);
				}
			}
			style.ProcessingEngine = argEngine;
			return style;
		}

		public string FullPathFilename { get; }

		public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(FullPathFilename ?? string.Empty);

		public McSmartAdjustments SmartAdjustmentsCalculator { get; }

		public McAICropReference AICropReference { get; }

		public McAIColorGradingReference AIColorGradingReference { get; }

		/// <summary>
		/// True when the style sets any of the retouching layers' keys.
		/// </summary>
		public bool ContainsRetouchingAdjustments => GetSetKeys().Any(McRetouchingLayerWrapper.s_crossPlatformProperties.ContainsKey);

		public override string DisplayName => StyleName ?? FileNameWithoutExtension;

		public override IEnumerable<string> RelativeSourceDirectory => m_relativeSourceDirectory;

		public override string StylePath => FullPathFilename;
	}
}
