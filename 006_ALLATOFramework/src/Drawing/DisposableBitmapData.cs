/*
 * Ties Bitmap.LockBits to the lifetime of an IDisposable. The constructor locks the given area and
 * the properties read from the resulting BitmapData. Dispose unlocks it on the same bitmap. If the
 * object is finalized without being disposed, the finalizer logs that before unlocking.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ALLATO.Framework.Drawing
{
    /// <summary>
    /// http://stackoverflow.com/a/22172875/
    /// </summary>
    public class DisposableBitmapData : IDisposable
    {
        #region Private Fields

        private readonly Bitmap m_bitmap;
        private readonly BitmapData m_bitmapData;

        #endregion

        #region Public Properties

        public int Width
        {
            get
            {
                return m_bitmapData.Width;
            }
        }

        public int Height
        {
            get
            {
                return m_bitmapData.Height;
            }
        }

        public int Stride
        {
            get
            {
                return m_bitmapData.Stride;
            }
        }

        /// <summary>
        /// Scan0 points at the first locked row. Each following row starts Stride bytes later, and
        /// Stride can exceed Width times the bytes per pixel.
        /// </summary>
        public IntPtr Scan0
        {
            get
            {
                return m_bitmapData.Scan0;
            }
        }

        #endregion

        #region Constructor

        public DisposableBitmapData(Bitmap argBitmap, Rectangle argRect, ImageLockMode argFlags, PixelFormat argFormat)
        {
            m_bitmap = argBitmap;
            m_bitmapData = argBitmap.LockBits(argRect, argFlags, argFormat);
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DisposableBitmapData()
        {
            // If LockBits throws in the constructor, the finalizer still runs on the half-built
            // object. m_bitmapData is then null, so there is nothing to unlock.
            if (m_bitmapData == null)
            {
                return;
            }
            Log.LogLineAndDebugFail("DisposableBitmapData was finalized because you didn't dispose it - you should always dispose it yourself");
            Dispose(false);
        }

        public void Dispose(bool argDisposing)
        {
            m_bitmap.UnlockBits(m_bitmapData);
        }

        #endregion
    }
}
