using System.Linq;
using ALLATO.Common;

namespace ALLATO.Core.ColorCorrections
{
	/// <summary>
	/// Saturation and value for any hue, from a table of hues round the colour circle: between two
	/// table hues both are interpolated linearly; past the last hue the circle wraps to the first.
	/// </summary>
	public sealed class DefaultSaturationAndValueLookup : ISaturationAndValueLookup
	{
		private readonly ColorHSV[] m_table;

		public DefaultSaturationAndValueLookup(ColorHSV[] argTable)
		{
			m_table = argTable.OrderBy(c => c.H).ToArray();
		}

		public ColorHSV GetHSV(float argHue)
		{
			float hue = ((argHue % 360f) + 360f) % 360f;
			int upperIndex = System.Array.FindIndex(m_table, c => c.H >= hue);
			if (upperIndex < 0)
			{
				upperIndex = 0;
			}
			ColorHSV upper = m_table[upperIndex];
			ColorHSV lower = m_table[(upperIndex + m_table.Length - 1) % m_table.Length];

			float span = ((upper.H - lower.H) + 360f) % 360f;
			if (span == 0f)
			{
				return new ColorHSV(hue, upper.S, upper.V);
			}
			float t = (((hue - lower.H) + 360f) % 360f) / span;
			return new ColorHSV(hue, lower.S + (upper.S - lower.S) * t, lower.V + (upper.V - lower.V) * t);
		}
	}
}
