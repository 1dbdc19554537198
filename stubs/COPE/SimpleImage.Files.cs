// Stand-in for SimpleImage of the COPE processing engine library (GARTARO.COPE.Core): opening an image
// file by path, and the files that move with it (the image and its sidecars).
using System;
using System.IO;
using System.Linq;
using ImgCore;

namespace GARTARO.COPE.Core
{
	public partial class SimpleImage
	{
		/// <summary>
		/// Opens the image file at argPath for argEngine. The stand-in reads the file's TIFF container,
		/// or else the size of an image the image engine can handle, whatever the two options ask.
		/// </summary>
		public SimpleImage(string argPath, bool argWithSettings, ProcessingEngine argEngine, bool argReadOnly)
		{
			try
			{
				m_images = ReadTiffImageSizes(File.ReadAllBytes(argPath));
			}
			catch (InvalidDataException) when (ImgCoreDll.ICIF_CanHandle(argPath, out uint _) == IC_Result.resOK)
			{
				using (var image = System.Drawing.Image.FromFile(argPath))
				{
					m_images = new List<System.Drawing.Size> { image.Size };
				}
			}
		}

		/// <summary>
		/// The files that go with the image when it moves from argSourceFile to argDestinationFile: the
		/// image first, then its sidecars (files of the same name with another extension that the image
		/// engine does not open). argNewFiles holds where each goes; without a destination, nulls.
		/// </summary>
		public void GetFileMoveInfo(string argSourceFile, string argDestinationFile, out string[] argFiles, out string[] argNewFiles)
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(argSourceFile));
			string name = Path.GetFileNameWithoutExtension(argSourceFile);
			string extension = Path.GetExtension(argSourceFile);
			var sidecars = Directory.GetFiles(folder, name + ".*")
				.Where(f => Path.GetFileNameWithoutExtension(f) == name
					&& !string.Equals(Path.GetExtension(f), extension, StringComparison.OrdinalIgnoreCase)
					&& ImgCoreDll.ICIF_CanHandle(f, out uint _) != IC_Result.resOK)
				.OrderBy(f => f, StringComparer.Ordinal);
			argFiles = new[] { Path.GetFullPath(argSourceFile) }.Concat(sidecars).ToArray();
			if (string.IsNullOrWhiteSpace(argDestinationFile))
			{
				argNewFiles = new string[argFiles.Length];
				return;
			}
			string newFolder = Path.GetDirectoryName(Path.GetFullPath(argDestinationFile));
			string newName = Path.GetFileNameWithoutExtension(argDestinationFile);
			argNewFiles = argFiles.Select((f, i) => i == 0 ? Path.GetFullPath(argDestinationFile) : Path.Combine(newFolder, newName + Path.GetExtension(f))).ToArray();
		}
	}
}
