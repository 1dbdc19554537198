using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using ALLATO.Framework.Drawing;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Windows
{
  /// <summary>
  /// Owns a native cursor built from a 32-bit ARGB bitmap, plus the bitmap it was made from;
  /// releasing the handle frees both.
  /// </summary>
  public sealed class ColorCursor : SafeHandleZeroOrMinusOneIsInvalid
  {
    private System.Windows.Input.Cursor m_wpfCursor;
    private System.Windows.Forms.Cursor m_formsCursor;
    private SafeFileHandle m_wpf_handle;
    private ICONINFO m_iconInfo;

    /// <summary>   
    /// Creates an System.Winodws.Forms.Cursor or a System.Windows.Cursor whose bitmap has per-pixel alpha and would support the alpha.
    /// </summary>
    /// <param name="bmp"> Can only be a 32 bpp ARGB bitmap.</param>
    public ColorCursor([NotNull] Bitmap bmp) : this(bmp, new Point(bmp.Width/2, bmp.Height/2))
    {
    }

    public ColorCursor([NotNull] Bitmap bmp, Point hotSpot) : base(true)
    {
      // Describes a 32-bit uncompressed DIB the same size as the source bitmap, so the pixel copy
      // below can be a single block copy.
      var bitmapInfo = new BITMAPINFO
      {
        biSize = Marshal.SizeOf(typeof(BITMAPINFO)),
        biBitCount = 32,
        biPlanes = 1,
        biWidth = bmp.Width,
        // Specify negative biHeight to flip the bitmap vertically, otherwise
        // gdi32 stipples the icon (tested on Windows Vista).
        biHeight = -bmp.Height
      };
      IntPtr hbmColor = CreateDIBSection(IntPtr.Zero, bitmapInfo, 0, out IntPtr pixels, IntPtr.Zero, 0);
      using (DisposableBitmapData sourceBitmapData = bmp.LockBitsDisposable(new Rectangle(0, 0, bmp.Width, bmp.Height),
                                                 System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
      {
        // Copies height times stride bytes in one block, which fits only because the DIB row is
        // also width times 4 bytes with no padding. Locking as Format32bppArgb keeps the source in
        // that format.
        RtlMoveMemory(pixels, sourceBitmapData.Scan0, bmp.Height * sourceBitmapData.Stride);
      }

      // The same bitmap serves as mask and colour: with a 32-bit colour bitmap the alpha channel
      // drives blending, so no separate mask is created.
      m_iconInfo = new ICONINFO
                   {
                     fIcon = false,
                     xHotspot = (uint)hotSpot.X,
                     yHotspot = (uint)hotSpot.Y,
                     hbmMask = hbmColor,
                     hbmColor = hbmColor
                   };
      // A zero handle from a failed creation leaves this object invalid, and ReleaseHandle then
      // skips cleanup.
      IntPtr handle = CreateIconIndirect(ref m_iconInfo);

      SetHandle(handle);
    }

    protected override bool ReleaseHandle()
    {
      if (IsInvalid)
      {
        return false;
      }

      // Mask and colour are the same handle, so this second delete is made on an already freed
      // object.
      if (m_iconInfo.hbmMask != IntPtr.Zero)
      {
        DeleteObject(m_iconInfo.hbmMask);
      }

      if (m_iconInfo.hbmColor != IntPtr.Zero)
      {
        DeleteObject(m_iconInfo.hbmColor);
      }

      // close the icon handle even if deleting bitmaps failed
      DestroyIcon(handle);
      return true;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class BITMAPINFO
    {
      /// <summary>
      /// Specifies the number of bytes required by the structure.
      /// </summary>
      public int biSize;
      /// <summary>
      /// Specifies the width of the bitmap, in pixels.
      /// </summary>
      public int biWidth;
      /// <summary>
      /// Specifies the height of the bitmap, in pixels. 
      /// </summary>
      public int biHeight;
      /// <summary>
      /// Specifies the number of planes for the target device. This value must be set to 1. 
      /// </summary>
      public short biPlanes;
      /// <summary>
      /// Specifies the number of bits per pixel. 
      /// </summary>
      public short biBitCount;
      /// <summary>
      /// <para>Specifies the type of compression for a compressed bottom-up bitmap 
      /// (top-down DIBs cannot be compressed). This member can be one of the following values.</para>
      /// <para></para>
      /// </summary>
      public int biCompression;
      /// <summary>
      /// Specifies the size, in bytes, of the image. 
      /// </summary>
      public int biSizeImage;
      /// <summary>
      /// Specifies the horizontal resolution, in pixels per meter.
      /// </summary>
      public int biXPelsPerMeter;
      /// <summary>
      /// Specifies the vertical resolution, in pixels per meter.
      /// </summary>
      public int biYPelsPerMeter;
      /// <summary>
      /// Specifies the number of color indices in the color table that are actually used by the bitmap. 
      /// </summary>
      public int biClrUsed;
      /// <summary>
      /// Specifies the number of color indices that are considered important for displaying the bitmap. 
      /// If this value is zero, all colors are important.
      /// </summary>
      public int biClrImportant;
      public int colors;
    }

    /// <summary>   
    /// Contains information about the dimensions and color format of a DIB.
    /// https://msdn.microsoft.com/en-us/library/dd183376(v=vs.85).aspx
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAPINFOHEADER
    {
      /// <summary>
      /// Specifies the number of bytes required by the structure.
      /// </summary>
      public uint biSize;
      /// <summary>
      /// Specifies the width of the bitmap, in pixels.
      /// </summary>
      public int biWidth;
      /// <summary>
      /// Specifies the height of the bitmap, in pixels. 
      /// </summary>
      public int biHeight;
      /// <summary>
      /// Specifies the number of planes for the target device. This value must be set to 1. 
      /// </summary>
      public ushort biPlanes;
      /// <summary>
      /// Specifies the number of bits per pixel. 
      /// </summary>
      public ushort biBitCount;
      /// <summary>
      /// <para>Specifies the type of compression for a compressed bottom-up bitmap 
      /// (top-down DIBs cannot be compressed). This member can be one of the following values.</para>
      /// <para></para>
      /// </summary>
      public uint biCompression;
      /// <summary>
      /// Specifies the size, in bytes, of the image. 
      /// </summary>
      public uint biSizeImage;
      /// <summary>
      /// Specifies the horizontal resolution, in pixels per meter.
      /// </summary>
      public int biXPelsPerMeter;
      /// <summary>
      /// Specifies the vertical resolution, in pixels per meter.
      /// </summary>
      public int biYPelsPerMeter;
      /// <summary>
      /// Specifies the number of color indices in the color table that are actually used by the bitmap. 
      /// </summary>
      public uint biClrUsed;
      /// <summary>
      /// Specifies the number of color indices that are considered important for displaying the bitmap. 
      /// If this value is zero, all colors are important.
      /// </summary>
      public uint biClrImportant;

      public void Init()
      {
        biSize = (uint)Marshal.SizeOf(this);
      }
    }

    //http://msdn.microsoft.com/en-us/library/ms648052(v=VS.85).aspx
    public struct ICONINFO
    {
      /// <summary>
      /// Specifies whether this structure defines an icon or a cursor. 
      /// A value of TRUE specifies an icon; FALSE specifies a cursor.
      /// </summary>
      public bool fIcon;

      /// <summary>
      /// Specifies the x-coordinate of a cursor's hot spot. If this structure defines an icon, this member is ignored. 
      /// </summary>
      public uint xHotspot;

      /// <summary>
      /// Specifies the y-coordinate of the cursor's hot spot. If this structure defines an icon, this member is ignored.
      /// </summary>
      public uint yHotspot;

      /// <summary>
      /// Specifies the icon bitmask bitmap. If this structure defines a black and white icon, 
      /// this bitmask is formatted so that the upper half is the icon AND bitmask and the lower half is the icon XOR bitmask. 
      /// Under this condition, the height should be an even multiple of two. If this structure defines a color icon, 
      /// this mask only defines the AND bitmask of the icon.
      /// </summary>
      public nint hbmMask;

      /// <summary>
      /// Handle to the icon color bitmap. This member can be optional if this structure defines a black and white icon. 
      /// The AND bitmask of hbmMask is applied with the SRCAND flag to the destination; 
      /// subsequently, the color bitmap is applied (using XOR) to the destination by using the SRCINVERT flag.
      /// </summary>
      public nint hbmColor;
    }

    [DllImport("user32")]
    static extern nint CreateIconIndirect(ref ICONINFO iconinfo);

    [DllImport("user32")]
    static extern nint LoadCursorFromFile(string fileName);

    [DllImport("user32")]
    static extern uint DestroyCursor(nint handle);

    [DllImport("user32")]
    static extern uint DestroyIcon(nint handle);

    /// <summary>   
    ///  RtlMoveMemory 
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = false)]
    public static extern bool RtlMoveMemory(nint dest, nint source, int dwcount);

    [DllImport("gdi32.dll")]
    public static extern nint CreateDIBSection(nint hdc, [In, MarshalAs(UnmanagedType.LPStruct)] BITMAPINFO pbmi, uint iUsage, out nint ppvBits, nint hSection, uint dwOffset);

    [DllImport("gdi32.dll")]
    public static extern bool DeleteObject(nint hObject);

    [NotNull] private System.Windows.Forms.Cursor ToFormsCursor()
    {
      // Created once and reused, so every conversion returns the same cursor over the same native
      // handle.
      return m_formsCursor = m_formsCursor ?? new System.Windows.Forms.Cursor(handle);
    }

    [NotNull]
    private System.Windows.Input.Cursor ToWpfCursor()
    {
      if (m_wpfCursor == null)
      {
        // The wrapper does not own the handle; this object stays responsible for destroying it, so
        // it must outlive any cursor handed out.
        m_wpf_handle = new SafeFileHandle(handle, false);
        m_wpfCursor = System.Windows.Interop.CursorInteropHelper.Create(m_wpf_handle);
      }

      return m_wpfCursor;
    }

    /// <summary>
    /// The returned cursor is valid only while this object has not released its handle.
    /// </summary>
    public static implicit operator System.Windows.Forms.Cursor(ColorCursor argColorCursor)
    {
      return argColorCursor.ToFormsCursor();
    }

    public static implicit operator System.Windows.Input.Cursor(ColorCursor argColorCursor)
    {
      return argColorCursor.ToWpfCursor();
    }
  }
}
