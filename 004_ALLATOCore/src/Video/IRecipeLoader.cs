/*
 * Loads destination processing settings with a parameterless Load.
 */
using ALLATO.Core.DestinationProcessing;

namespace ALLATO.Core.Video
{
	public interface IRecipeLoader
	{
		IDestinationProcessingSettings Load();
	}
}
