/*
 * Holds an immutable hue, saturation and value colour, plus formatting and value equality. Hue is
 * wrapped by 360 and saturation and value are kept between 0 and 1.
 */
using System;
using System.Windows;


namespace ALLATO.Common
{
  [Serializable]
  public struct ColorHSV
  {
    private readonly float h;
    private readonly float s;
    private readonly float v;


    public ColorHSV(float h, float s, float v)
    {
      // Values just outside 0..1 are first nudged inward by this offset, and anything still
      // outside is clamped. For example, s = 1.00005 becomes 0.99995, while s = 1.5 becomes 1. Hue
      // then wraps, so -30 gives 330 and 370 gives 10.
      const float offset = 0.0001f;

      if (s < 0) s += offset;
      if (v < 0) v += offset;

      if (s > 1) s -= offset;
      if (v > 1) v -= offset;

      if (s < 0 || s > 1)
        s = s < 0 ? 0 : 1;
      if (v < 0 || v > 1)
        v = v < 0 ? 0 : 1;

      // normalize hue
      this.h = (h + 360) % 360;

      this.s = s;
      this.v = v;
    }


    public float H { get { return this.h; } }
    public float S { get { return this.s; } }
    public float V { get { return this.v; } }

    #region output

    public override string ToString()
    {
      return ToString(string.Empty, null);
    }

    public string ToString(string format)
    {
      return ToString(format, null);
    }

    public string ToString(IFormatProvider formatProvider)
    {
      return ToString(string.Empty, formatProvider);
    }

    public string ToString(string format, IFormatProvider formatProvider)
    {
      // Each component is formatted with the same format and provider, giving text such as (120,
      // 0.5, 1).
      return string.Format(formatProvider, "({0}, {1}, {2})", H.ToString(format, formatProvider),
                  S.ToString(format, formatProvider), V.ToString(format, formatProvider));
    }

    #endregion

    #region Equality

    public override int GetHashCode()
    {
      // XORs the three component hashes, which is consistent with Equals comparing all three
      // exactly.
      return h.GetHashCode() ^ s.GetHashCode() ^ v.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      if (!(obj is ColorHSV))
        return false;

      return Equals((ColorHSV)obj);
    }

    public bool Equals(ColorHSV rhs)
    {
      return
        this.h == rhs.h &&
        this.s == rhs.s &&
        this.v == rhs.v;
    }

    public static bool operator ==(ColorHSV lhs, ColorHSV rhs)
    {
      return lhs.Equals(rhs);
    }

    public static bool operator !=(ColorHSV lhs, ColorHSV rhs)
    {
      return !lhs.Equals(rhs);
    }

    #endregion
  }
}
