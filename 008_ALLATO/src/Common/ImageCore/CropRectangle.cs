namespace ALLATO.Common.ImageCore
{
    #region Using
    using System;
    using System.Drawing;

    #endregion

    /// <summary>
    /// Crop rectangle for a given image.
    /// </summary>
    /// <remarks>
    /// Cached crop rectangles are always empty. (Meaning, no cropping applied.)
    /// </remarks>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct CropRectangle
    {
        #region Fields

        /// <summary>
        /// Zero width and height, so IsEmpty is true and the crop means "no cropping".
        /// </summary>
        public static readonly CropRectangle Empty = new CropRectangle(0.0f, 0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Sequential layout with Pack = 1 keeps the four floats contiguous. Field order is part of
        /// the binary layout, so do not reorder these fields.
        /// </summary>
        private float centerX;
        private float centerY;
        private float height;
        private float width;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CropRectangle"/> structure.
        /// </summary>
        /// <param name="centerX">X coordinate normalized to fullres image size.</param>
        /// <param name="centerY">Y coordinate normalized to fullres image size.</param>
        /// <param name="width">Width of cropping normalized to fullres image size.</param>
        /// <param name="height">Height of cropping normalized to fullres image size.</param>
        public CropRectangle(float centerX, float centerY, float width, float height)
        {
            this.centerX = centerX;
            this.centerY = centerY;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CropRectangle"/> structure.
        /// </summary>
        /// <param name="center"> Center position normalized to fullres image size. </param>
        /// <param name="size"> Rectangle size. normalized to fullres image size. </param>
        public CropRectangle(PointF center, SizeF size)
            : this(center.X, center.Y, size.Width, size.Height)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Determines whether the current <see cref="CropRectangle"/> represent an empty crop rectangle.
        /// Guids will round the rect if it is &lt; 1 anyway, treating it as a fully displayed image.
        /// </summary>
        public bool IsEmpty
        {
            // A width or height at or below 1 counts as empty. That covers Empty (all zeros) and a
            // full-image crop of 1 x 1 in normalised units.
            get { return this.width <= 1f || this.height <= 1f; }
        }

        /// <summary>
        /// Determines whether the current <see cref="CropRectangle"/> represent a crop rectangle whose
        /// centre, width and height are not <see cref="float.NaN"/>.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // NaN must be tested explicitly, because NaN compares unequal to everything,
                // itself included.
                return !float.IsNaN(this.centerX) && !float.IsNaN(this.centerY) && !float.IsNaN(this.height) && !float.IsNaN(this.width);
            }
        }

        /// <summary>
        /// Getter and setter for X coordinate of centre of the rectangle.
        /// </summary>
        public float CenterX
        {
            get
            {
                return this.centerX;
            }

            set
            {
                this.centerX = value;
            }
        }

        /// <summary>
        /// Getter and setter for Y coordinate of centre of the rectangle.
        /// </summary>
        public float CenterY
        {
            get
            {
                return this.centerY;
            }

            set
            {
                this.centerY = value;
            }
        }

        /// <summary>
        /// Getter and setter for width of the crop rectangle.
        /// </summary>
        public float Width
        {
            get
            {
                return this.width;
            }

            set
            {
                this.width = value;
            }
        }

        /// <summary>
        /// Getter and setter for height of the crop rectangle.
        /// </summary>
        public float Height
        {
            get
            {
                return this.height;
            }

            set
            {
                this.height = value;
            }
        }

        /// <summary>
        /// Getter and setter for center of the crop rectangle.
        /// </summary>
        public PointF Center
        {
            get
            {
                return new PointF(this.centerX, this.centerY);
            }

            set
            {
                this.CenterX = value.X;
                this.CenterY = value.Y;
            }
        }

        /// <summary>
        /// Getter and setter for size of the crop rectangle.
        /// </summary>
        public SizeF Size
        {
            get
            {
                return new SizeF(this.width, this.height);
            }

            set
            {
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }

        /// <summary>
        /// Getter for left coordinate of the crop rectangle.
        /// </summary>
        public float Left
        {
            get
            {
                // Left, Top, Right and Bottom are derived from centre and size. For example,
                // centre 0.5 with width 0.4 gives Left 0.3 and Right 0.7.
                return this.CenterX - (this.Width / 2);
            }
        }

        /// <summary>
        /// Getter for top coordinate of the crop rectangle.
        /// </summary>
        public float Top
        {
            get
            {
                return this.CenterY - (this.Height / 2);
            }
        }

        /// <summary>
        /// Getter for right coordinate of the crop rectangle.
        /// </summary>
        public float Right
        {
            get
            {
                return this.CenterX + (this.Width / 2);
            }
        }

        /// <summary>
        /// Getter for bottom coordinate of the crop rectangle.
        /// </summary>
        public float Bottom
        {
            get
            {
                return this.CenterY + (this.Height / 2);
            }
        }

        #endregion

        #region Operators

        public static bool operator ==(CropRectangle left, CropRectangle right)
        {
            // Exact float comparison. Values that differ only by rounding count as different
            // rectangles.
            return left.CenterX == right.CenterX && left.CenterY == right.CenterY && left.Width == right.Width && left.Height == right.Height;
        }

        public static bool operator !=(CropRectangle left, CropRectangle right)
        {
            return !(left == right);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Tests whether two <see cref="CropRectangle"/> instances have the same width, height, cx, cy.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is CropRectangle && this == (CropRectangle)obj;
        }

        public override int GetHashCode()
        {
            // The cast truncates toward zero, so every coordinate in [0, 1) hashes as 0. For
            // example, 0.25 and 0.75 give the same x term, and normalised crops collide often.
            // This is still consistent with ==.
            uint x = unchecked((uint)this.CenterX);
            uint y = unchecked((uint)this.CenterY);
            uint w = unchecked((uint)this.Width);
            uint h = unchecked((uint)this.Height);
            // Each component is rotated by a different amount before XOR, so equal values in
            // different fields do not cancel each other out.
            uint result = x ^ ((y << 13) | (y >> 19)) ^ ((w << 26) | (w >> 6)) ^ ((h << 7) | (h >> 25));
            return unchecked((int)result);
        }

        /// <summary>
        /// Returns the string representation of this <see cref="CropRectangle"/> structure.
        /// </summary>
        public override string ToString()
        {
            // "R" is round-trip formatting, so the printed floats parse back to the exact same
            // values.
            return string.Format("(X:{0:R}; Y:{1:R}; Width:{2:R}; Height:{3:R})", this.centerX, this.centerY, this.width, this.height);
        }

        #endregion

        #region Crop Rectangle Helpers

        /// <summary>
        /// Converts the specified <see cref="RectangleF"/> structure to a <see cref="CropRectangle"/> object.
        /// </summary>
        /// <param name="rc"><see cref="RectangleF"/> structure to convert.</param>
        /// <returns>The <see cref="CropRectangle"/> this method converts to.</returns>
        /// <remarks>
        ///     The result is expressed in ratio:
        ///         cx = left + width/2
        ///         cy = top + heigt/2
        ///     For more details check <see cref="CropRectangle"/> type definition remarks.
        /// </remarks>
        public static CropRectangle FromRectangle(RectangleF rc)
        {
            // Converts a top-left rectangle to centre form. For example, X 0.2 and Width 0.4 give
            // a centre X of 0.4.
            return new CropRectangle((rc.X + (rc.Width / 2)), (rc.Y + (rc.Height / 2)), rc.Width, rc.Height);
        }

        /// <summary>
        /// Converts a given <see cref="RectangleF"/> to <see cref="CropRectangle"/>.
        /// </summary>
        /// <param name="location">Rectangle location</param>
        /// <param name="size">Rectangle size.</param>
        /// <returns><see cref="CropRectangle"/> object.</returns>
        public static CropRectangle FromRectangle(PointF location, SizeF size)
        {
            return new CropRectangle((location.X + (size.Width / 2)), (location.Y + (size.Height / 2)), size.Width, size.Height);
        }

        /// <summary>
        /// Converts the specified <see cref="IC_BoxF"/> structure to a <see cref="CropRectangle"/> object.
        /// </summary>
        /// <param name="box"><see cref="IC_BoxF"/> structure to convert.</param>
        /// <returns>The <see cref="CropRectangle"/> this method converts to.</returns>
        /// <remarks>
        ///     <see cref="IC_BoxF"/> structure is expressed in ratio:
        ///         cx = left + width/2
        ///         cy = top + heigt/2
        ///     For more details check <see cref="CropRectangle"/> type definition remarks.
        /// </remarks>
        public static CropRectangle FromIC_BoxF(ImgCore.IC_BoxF box)
        {
            return new CropRectangle(box.cx, box.cy, box.width, box.height);
        }

        /// <summary>
        /// Converts this <see cref="CropRectangle"/> structure to a <see cref="IC_BoxF"/> structure.
        /// </summary>
        /// <returns>The <see cref="IC_BoxF"/> structure this method converts to.</returns>
        public ImgCore.IC_BoxF ToIC_BoxF()
        {
            // Every field of the box is assigned before it is returned. Definite assignment
            // requires this for a struct declared without new.
            ImgCore.IC_BoxF box;
            box.cx = this.CenterX;
            box.cy = this.CenterY;
            box.width = this.Width;
            box.height = this.Height;
            return box;
        }
        #endregion      

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="box"><see cref="IC_BoxF"/> structure.</param>
        public static void PrintIC_BoxF(ImgCore.IC_BoxF box)
        {
        }
    }
}
