using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using GARTARO.WICCODEC.CODEC;

namespace WicHostExample
{
	/// <summary>
	/// Does a WIC host's part for the codec: hands it a file as a stream and asks for what a viewer needs
	/// (capability, frames, size, thumbnail, pixels). Without arguments it makes a raw file of the
	/// vendor's TIFF container kind and a text file, and opens both.
	/// Usage: WicHostExample [file ...]
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				string folder = Path.Combine(Path.GetTempPath(), "wic-host-example");
				Directory.CreateDirectory(folder);
				string raw = Path.Combine(folder, "sample.mos");
				using (var bitmap = new Bitmap(640, 480))
				{
					bitmap.Save(raw, ImageFormat.Tiff);
				}
				string text = Path.Combine(folder, "notes.txt");
				File.WriteAllText(text, "not an image");
				args = new[] { raw, text };
			}

			foreach (string path in args)
			{
				Decode(path);
			}
			return 0;
		}

		/// <summary>
		/// False when the file cannot be opened or the codec refuses it.
		/// </summary>
		private static bool Decode(string path)
		{
			Console.WriteLine(path);
			var decoder = new WICBitmapDecoder();
			FileIStream stream;
			try
			{
				stream = new FileIStream(path);
			}
			catch (IOException e)
			{
				Console.WriteLine("  error: " + e.Message);
				return false;
			}
			using (stream)
			{
				try
				{
					decoder.QueryCapability(stream, out uint capability);
					Console.WriteLine("  capability: " + capability);
				}
				catch (COMException e)
				{
					Console.WriteLine("  refused: " + e.Message);
					return false;
				}

				// WICDecodeOptions and WICRect are embedded interop types of the codec, equivalent to a Windows
				// host's own WIC declarations; this host has none, so it makes their values by reflection.
				Type options = typeof(WICBitmapDecoder).Assembly.GetType("WIC.WICDecodeOptions");
				typeof(WICBitmapDecoder).GetMethod("Initialize").Invoke(decoder, new[] { stream, Enum.ToObject(options, 0) });
				decoder.GetFrameCount(out uint frames);
				decoder.GetFrame(0, out var frame);
				uint width = 0, height = 0;
				frame.GetSize(ref width, ref height);
				Console.WriteLine("  frames: " + frames + ", size: " + width + " x " + height);

				// The thumbnail is handed back as a WIC bitmap, which only the Windows imaging factory makes.
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					frame.GetThumbnail(out var thumbnail);
					Console.WriteLine("  thumbnail: " + (thumbnail != null));
				}
				else
				{
					Console.WriteLine("  thumbnail: needs the Windows imaging factory");
				}

				int rows = Math.Min(16, (int)height);
				object rect = Activator.CreateInstance(typeof(WICBitmapDecoder).Assembly.GetType("WIC.WICRect"));
				rect.GetType().GetField("Width").SetValue(rect, (int)width);
				rect.GetType().GetField("Height").SetValue(rect, rows);
				uint stride = width * 4;
				var pixels = new byte[stride * rows];
				var pinned = GCHandle.Alloc(pixels, GCHandleType.Pinned);
				try
				{
					frame.GetType().GetMethod("CopyPixels").Invoke(frame, new[] { rect, stride, (uint)pixels.Length, pinned.AddrOfPinnedObject() });
				}
				finally
				{
					pinned.Free();
				}
				Console.WriteLine("  copied " + width + " x " + rows + " pixels");
				decoder.Dispose();
				return true;
			}
		}
	}
}
