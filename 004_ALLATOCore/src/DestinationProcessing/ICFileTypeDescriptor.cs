/*
 * Maps each supported output file type to a descriptor that builds a short readable description
 * from a FileDestination's values, such as the JPEG quality or the TIFF compression. Lookups go
 * through a dictionary built on first use from the Descriptors table. An unknown type is logged
 * and falls back to the JPEG descriptor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.Resources;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using ImgCore = ALLATO.ImageCoreWrapper.ImgCore;

namespace ALLATO.Core.DestinationProcessing
{
	public class ICFileTypeDescriptor
	{
		private Func<FileDestination, string> m_outputDescription;

		/// <summary>
		/// Each type must appear only once, because ToDictionary throws on a duplicate key at the
		/// first lookup.
		/// </summary>
		public static readonly ICFileTypeDescriptor[] Descriptors =
		{
			new ICFileTypeDescriptor { Type = ImgCore.IC_FileType.DNG,			m_outputDescription = _ => "DNG" },
			new ICFileTypeDescriptor
			{
				Type = ImgCore.IC_FileType.JPEG,
				m_outputDescription = d => "JPEG " + I18N.AT_QUALITY + " " + d.JpegQuality
			},
			new ICFileTypeDescriptor { Type = ImgCore.IC_FileType.PNG,			m_outputDescription = _ => "PNG" },
			new ICFileTypeDescriptor { Type = ImgCore.IC_FileType.PSD,			m_outputDescription = _ => "PSD" },
			new ICFileTypeDescriptor { Type = ImgCore.IC_FileType.PSB,			m_outputDescription = _ => "PSB" },
			new ICFileTypeDescriptor
			{
				Type = ImgCore.IC_FileType.TIFF,
				m_outputDescription = d =>
				{
					string output = "TIFF";
					// Only LZW and Zip add a suffix, so "TIFF @ LZW" or plain "TIFF" for any other
					// method. A JPEG at quality 90 reads "JPEG ", then the localized quality word,
					// then " 90".
					switch (d.TiffCompression)
					{
						case TiffCompressionMethod.LZW:
							output += " @ LZW";
							break;
						case TiffCompressionMethod.Zip:
							output += " @ Zip";
							break;
					}
					return output;
				}
			}
		};

		private static readonly Lazy<Dictionary<ImgCore.IC_FileType, ICFileTypeDescriptor>> s_fileTypeDescriptorsByIcFileType =
			new Lazy<Dictionary<ImgCore.IC_FileType, ICFileTypeDescriptor>>(() => Descriptors.ToDictionary(v => v.Type));

		/// <summary>
		/// The private constructor means instances come only from the Descriptors table.
		/// </summary>
		private ICFileTypeDescriptor()
		{
		}

		public static ICFileTypeDescriptor GetDescriptor(ImgCore.IC_FileType type)
		{
			if (s_fileTypeDescriptorsByIcFileType.Value.TryGetValue(type, out ICFileTypeDescriptor value))
			{
				return value;
			}

			Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ImageCore, "Error - unknown IC_FileType: " + type + " - falling back to jpeg");
			return s_fileTypeDescriptorsByIcFileType.Value[ImgCore.IC_FileType.JPEG];
		}

		private ImgCore.IC_FileType Type { get; set; }

		public string GetFileOutputDescription(FileDestination argDest)
		{
			return m_outputDescription(argDest);
		}
	}
}
