/*
 * Holds the proofing mode: Off by default, recipe proofing or exporter proofing.
 */
namespace ALLATO.Core
{
	public enum Proofing
	{
		Off = 0,
		RecipeProofing = 1,
		ExporterProofing = 2
	}
}
