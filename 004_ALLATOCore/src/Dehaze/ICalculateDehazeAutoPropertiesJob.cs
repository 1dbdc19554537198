/*
 * Runs the dehaze auto property job for one queue item, which must not be null.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Dehaze
{
	internal interface ICalculateDehazeAutoPropertiesJob
	{
		void Do([NotNull] DehazeAutoColorProcessingQueueItem argItem);
	}
}
