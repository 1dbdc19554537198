/*
 * Reads a style file from disk as text and builds an IStyleInLibrary from it. The result is a
 * style brush layer, a preset, or a full style with local adjustments, masks, and smart or AI
 * references. The file's folder path below argRootOriginPath becomes an array of subdirectory
 * names passed to every result.
 */
using System.IO;
using System.Linq;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.StylesSupport
{
	public class StyleFileLoader: IStyleFileLoader
	{
		public IStyleInLibrary Load(string argFullPathFilename, StyleOrigins argOrigin, string argRootOriginPath, bool argIsStyleBrush = false)
		{
			string styleFileContent;
			// The whole file is read into memory; StreamReader then decodes it, detecting a byte
			// order mark and otherwise using UTF-8.
			using (var ms = new MemoryStream(File.ReadAllBytes(argFullPathFilename)))
			{
				using (var stream = new StreamReader(ms))
				{
					styleFileContent = stream.ReadToEnd();
				}
			}

			string[] subDirectoryArray = { };
			if (!string.IsNullOrEmpty(argRootOriginPath))
			{
				var directoryName = Path.GetDirectoryName (argFullPathFilename);
				if (directoryName == null) {
					throw new System.NullReferenceException("directoryName");
				}
				// Assumes the file lies under argRootOriginPath and cuts the root's full-path
				// length off the directory name. For example, root C:\Styles and file
				// C:\Styles\A\B\x.style give the names A and B.
				var subDirectory = directoryName.Substring(Path.GetFullPath(argRootOriginPath).Length);
				subDirectoryArray = subDirectory.Split(new[] {Path.DirectorySeparatorChar},
					System.StringSplitOptions.RemoveEmptyEntries);
			}

			// Either the origin or the flag selects the brush path, which skips the full style
			// parsing below.
			if (argOrigin.IsStyleBrush() || argIsStyleBrush) {
				return new StyleInLibrary (StylePersistency.ReadStyleBrushLayerFromString (styleFileContent, argFullPathFilename), argOrigin, argFullPathFilename, subDirectoryArray);
			}

			McLocalAdjustmentsList mcLocalAdjust;
			McMaskDescriptorList mcMask;
			McSmartAdjustments mcSmartAdjust;
			McAICropReference mcReference;
			McAIColorGradingReference mcColorGrade;
			var style = StylePersistency.ReadStyleFromString (styleFileContent, argFullPathFilename, out mcLocalAdjust, out mcMask, out mcSmartAdjust, out mcReference, out mcColorGrade);
			// Local adjustment layers and their masks are paired by index here, before the result
			// type is chosen.
			var localAdjDescriptors = StyleConverter.ToLocalAdjLayerInStyleDescriptorList (mcLocalAdjust, mcMask);
			// A preset with an AI crop or color grading reference keeps its local adjustments and
			// references, and its first subdirectory name is passed as an extra argument. Any
			// other preset is built from the base style alone.
			if (argOrigin.IsPreset()) {
				if (mcReference != null || mcColorGrade != null)
				{
					return new StyleInLibrary (style, argOrigin, subDirectoryArray.FirstOrDefault (), argFullPathFilename, subDirectoryArray, localAdjDescriptors, mcSmartAdjust, mcReference, mcColorGrade);
				}
				return new StyleInLibrary(style, argFullPathFilename, argOrigin, subDirectoryArray);
			}
			return new StyleInLibrary(style, argFullPathFilename, argOrigin, subDirectoryArray, localAdjDescriptors, mcSmartAdjust, mcReference, mcColorGrade);
		}
	}
}
