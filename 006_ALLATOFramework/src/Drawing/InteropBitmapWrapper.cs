/*
 * Creates a shared memory section of Stride × Height bytes and wraps it as a WPF InteropBitmap in
 * Bgra32. It also keeps a pointer into a view of the same section in Data, so bytes written
 * through Data are the bitmap's pixels. Dispose releases the pointer, then the view, then the
 * section.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;

namespace ALLATO.Framework.Drawing
{
    public class InteropBitmapWrapper : IDisposable
    {
        public readonly int Width;
        public readonly int Height;
        /// <summary>
        /// Bytes per row, not pixels; in Bgra32 a row of 100 pixels takes 400 bytes.
        /// </summary>
        public readonly int Stride;
        public readonly int SizeInBytes;
        public readonly IntPtr Data;
        public readonly InteropBitmap Bitmap;
        private readonly MemoryMappedViewAccessor m_view;
        private readonly MemoryMappedFile m_file;
        private bool m_disposed;

        [DllImport("Kernel32.dll", EntryPoint = "RtlZeroMemory")]
        public static extern void ZeroMemory(IntPtr dest, int size);

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);

        public unsafe InteropBitmapWrapper(int argWidth, int argHeight, int argStride)
        {
            Width = argWidth;
            Height = argHeight;
            Stride = argStride;
            // Example: a stride of 400 and a height of 50 give a 20000-byte section.
            SizeInBytes = Stride * Height;

            // The GUID gives each instance its own section name, since CreateNew fails if that
            // name already exists.
            var file = MemoryMappedFile.CreateNew("InteropBitmapWrapper" + Guid.NewGuid().ToString(), SizeInBytes);
            m_file = file;
            Bitmap = Imaging.CreateBitmapSourceFromMemorySection(file.SafeMemoryMappedFileHandle.DangerousGetHandle(), Width, Height, PixelFormats.Bgra32, Stride, 0) as InteropBitmap;
            m_view = file.CreateViewAccessor();

            byte* pointer = null;
            // The pointer stays acquired until Dispose is called, so Data remains valid for
            // direct writes into the shared section.
            m_view.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
            Data = new IntPtr(pointer);
        }

        public void Dispose()
        {
            if (m_disposed)
                return;
            m_disposed = true;
            // The pointer acquired in the constructor is released before its view is disposed.
            m_view.SafeMemoryMappedViewHandle.ReleasePointer();
            m_view.Dispose();
            m_file.Dispose();
        }
    }
}
