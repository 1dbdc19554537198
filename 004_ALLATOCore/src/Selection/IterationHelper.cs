namespace ALLATO.Core.Selection;

/// <summary>
/// Provides functionality for helping iterating over a collection of items
/// </summary>
public static class IterationHelper
{

  /// <summary>
  /// Checks the step count and, if necessary, turns around the argVariants collection and the step count to be used with Linq
  /// methods since there are no bi-directional iterators in C#
  /// </summary>
  /// <typeparam name="T">Generic item type to be iterated over</typeparam>
  /// <param name="argVariants">IEnumerable containing the items to be iterated over by a linq-enabled method</param>
  /// <param name="argStepCount">Step count indicating direction and step of iteration</param>
  /// <returns>Appropriately aligned pair of arguments to be used for iteration over a collection of items by a linq-enabled method</returns>
  public static (IEnumerable<T> iterationArgument, int steps) AlignIteration<T>(IEnumerable<T> argVariants, int argStepCount)
  {
    // Reversing here lets forward-only LINQ skip and take also walk backwards. For example, a step
    // of -2 over [A,B,C] becomes a step of 2 over [C,B,A].
    return argStepCount < 0 ? (argVariants.Reverse(), -argStepCount) : (argVariants, argStepCount);
  }
}
