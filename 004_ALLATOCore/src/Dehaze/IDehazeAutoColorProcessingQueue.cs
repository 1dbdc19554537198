/*
 * Adds a dehaze processing item to the queue; the item must not be null.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Dehaze
{
	internal interface IDehazeAutoColorProcessingQueue
	{
		void Add([NotNull] DehazeAutoColorProcessingQueueItem argItem);
	}
}
