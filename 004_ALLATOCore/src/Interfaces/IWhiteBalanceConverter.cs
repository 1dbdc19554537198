namespace ALLATO.Core.Interfaces
{
  /// <summary>
  /// Defines object that can convert white balance values from temperature and tint to
  /// r, g, b multipliers presented as floats and convert back.
  /// </summary>
  public interface IWhiteBalanceConverter
  {
    /// <summary>
    /// Converts the red green blue values to temperature and tint.
    /// </summary>
    /// <param name="argRed">Red multiplier.</param>
    /// <param name="argGreen">Green multiplier.</param>
    /// <param name="argBlue">Blue multiplier.</param>
    /// <param name="argTemperature">Out temperature.</param>
    /// <param name="argTint">Out tint.</param>
    void ConvertRedGreenBlueToTemperatureAndTint(float argRed, float argGreen, float argBlue, out float argTemperature, out float argTint);

    /// <summary>
    /// Converts the temperature and tint to red green blue multipliers.
    /// </summary>
    /// <param name="argTemperature">Temperature.</param>
    /// <param name="argTint">Tint.</param>
    /// <param name="argRed">Out red multiplier.</param>
    /// <param name="argGreen">Out green multiplier.</param>
    /// <param name="argBlue">Out blue multiplier.</param>
    void ConvertTemperatureAndTintToRedGreenBlue(float argTemperature, float argTint, out float argRed, out float argGreen, out float argBlue);
  }
}
