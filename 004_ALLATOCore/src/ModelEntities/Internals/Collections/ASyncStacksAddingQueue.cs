/*
 * Creates missing variants for image stacks on one dedicated background thread, so callers never
 * wait for that work. AddTask wraps a document and a stack in a work item and puts it in a
 * blocking queue. The thread, started by the static constructor, takes items in order and asks
 * each document to create a variant for its stack's image. Dispose closes the queue, waits for the
 * thread to finish what was already queued, and then disposes the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using ALLATO.Framework;
using ALLATO.Framework.UserAnalytics;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// This Asynchronous queue is used to add new stacks that are not already available in our database when we join sessions catalog.
    /// </summary>
    public static class ASyncStacksAddingQueue
    {
        /// <summary>
        /// Holds only weak references, so a queued item does not keep a closed document or a
        /// dropped stack alive; if either has been collected by the time the item runs, the work is
        /// skipped.
        /// </summary>
        private class StackAndDocumentWorkItem
        {
            private readonly WeakReference<IBriviVelDocument> m_document;
            private readonly WeakReference<IImagesStack> m_stack;

            public StackAndDocumentWorkItem(IBriviVelDocument argDocument, IImagesStack argStack)
            {
                m_document = new WeakReference<IBriviVelDocument>(argDocument);
                m_stack = new WeakReference<IImagesStack>(argStack);
            }

            public void DoWork()
            {
                if (!m_document.TryGetTarget(out var document))
                {
                    return;
                }

                if (!m_stack.TryGetTarget(out var stack))
                {
                    return;
                }

                document?.CreateVariantForImageIfNoVariantsInserted(stack?.Image);
            }
        }

        private static readonly BlockingCollection<StackAndDocumentWorkItem> s_queue;
        private static readonly Thread s_thread;

        static ASyncStacksAddingQueue()
        {
            s_queue = new BlockingCollection<StackAndDocumentWorkItem>();
            s_disposed = false;
            s_thread = new Thread(ASyncStacksAddingQueueThreadFunction) {IsBackground = true, Name = $"{nameof(ASyncStacksAddingQueue)} Creation Thread"};
            s_thread.Start();
        }

        private static void ASyncStacksAddingQueueThreadFunction()
        {
            // Blocks until an item arrives, and ends only after CompleteAdding has been called and
            // the queue is empty.
            foreach (var lWorkItem in s_queue.GetConsumingEnumerable())
            {
                try
                {
                    lWorkItem.DoWork();
                }
                catch (Exception lException)
                {
                    // Failures are logged and swallowed so that one bad item does not end the
                    // thread and strand the items behind it.
                    Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.VariantCreation, $"Variant creation for a queued stack failed: {lException}");
                }
            }
        }

        #region Dispose handling
        private static bool s_disposed;

        internal static void AddTask([NotNull] IBriviVelDocument argDocument, [NotNull] IImagesStack argStack)
        {
            try
            {
                // Items offered after Dispose has closed the queue are dropped without error.
                if (!s_queue.IsAddingCompleted)
                {
                    s_queue.Add(new StackAndDocumentWorkItem(argDocument, argStack));
                }
            }
            catch (Exception)
            {
                // workitem added inbetween the createAndEnqueue process and the check for is.IsAddingCompleted
            }
        }

        public static void Dispose()
        {
            // A second call returns at once, so the queue is not completed or disposed twice.
            if (s_disposed)
                return;

            s_disposed = true;
            s_queue.CompleteAdding();

            // Logs every three seconds while waiting, and disposes the queue only after the thread
            // has exited.
            while (!s_thread.Join(TimeSpan.FromSeconds(3)))
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.VariantCreation, "VariantCreatorQueue thread is talking a long time to finish");
            }

            s_queue.Dispose();
        }
        #endregion
    }
}
