using ALLATO.Core.UndoSupport;
using System;
using System.Drawing;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	/// <summary>
	/// Represents an help class that make sure undo/redo does not continue after the geometry is changed
	/// </summary>
	public abstract class GeometryAwareAction : UndoableAction
	{
		private readonly ICoreImage img;
		private readonly Size? sizeOriginal;

		/// <summary>
		/// Initializes a new instance of the <see cref="GeometryAwareAction"/> class.
		/// </summary>
		public GeometryAwareAction(ICoreImage argImg)
		{
			img = argImg;
			// ReSharper disable once PossibleNullReferenceException
			sizeOriginal = argImg?.ImageDimensions;
			// A fresh Size is built so the comparison later uses the dimensions as they were at
			// creation.
			sizeOriginal = sizeOriginal.HasValue ? new Size(argImg.ImageDimensions.Width, argImg.ImageDimensions.Height) : (Size?)null; // clone the size, since we get probably get a reference from the db entity
		}

		/// <summary>
		/// determines if the image rotation was changed or if the image is disposed (probebly after some action that closed the current image)
		/// </summary>
		/// <returns></returns>
		public bool IsDimensionChanged()
		{
			try
			{
				// Without an image or size there is nothing to compare, so the action stays
				// usable.
				if (img == null || !sizeOriginal.HasValue)
				{
					return false;
				}

				if (img.IsDisposed || img.IsDisposing)
				{
					return true;
				}

				if (img.ImageDimensions.Width != sizeOriginal.Value.Width || img.ImageDimensions.Height != sizeOriginal.Value.Height)
				{
					return true;
				}

				return false;
			}
			catch (Exception)
			{
				return true;
			}
		}
	}
}
