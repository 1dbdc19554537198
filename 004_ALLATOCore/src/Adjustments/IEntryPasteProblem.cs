/*
 * Describes one paste problem by its problem type and the name of the image it concerns.
 */
namespace ALLATO.Core.Adjustments
{
	public interface IEntryPasteProblem
	{
		PasteProblemType ProblemType { get; }

		string ImageName { get; }
	}
}
