using System;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
    /// <summary>
    /// The document's queue for loading variants in part, away from the main thread. A document
    /// makes one when it is made and disposes it when it closes; no code of this version queues
    /// work to it, so it holds no thread and no work of its own.
    /// </summary>
    public sealed class PartialVariantLoaderThread : IDisposable
    {
        public PartialVariantLoaderThread(IBriviVelDocument argDocument)
        {
            Document = argDocument;
        }

        public IBriviVelDocument Document { get; }

        public void Dispose()
        {
        }
    }
}
