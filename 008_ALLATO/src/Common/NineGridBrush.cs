/*
 * Draws an image stretched into any rectangle while its border bands keep their size. The
 * constructor cuts the source image into nine pieces by the padding once, and each FillRectangle
 * cuts the target rectangle the same way and draws source piece i into target piece i.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ALLATO.Common
{
	public class NineGridBrush
	{
		private Image image;
		private Rectangle[] rects;
		private Padding padding;

		public NineGridBrush(Image image, Padding padding)
		{
			this.image = image;
			this.padding = padding;

			rects = GetRectangles(
				new Rectangle(0, 0, image.Width, image.Height),
				padding.Left, padding.Top, padding.Right, padding.Bottom);
		}

		public void FillRectangle(Graphics graphics, Rectangle rect)
		{
			Rectangle[] dstRects = GetRectangles(rect, padding.Left, padding.Top, padding.Right, padding.Bottom);

			for (int i = 0; i < dstRects.Length; i++)
				graphics.DrawImage(
					this.image, dstRects[i], rects[i],
					GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Pieces come in row order, top-left to bottom-right, and both callers rely on that shared
		/// order to pair them. Corners keep the padding size, edge bands stretch along one axis and
		/// the middle stretches along both. For a 100x50 target with padding 10 all round, the
		/// middle is 80x30 at (10,10) and the top-right corner starts at x 90.
		/// </summary>
		private static Rectangle[] GetRectangles(Rectangle rect, int left, int top, int right, int bottom)
		{
			int w = rect.Width - (left + right);
			int h = rect.Height - (top + bottom);

			return new Rectangle[] {
				new Rectangle(rect.X, rect.Y, left, top),
				new Rectangle(rect.X + left, rect.Y, w, top),
				new Rectangle(rect.X + rect.Width - right, rect.Y, right, top),

				new Rectangle(rect.X, rect.Y + top, left, h),
				new Rectangle(rect.X + left, rect.Y + top, w, h),
				new Rectangle(rect.X + rect.Width - right, rect.Y + top, right, h),

				new Rectangle(rect.X, rect.Y + rect.Height - bottom, left, bottom),
				new Rectangle(rect.X + left, rect.Y + rect.Height - bottom, w, bottom),
				new Rectangle(rect.X + rect.Width - right, rect.Y + rect.Height - bottom, right, bottom),
			};
		}
	}
}
