/*
 * Builds the output path for a merged panorama or HDR file from the selected inputs. The name
 * takes the input whose file name sorts last, then a suffix, an optional number and the .dng
 * extension. Files already on disk, supplied by a lookup the caller passes in, decide the number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Common;
using GARTARO.ResharperAnnotations;
using Path = System.IO.Path;

namespace ALLATO.Core.MultiImaging
{
	internal static class MultiImagingFileNamer
	{
		private const string c_multiImageExtension = ".dng";

		private static readonly string s_panoramaSuffix = "_Panorama";
		private static readonly string s_hdrSuffix = "_HDR";

		internal static string GetNewPanoramaFileName([NotNull] IEnumerable<IVariant> argSelectedVariants, [NotNull] Func<IImage, string, string[]> argReadFilesFromDiskFunc) {
			string name = GetNewMultiImagingFileName(argSelectedVariants, argReadFilesFromDiskFunc, s_panoramaSuffix, c_multiImageExtension);
			return name;
		}

		internal static string GetNewHdrFileName([NotNull] IEnumerable<IVariant> argSelectedVariants, [NotNull] Func<IImage, string, string[]> argReadFilesFromDiskFunc) {
			string name = GetNewMultiImagingFileName(argSelectedVariants, argReadFilesFromDiskFunc, s_hdrSuffix, c_multiImageExtension);
			return name;
		}

		internal static string GetNewMultiImagingFileName([NotNull] IEnumerable<IVariant> argSelectedVariants, [NotNull] Func<IImage, string, string[]> argReadFilesFromDiskFunc,
													[NotNull] string argSuffix, [NotNull] string argExtension) {
			// Last throws on an empty selection; example: inputs IMG_2.cr2 and IMG_5.cr2 name the
			// output after IMG_5.
			IImage newPanoPreviewImage =
				argSelectedVariants.OrderBy(v => v.Image.FileName).Last().Image; // Use last variant (after ordering images by filename) for naming output image

			string[] existingFileNames = argReadFilesFromDiskFunc(newPanoPreviewImage, argSuffix);

			string newPreviewImageNameExtension = string.Empty;
			// Example with suffix _HDR: if IMG_5_HDR.dng and IMG_5_HDR2.dng exist, the highest
			// valid number is 2 and the name gets 3; if only IMG_5_HDR.dng exists it counts as 0
			// and the name gets 1. With no matching files or no valid name, no number is added.
			if (existingFileNames.Count() > 0)
			{
				if (FindLastValidName(existingFileNames, argSuffix, argExtension, out int lastNumber))
				{
					newPreviewImageNameExtension = (lastNumber + 1).ToString();
				}
			}

			var name = Path.Combine(newPanoPreviewImage.PathToImageDirectory, newPanoPreviewImage.FileNameWithoutExtension + argSuffix + newPreviewImageNameExtension + argExtension);
			return name;
		}

		internal static bool FindLastValidName([NotNull] string[] argExistingFileNames, [NotNull] string argSuffix,
									[NotNull] string argExtension, out int argNumber) {
			// Sorts the caller's array in place with a logical comparer, so HDR10 follows HDR9,
			// then scans from the end for the first name that parses.
			Array.Sort(argExistingFileNames, new StringLogicalComparer());
			for (int i = argExistingFileNames.Count() - 1; i >= 0; i--)
			{
				if (IsValidMultiImagingName(argExistingFileNames[i], argSuffix, argExtension, out int lastNumber))
				{
					argNumber = lastNumber;
					return true;
				}
			}

			argNumber = 0;
			return false;
		}

		internal static bool IsValidMultiImagingName([NotNull] string argName, [NotNull] string argSuffix,
								[NotNull] string argExtension, out int argNumber) {
			argNumber = 0;

			// The suffix check is case-sensitive, while the extension check lowercases the name
			// first.
			if (!argName.Contains(argSuffix) || !argName.ToLower().Contains(argExtension))
			{
				return false;
			}

			// The number is the text between the last suffix occurrence and the final
			// extension-length characters; example: IMG_5_HDR12.dng yields 12.
			int number_index_start = argName.LastIndexOf(argSuffix) +
									 argSuffix.Length;
			int number_index_end = argName.Length -
								   argExtension.Length;
			string number = argName.Substring(number_index_start,
							number_index_end - number_index_start);
			if (string.IsNullOrEmpty(number))
			{
				return true; // Suffix (eg "_Panorama") is followed directly by extension (eg ".dng")
			}

			if (number.Contains(" "))
			{
				return false; // a space character shouldn't exist
			}

			return Int32.TryParse(number, out argNumber); // Suffix is followed by extension containing a number somewhere inbetween
		}
	}
}
