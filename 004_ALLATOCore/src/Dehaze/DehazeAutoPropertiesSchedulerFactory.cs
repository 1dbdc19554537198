/*
 * Builds a DehazeAutoPropertiesScheduler whose queue runs a calculation job with the calculator
 * given to the factory. The new scheduler is subscribed to the document bus before it is returned.
 * Each scheduler gets its own queue, while the retry settings and the action-queue creator are
 * shared.
 */
using System;
using ALLATO.Framework.Messaging;
using ALLATO.Framework.Threading;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Dehaze
{
    public sealed class DehazeAutoPropertiesSchedulerFactory
    {
        /// <summary>
        /// Passed to the queue together with the one-second delay below, which allows up to 5
        /// retries, one second apart, on proxy errors.
        /// </summary>
        private const int c_maxRetriesOnProxyError = 5;

        [NotNull]
        private readonly IDehazeAutoPropertiesCalculator m_calculator;

        private static readonly TimeSpan s_queueDisposeTimeout = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan s_retryDelayOnProxyError = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Each call creates a fresh action queue that allows one second for disposal.
        /// </summary>
        [NotNull]
        private static readonly Func<IActionQueue> s_queueCreator = () => new ActionQueue("DehazeAutoColorProcessingQueue", s_queueDisposeTimeout);

        public DehazeAutoPropertiesSchedulerFactory([NotNull] IDehazeAutoPropertiesCalculator argCalculator)
        {
            m_calculator = argCalculator;
        }

        public DehazeAutoPropertiesScheduler Create([NotNull] IMessageSubscribeService argDocumentBus)
        {
            var job = new CalculateDehazeAutoPropertiesJob(m_calculator);
            var result = new DehazeAutoPropertiesScheduler(new
                DehazeAutoColorProcessingQueue(s_queueCreator, job,
                                               s_retryDelayOnProxyError, c_maxRetriesOnProxyError));

            // Subscribing here means the scheduler receives messages as soon as it is returned.
            argDocumentBus.SubscribeAll(result);
            return result;
        }
    }
}
