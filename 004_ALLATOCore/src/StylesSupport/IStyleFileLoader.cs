/*
 * Loads a style file, tagged with its origin and root path, into a library entry. The entry
 * exposes its file names, smart adjustments calculator, AI crop and color grading references, and
 * whether it contains retouching adjustments.
 */
using GARTARO.ModelCoreWrapper;
using ALLATO.ModelEntities;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.StylesSupport
{
	public interface IStyleFileLoader
	{
		/// <summary>
		/// argIsStyleBrush defaults to false.
		/// </summary>
		IStyleInLibrary Load(string argFullPathFilename, StyleOrigins argOrigin, string argRootOriginPath, bool argIsStyleBrush = false);
	}

	public interface IStyleInLibrary : IStyle, IPropertySet
	{
		string FileNameWithoutExtension { get; }

		string FullPathFilename { get; }

		McSmartAdjustments SmartAdjustmentsCalculator { get; }

		McAICropReference AICropReference { get; }

		McAIColorGradingReference AIColorGradingReference { get; }
		
		bool ContainsRetouchingAdjustments { get; }
	}
}
