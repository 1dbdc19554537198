/*
 * Wraps a native Windows cursor handle so that it is released through SafeHandle and can be handed
 * to WinForms as a Cursor. A cursor is built either from a Bitmap or from .cur data. For a Bitmap,
 * the pixels are copied into a 32-bit DIB section that is passed to CreateIconIndirect. For .cur
 * data, LoadCursorFromFile loads it, and byte arrays and streams are first written to a temporary
 * file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

namespace ALLATO.Common
{
  public sealed class ColorCursor : SafeHandleZeroOrMinusOneIsInvalid
  {
    private Cursor cursor;
    /// <summary>
    /// Only the Bitmap constructor fills this. For cursors loaded from a file it stays zeroed, so
    /// ReleaseHandle deletes no bitmaps for them.
    /// </summary>
    private ICONINFO iconInfo;

    #region Dll Imports and structures
    [DllImport("user32", EntryPoint = "CreateIconIndirect")]
    private static extern IntPtr CreateIconIndirect(ref ICONINFO iconinfo);

    [DllImport("user32", EntryPoint = "LoadCursorFromFile")]
    private static extern IntPtr LoadCursorFromFile(string fileName);

    [DllImport("user32", EntryPoint = "DestroyCursor")]
    private static extern uint DestroyCursor(IntPtr handle);

    [DllImport("user32", EntryPoint = "DestroyIcon")]
    private static extern uint DestroyIcon(IntPtr handle);

    [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
    public static extern bool DeleteObject(IntPtr hObject);

    [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
    public static extern bool RtlMoveMemory(IntPtr dest, IntPtr source, int dwcount);

    [DllImport("gdi32.dll", EntryPoint = "CreateDIBSection")]
    public static extern IntPtr CreateDIBSection(
      IntPtr hdc, [In][MarshalAs(UnmanagedType.LPStruct)] BITMAPINFO pbmi,
      uint iUsage, out IntPtr ppvBits, IntPtr hSection, uint dwOffset);

    /// <summary>
    /// This is a class so it can be marshalled by reference as LPStruct. The header fields are
    /// followed by one int for a colour entry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class BITMAPINFO
    {
      public int biSize;
      public int biWidth;
      public int biHeight;
      public short biPlanes;
      public short biBitCount;
      public int biCompression;
      public int biSizeImage;
      public int biXPelsPerMeter;
      public int biYPelsPerMeter;
      public int biClrUsed;
      public int biClrImportant;
      public int colors;
    }

    [StructLayout(LayoutKind.Sequential)]
#pragma warning disable SA1307 // Accessible fields must begin with upper-case letter
    public struct BITMAPINFOHEADER
    {
      public uint biSize;
      public int biWidth;
      public int biHeight;
      public ushort biPlanes;
      public ushort biBitCount;
      public uint biCompression;
      public uint biSizeImage;
      public int biXPelsPerMeter;
      public int biYPelsPerMeter;
      public uint biClrUsed;
      public uint biClrImportant;

      // ReSharper disable once UnusedMember.Global
      public void Init()
      {
        // Marshal.SizeOf gives 40 for this layout, which is nine 4-byte fields and two 2-byte
        // fields.
        this.biSize = (uint)Marshal.SizeOf<BITMAPINFOHEADER>(this);
      }
    }
#pragma warning restore SA1307 // Accessible fields must begin with upper-case letter

    public struct ICONINFO
    {
      public bool fIcon;
      public uint xHotspot;
      public uint yHotspot;
      public IntPtr hbmMask;
      public IntPtr hbmColor;
    }
    #endregion

    /// <summary>
    /// The hot spot defaults to the bitmap centre, for example (16, 16) for a 32 x 32 bitmap.
    /// Integer division rounds down for odd sizes.
    /// </summary>
    public ColorCursor(Bitmap bmp)
      : this(bmp, new Point(bmp.Width / 2, bmp.Height / 2))
    {
    }


    public ColorCursor(Bitmap bmp, Point hotSpot)
      : base(true)
    {
      // A negative height asks for a top-down DIB, so its rows are in the same order as the
      // Bitmap's scan lines and one flat copy is enough.
      var bi = new BITMAPINFO()
      {
        biSize = Marshal.SizeOf(typeof(BITMAPINFO)),
        biBitCount = 32,
        biPlanes = 1,
        biWidth = bmp.Width,
        biHeight = -bmp.Height
      };

      IntPtr Bits;
      var hbm = CreateDIBSection(IntPtr.Zero, bi, 0, out Bits, IntPtr.Zero, 0);
      // Locking as Format32bppArgb converts any source format to 4 bytes per pixel, so Stride
      // equals Width * 4 and matches the rows of the 32-bit DIB.
      var bmdata = bmp.LockBits(
        new Rectangle(0, 0, bmp.Width, bmp.Height),
        ImageLockMode.ReadOnly,
        PixelFormat.Format32bppArgb);

      RtlMoveMemory(Bits, bmdata.Scan0, bmp.Height * bmdata.Stride);
      bmp.UnlockBits(bmdata);

      // With fIcon set to false, CreateIconIndirect builds a cursor that uses the hot spot. The
      // same DIB is given as both the mask bitmap and the colour bitmap.
      this.iconInfo = new ICONINFO()
      {
        fIcon = false,
        xHotspot = (uint)hotSpot.X,
        yHotspot = (uint)hotSpot.Y,
        hbmMask = hbm,
        hbmColor = hbm
      };

      this.SetHandle(CreateIconIndirect(ref this.iconInfo));
    }


    public static ColorCursor FromEmbeddedCursorResource(Type type, string resource)
    {
      return FromStream(type.Module.Assembly.GetManifestResourceStream(type, resource));
    }


    public static ColorCursor FromStream(Stream stream)
    {
      // Reads the whole stream from its current position. The length is cast to int, so the data
      // must fit in one array.
      return new ColorCursor(new BinaryReader(stream).ReadBytes((int)stream.Length));
    }


    public ColorCursor(string fileName)
      : this(LoadCursorFromFile(fileName))
    {
    }


    private ColorCursor(byte[] bytes)
      : this(LoadCursor(bytes))
    {
    }


    private ColorCursor(IntPtr handle)
      : base(true)
    {
      this.SetHandle(handle);
    }


    protected override bool ReleaseHandle()
    {
      if (this.IsInvalid)
        return false;

      // The bitmaps given to CreateIconIndirect are freed before the icon handle itself is
      // destroyed.
      if (this.iconInfo.hbmMask != IntPtr.Zero)
        // ReSharper disable once InvokeAsExtensionMethod
        DeleteObject(this.iconInfo.hbmMask);
      if (this.iconInfo.hbmColor != IntPtr.Zero)
        // ReSharper disable once InvokeAsExtensionMethod
        DeleteObject(this.iconInfo.hbmColor);

      DestroyIcon(this.handle);

      return true;
    }


    public Cursor ToCursor()
    {
      // The Cursor is created once and reused, so repeated calls and implicit conversions share
      // one Cursor over this handle.
      this.cursor = this.cursor ?? new Cursor(this.handle);
      return this.cursor;
    }


    public static implicit operator Cursor(ColorCursor cc)
    {
      return cc.ToCursor();
    }


    private static IntPtr LoadCursor(byte[] bytes)
    {
      // LoadCursorFromFile only takes a path, so the bytes go to a temporary file, which is
      // deleted once the handle is loaded.
      var fileName = Path.GetTempFileName();
      File.WriteAllBytes(fileName, bytes);
      var result = LoadCursorFromFile(fileName);
      File.Delete(fileName);
      return result;
    }
  }
}
