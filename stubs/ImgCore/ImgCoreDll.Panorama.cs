// Stand-in for the native image engine's panorama stitch (see ImgCoreDll.cs). The engine finds the
// overlap of the images and warps them onto one projection; this stand-in does neither: it places
// the images' own pixels side by side, left to right in the order given, top-aligned, scaled down
// as a whole to fit the largest size asked for, and writes them as a TIFF-structured file (a DNG is
// one), whatever the file's extension.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace ImgCore
{
	public static partial class ImgCoreDll
	{
		/// <summary>
		/// A size of 0 or less sets no limit. The status callback hears the progress after each
		/// image placed and may abort.
		/// </summary>
		public static IC_Result IC_PanoramaProcessToFile(ImageCoreImageHandle[] argImages, int argMaxWidth, int argMaxHeight, string argFileName, ICPStatusCallback argCallback)
		{
			var images = argImages.Select(i => Get<ImageFile>(i)).ToArray();
			if (images.Length == 0 || images.Contains(null))
				return IC_Result.resMissingSource;
			int width = images.Sum(i => i.Width);
			int height = images.Max(i => i.Height);
			double scale = Math.Min(1.0, Math.Min(argMaxWidth > 0 ? (double)argMaxWidth / width : 1.0, argMaxHeight > 0 ? (double)argMaxHeight / height : 1.0));
			try
			{
				using (var panorama = new Bitmap(Math.Max(1, (int)(width * scale)), Math.Max(1, (int)(height * scale))))
				{
					using (var graphics = Graphics.FromImage(panorama))
					{
						int left = 0;
						for (int i = 0; i < images.Length; i++)
						{
							using (var stream = new MemoryStream(images[i].Bytes ?? File.ReadAllBytes(images[i].Path)))
							using (var image = Image.FromStream(stream))
								graphics.DrawImage(image, (int)(left * scale), 0, (int)(image.Width * scale), (int)(image.Height * scale));
							left += images[i].Width;

							var returnValue = IC_CallbackReturnValue.cbrvNULL;
							argCallback?.Invoke(IC_CallbackType.cbtProgress, (i + 1) * 100 / images.Length, ref returnValue, IntPtr.Zero);
							if (returnValue == IC_CallbackReturnValue.cbrvAbort)
								return IC_Result.resAborted;
						}
					}
					panorama.Save(argFileName, ImageFormat.Tiff);
				}
			}
			catch (Exception)
			{
				return IC_Result.resWriteFailed;
			}
			return IC_Result.resOK;
		}
	}
}
