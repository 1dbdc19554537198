/*
 * Holds per-channel histogram counts for L, R, G and B, together with each channel's largest count
 * and the largest across all four, all computed once at construction. Native histogram info is
 * copied into managed arrays through IntPtrToArray, and Empty supplies an instance with
 * zero-length arrays and every maximum at 0.
 */
using System.Runtime.InteropServices;
using System.Linq;
using GARTARO.ResharperAnnotations;
using System;

namespace ALLATO.Common.ImageCore
{
	public class HistogramData
	{
		[NotNull] public readonly int[] L;
		[NotNull] public readonly int[] R;
		[NotNull] public readonly int[] G;
		[NotNull] public readonly int[] B;

		public readonly int MaxValueL;
		public readonly int MaxValueR;
		public readonly int MaxValueG;
		public readonly int MaxValueB;
		public readonly int MaxValueLrgb;

		/// <summary>
		/// The arrays are stored as given, not copied, and an empty channel yields a maximum of 0;
		/// with L peaking at 120 and R at 300, MaxValueLrgb is 300.
		/// </summary>
		public HistogramData([NotNull] int[] argL, [NotNull] int[] argR, [NotNull] int[] argG, [NotNull] int[] argB)
		{
			L = argL;
			R = argR;
			G = argG;
			B = argB;

			MaxValueL = L.Any() ? L.Max() : 0;
			MaxValueR = R.Any() ? R.Max() : 0;
			MaxValueG = G.Any() ? G.Max() : 0;
			MaxValueB = B.Any() ? B.Max() : 0;

			MaxValueLrgb = Math.Max(MaxValueL, Math.Max(MaxValueR, Math.Max(MaxValueG, MaxValueB)));
		}

		public HistogramData(ImgCore.IC_HistogramInfo argInfo)
			: this(IntPtrToArray(argInfo.histogramL, argInfo.width),
				   IntPtrToArray(argInfo.histogramR, argInfo.width),
				   IntPtrToArray(argInfo.histogramG, argInfo.width),
				   IntPtrToArray(argInfo.histogramB, argInfo.width))
		{
		}

		[NotNull]
		readonly static public HistogramData Empty = new HistogramData();
		private HistogramData() : this(new int[0], new int[0], new int[0], new int[0])
		{
		}

		[NotNull]
		private static int[] IntPtrToArray(IntPtr argP, int argLength)
		{
			var res = new int[argLength];

			if (argLength > 0)
				Marshal.Copy(argP, res, 0, argLength);

			return res;
		}
	}
}
