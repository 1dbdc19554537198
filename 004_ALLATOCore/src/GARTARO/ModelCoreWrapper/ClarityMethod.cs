/*
 * Lists the clarity methods that IMcDictionary stores as typed settings values.
 */
namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Clarity method.
    /// </summary>
    public enum ClarityMethod
    {
        ClassicAlgorithm,
        Algorithm,
        ClassicDLO,
        WarmDLO
    }
}
