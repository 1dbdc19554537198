/*
 * Immutable ruler stored as a start point plus an offset vector, so the end point and pixel length
 * are derived. The New methods return changed copies.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.CaptureResolutionRuler {
	public class Ruler {
		private readonly System.Windows.Vector m_vector;
		public readonly System.Windows.Point StartPoint;

		public System.Windows.Point EndPoint {
			get { return StartPoint + m_vector; }
		}

		public double Length => m_vector.Length;

		public Ruler(System.Windows.Point argStart, System.Windows.Point argEndPoint) {
			StartPoint = argStart;
			m_vector = argEndPoint - argStart;
		}

		[NotNull]
		public Ruler NewStartPoint(System.Windows.Point argPoint) {
			return new Ruler(argPoint, EndPoint);
		}

		[NotNull]
		public Ruler NewEndPoint(System.Windows.Point argPoint) {
			return new Ruler(StartPoint, argPoint);
		}
	}
}
