/*
 * Wraps a native gradation curve: the handle is created on construction, filled by SetCurve from
 * PointF or WPF point lists, and then evaluated at any x through GetValue. Both SetCurve overloads
 * pack a point list the same way, with the first point as start, the last as end, and the ones
 * between placed into a fixed 16-slot array.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.ConstrainedExecution;
using System.Windows;

namespace ALLATO.Common.ImageCore
{
	public sealed class ImageCoreGradationCurve : IDisposable
	{
		private ImgCore.ImageCoreGradationCurveHandle handle = null;

		/// <summary>
		/// Create a gradation curve with an array of points.
		/// </summary>
		public ImageCoreGradationCurve(PointF[] points) : this()
		{
			// A null array leaves the curve as the native create call set it up.
			if (points != null)
				SetCurve(points);
		}

		public ImageCoreGradationCurve()
		{
			handle = ImgCore.ImgCoreDll.ICGC_Create();

			if (handle.IsInvalid)
			{
				throw new Exception("Could not create NativeGradationCurve");
			}
		}

		public ImgCore.ImageCoreGradationCurveHandle Handle { get { return handle; } }

		public void Clear()
		{
			ImgCore.ImgCoreDll.ICGC_Reset(handle);
		}

		public void SetCurve(PointF[] argPoints)
		{
			var tmp = new ImgCore.IC_GradationCurve();
			tmp.points = new ImgCore.IC_POINTF[16];

			// A null or empty list gives the straight curve from (0,0) to (1,1) with no inner
			// points.
			if (argPoints == null || argPoints.Length == 0)
			{
				tmp.count = 0;
				tmp.StartPoint = new ImgCore.IC_POINTF { x = 0f, y = 0f };
				tmp.EndPoint = new ImgCore.IC_POINTF { x = 1f, y = 1f };
			}
			else
			{
				// For five points, p0 is the start, p4 the end, p1 to p3 fill slots 0 to 2, and
				// count is 3; a single point makes start and end the same with count 0.
				for (int i = 0; i < argPoints.Length - 2; i++)
					tmp.points[i] = argPoints[i + 1].ToIC_POINTF();

				tmp.count = Math.Max(0, argPoints.Length - 2);
				tmp.StartPoint = argPoints[0].ToIC_POINTF();
				tmp.EndPoint = argPoints[argPoints.Length - 1].ToIC_POINTF();
			}

			ImgCore.ImgCoreDll.ICGC_SetCurve(handle, ref tmp);
		}

		public void SetCurve(IReadOnlyList<System.Windows.Point> argPoints)
		{
			var tmp = new ImgCore.IC_GradationCurve();
			tmp.points = new ImgCore.IC_POINTF[16];

			if (argPoints == null || argPoints.Count == 0)
			{
				tmp.count = 0;
				tmp.StartPoint = new ImgCore.IC_POINTF { x = 0f, y = 0f };
				tmp.EndPoint = new ImgCore.IC_POINTF { x = 1f, y = 1f };
			}
			else
			{
				for (int i = 0; i < argPoints.Count - 2; i++)
					tmp.points[i] = argPoints[i + 1].ToIC_POINTF();

				tmp.count = Math.Max(0, argPoints.Count - 2);
				tmp.StartPoint = argPoints[0].ToIC_POINTF();
				tmp.EndPoint = argPoints[argPoints.Count - 1].ToIC_POINTF();
			}

			ImgCore.ImgCoreDll.ICGC_SetCurve(handle, ref tmp);
		}

		public float GetValue(float argX)
		{
			return ImgCore.ImgCoreDll.ICGC_GetValueForX(handle, argX);
		}

		public void Dispose()
		{
			if ((handle != null) && (!handle.IsInvalid))
				handle.Dispose();

			GC.SuppressFinalize(this);
		}
	}
}
