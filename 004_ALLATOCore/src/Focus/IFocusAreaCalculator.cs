/*
 * Asynchronously computes a focus area result for a core variant.
 */
using System.Threading.Tasks;
namespace ALLATO.Core.Focus;

public interface IFocusAreaCalculator
{
    Task<FocusAreaCalculator.FocusAreaResult> CalculateAsync(ICoreVariant argVariant);
}
