using System;
using System.Globalization;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework
{
    /// <summary>
    ///   The SuperConverter class provides a version of Convert.ChangeType that handles converting from string to decimal, and between numerical references more generously. E.g. object -> double, double -> Int64.
    /// </summary>
    public static class SuperConverter
  {
    public static TOut Convert<TOut>([CanBeNull] object argValue) => Convert<TOut>(argValue, CultureInfo.InvariantCulture);

    /// <summary>
    /// Tries a direct conversion first, then through decimal, which lets numeric strings and
    /// numeric types reach types the direct route rejects, e.g. "2.0" to Int64.
    /// </summary>
    public static TOut Convert<TOut>([CanBeNull] object argValue, IFormatProvider provider)
    {
      Exception exc;
      try
      {
        return (TOut)System.Convert.ChangeType(argValue, typeof(TOut), provider);
      }
      catch (Exception e)
      {
        exc = e;
      }

      try
      {
        // Conversion through decimal rounds or fails for values outside its range, and the final
        // cast can still overflow.
        decimal value = System.Convert.ToDecimal(argValue, provider); // whoopee. this is probably not that fast.
        return (TOut)System.Convert.ChangeType(value, typeof(TOut), provider);
      }
      catch (Exception)
      { }

      // The first failure is the one reported, since the second attempt only exists as a fallback.
      throw exc; // throws the exception from ChangeType rather than from ToDecimal on the presumption the user is more interested in their original problem.
    }

  }
}
