using ImgCore;

namespace ImgCore
{
  /// <summary>
  /// Simple helper class for marshaling.
  /// </summary>
  public static class Utf8Marshaled_IC_MAX_PATH_TEMP_HELPER
  {
    /// <summary>
    /// Wraps a string in the fixed-length UTF-8 path struct used for ImgCore calls.
    /// </summary>
    public static Utf8Marshaled_IC_MAX_PATH Create(string argValue)
    {
      return new Utf8Marshaled_IC_MAX_PATH()
      {
        Value = argValue,
      };
    }
  }
}
