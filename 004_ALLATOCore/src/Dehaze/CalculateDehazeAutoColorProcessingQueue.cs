/*
 * Computes automatic dehaze properties (haze color and dehaze levels) on a background action queue
 * and writes them back to a variant or to one of its local adjustments layers. Add drops a request
 * whose key (a variant Guid and layer index pair) is already pending, then wraps the item in a
 * RetryQueueItem and queues it. Do runs CalculateDehazeAutoPropertiesJob, which asks the
 * calculator for the values and stores them while the variant settings layout is suspended.
 * Video-card proxy errors are retried after a delay up to a configured count. The in-progress set
 * and the retry list are shared state that together decide what counts as pending.
 */
using ALLATO.Common;
using ALLATO.Core;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Localization;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework;
using ALLATO.Framework.DelayedUpdates;
using ALLATO.Framework.Threading;
using ALLATO.ImageCoreWrapper.Dehaze;
using ALLATO.Core.UndoSupport;
using System;
using System.Collections.Generic;
using System.Linq;
using TimeSpan = System.TimeSpan;

namespace ALLATO.Core.Dehaze
{
    public class CalculateDehazeAutoColorMessage
    {
        [NotNull]
        public ICoreVariant Variant { get; }
        public int LayerIndex { get; }
        public int LayerIndexIgnoringDisabledLayers { get; }
        public bool IsManualRequest { get; }

        public CalculateDehazeAutoColorMessage([NotNull]ICoreVariant argVariant, int argLayerIndex, int argLayerIndexIgnoringDisabledLayers, bool argIsManualRequest)
        {
            Variant = argVariant;
            LayerIndex = argLayerIndex;
            LayerIndexIgnoringDisabledLayers = argLayerIndexIgnoringDisabledLayers;
            IsManualRequest = argIsManualRequest;
        }
    }

    /// <summary>
    /// Runs one calculation and writes its results; the haze color goes to the variant or to a
    /// layer, and the levels always go to the variant.
    /// </summary>
    sealed class CalculateDehazeAutoPropertiesJob : ICalculateDehazeAutoPropertiesJob
    {
        [NotNull]
        private readonly IDehazeAutoPropertiesCalculator m_calculator;

        public CalculateDehazeAutoPropertiesJob([NotNull] IDehazeAutoPropertiesCalculator argCalculator)
        {
            m_calculator = argCalculator;
        }

        public void Do([NotNull] DehazeAutoColorProcessingQueueItem argItem)
        {
            // The calculator gets the index that skips disabled layers, while the write-back below
            // uses LayerIndex into LocalAdjustmentsLayers, which counts all layers; the two
            // indices differ when a disabled layer comes first.
            var dehazeAutoProperties = m_calculator.Calculate(argItem.Variant, argItem.LayerIndexIgnoringDisabledLayers);

            SetCalculatedProperties(argItem.Variant, argItem.LayerIndex, dehazeAutoProperties, argItem.IsManualRecalculate);
        }

        private static void SetCalculatedProperties([NotNull] ICoreVariant argVariant, int argSelectedLayerIndex, DehazeAutoProperties argDehazeAutoProperties, bool argIsManualRecalculate)
        {
            // The affected-property set is computed once before suspending, so ResumeLayout can
            // report every change made below in a single step.
            var affects = Variant.WhatDoesThePropertyAffect(nameof(ICoreVariant.CalculatedDehazeColor));
            VariantSettings variantSettingsToSuspend = argVariant.Settings;
            // ResumeLayout is in the finally block, so a throwing setter cannot leave the settings
            // suspended.
            variantSettingsToSuspend.SuspendLayout();
            try
            {

            // A negative index means the variant itself rather than a layer; for example, -1
            // writes the color to the variant, and 2 writes it to the third layer.
            if (argSelectedLayerIndex < 0)
            {
                SetCalculatedDehazeColorOnVariant(argVariant, variantSettingsToSuspend, argDehazeAutoProperties.HazeColor, argIsManualRecalculate);
            }
            else
            {
                SetCalculatedDehazeColorOnLayer(argVariant.LocalAdjustmentsLayers[argSelectedLayerIndex], argDehazeAutoProperties.HazeColor, argIsManualRecalculate);
            }

            SetCalculatedDehazeLevelsOnVariant(argVariant, variantSettingsToSuspend, argDehazeAutoProperties.DehazeLevels);

            }
            finally
            {
                variantSettingsToSuspend.ResumeLayout(affects);
            }
        }

        private static void SetCalculatedDehazeColorOnVariant(
            [NotNull] ICoreVariant argVariant,
            [NotNull] VariantSettings argSettings,
            ColorRGB argCalculatedDehazeColor,
            bool argIsManualRecalculate)
        {
            // The calculated color is stored with undo disabled so it does not become an undo step
            // of its own.
            argSettings.DisableUndo();
            argVariant.CalculatedDehazeColor = argCalculatedDehazeColor;
            argSettings.EnableUndo();

            // A manual recalculation also resets the user-chosen color to undefined, and this
            // write happens with undo enabled.
            if (argIsManualRecalculate)
                argVariant.DehazeColor = DehazeOperations.UndefinedHazeColor;
        }

        private static void SetCalculatedDehazeLevelsOnVariant(
            [NotNull] ICoreVariant argVariant,
            [NotNull] VariantSettings argSettings,
            DehazeLevels argLevels)
        {
            argSettings.DisableUndo();
            argVariant.DehazeLevelLow = argLevels.Low;
            argVariant.DehazeLevelHigh = argLevels.High;
            argSettings.EnableUndo();
        }

        /// <summary>
        /// On a manual recalculation, both layer writes are grouped into one undo step when the
        /// layer has an undo manager, and are made without grouping when it has none; an automatic
        /// run stores only the calculated color and records no undo.
        /// </summary>
        private static void SetCalculatedDehazeColorOnLayer([NotNull] CoreLocalAdjustmentsLayer argLayer, ColorRGB argCalculatedDehazeColor, bool argIsManualRecalculate)
        {
            if (argIsManualRecalculate)
            {
                IUndoManager undoManager = argLayer.UndoManager;
                if (undoManager != null)
                {
                    using (undoManager.UndoGroupingKeepAllScope(Localize.ACTION_MENU_RECALCULATE_HAZE_COLOR))
                    {
                        argLayer.SetValue(DehazePropertyNames.CalculatedDehazeColor, argCalculatedDehazeColor);
                        argLayer.SetValue(DehazePropertyNames.DehazeColor, DehazeOperations.UndefinedHazeColor);
                    }
                }
                else
                {
                    argLayer.SetValue(DehazePropertyNames.CalculatedDehazeColor, argCalculatedDehazeColor);
                    argLayer.SetValue(DehazePropertyNames.DehazeColor, DehazeOperations.UndefinedHazeColor);
                }
            }
            else
            {
                argLayer.SetValueNoUndo(DehazePropertyNames.CalculatedDehazeColor, argCalculatedDehazeColor);
            }
        }
    }

    sealed class DehazeAutoColorProcessingQueue : IDehazeAutoColorProcessingQueue
    {
        private readonly int m_maxRetriesOnProxyError;
        private readonly TimeSpan m_retryDelay;
        [NotNull]
        private readonly Func<IActionQueue> m_createQueue;
        [NotNull]
        private readonly ICalculateDehazeAutoPropertiesJob m_calculateAutoPropertiesJob;
        [CanBeNull]
        private IActionQueue m_queue;
        [NotNull]
        private readonly HashSet<QueueKey> m_variantsInProgress = new HashSet<QueueKey>();
        [NotNull]
        private readonly List<RetryQueueItem> m_retryItems = new List<RetryQueueItem>();

        internal DehazeAutoColorProcessingQueue(
            [NotNull] Func<IActionQueue> argCreateQueue,
            [NotNull]ICalculateDehazeAutoPropertiesJob argCalculateAutoPropertiesJob,
            [NotNull] TimeSpan argRetryOnProxyErrorDelay,
            int argMaxRetriesOnProxyError)
        {
            m_createQueue = argCreateQueue;
            m_calculateAutoPropertiesJob = argCalculateAutoPropertiesJob;
            m_retryDelay = argRetryOnProxyErrorDelay;
            m_maxRetriesOnProxyError = argMaxRetriesOnProxyError;
        }

        /// <summary>
        /// Both collections are checked because, during a retry delay, the key has already left
        /// m_variantsInProgress but its item is still in m_retryItems.
        /// </summary>
        private bool IsItemInProgress(QueueKey argQueueKey)
        {
            return m_variantsInProgress.Contains(argQueueKey)
                || m_retryItems.Any(i => i.Item.QueueKey == argQueueKey);
        }

        public void Add([NotNull]DehazeAutoColorProcessingQueueItem argItem)
        {
            QueueKey queueKey = argItem.QueueKey;
            // A duplicate request is dropped, not merged, so the pending item's
            // IsManualRecalculate flag wins.
            if (IsItemInProgress(queueKey))
                return;

            m_variantsInProgress.Add(queueKey);

            // The delayed updater inside RetryQueueItem calls AddRetryToQueue when a retry delay
            // ends.
            var retryQueueItem = new RetryQueueItem(argItem, AddRetryToQueue, m_retryDelay);

            AddToQueue(retryQueueItem);

        }

        private void AddToQueue(RetryQueueItem argRetryQueueAction)
        {
            // The queue is created lazily on the first request.
            if (m_queue == null)
                m_queue = m_createQueue();
            m_retryItems.Add(argRetryQueueAction);
            m_queue.AddAction(() => Do(argRetryQueueAction));
        }

        /// <summary>
        /// A retry queues the same item again without adding it to m_retryItems a second time; it
        /// relies on m_queue having been created by AddToQueue, and RetryQueueItem catches anything
        /// this throws.
        /// </summary>
        private void AddRetryToQueue(RetryQueueItem argRetryQueueAction)
        {
            m_queue.AddAction(() => Do(argRetryQueueAction));
        }

        private void Do([NotNull] RetryQueueItem argRetryQueueItem)
        {
            QueueKey queueKey = argRetryQueueItem.Item.QueueKey;
            try
            {
                m_calculateAutoPropertiesJob.Do(argRetryQueueItem.Item);
                m_variantsInProgress.Remove(queueKey);
                m_retryItems.Remove(argRetryQueueItem);
                argRetryQueueItem.Dispose();
            }
            catch (DehazeException ex)
            {
                // The key is removed even when a retry follows; the item's presence in
                // m_retryItems still blocks duplicates.
                m_variantsInProgress.Remove(queueKey);

                if (ex.ErrorType == ErrorType.ProxyErrorVideoCard)
                {
                    // Retries is raised each time a retry fires; with a maximum of 3, the item
                    // runs up to 4 times before the failure is logged and the item dropped.
                    if (argRetryQueueItem.Retries < m_maxRetriesOnProxyError)
                    {
                        argRetryQueueItem.RetryAfterDelay();
                        // The item stays in m_retryItems so it stays deduplicated and can be
                        // disposed by Dispose.
                        return;
                    }
                    else
                    {
                        Log.LogLineAndDebugFail($"Exceeded number of retries ({m_maxRetriesOnProxyError}) after proxy errors. Message: " + ex.Message);
                    }
                }
                else
                {
                    Log.LogLineAndDebugFail(ex.Message);
                }

                // A non-proxy error, or a proxy error with retries used up, ends the item here
                // without rethrowing.
                m_retryItems.Remove(argRetryQueueItem);
                argRetryQueueItem.Dispose();

            }
            catch (Exception)
            {
                // Any other exception clears the item's state first and is then rethrown to the
                // action queue.
                m_variantsInProgress.Remove(queueKey);
                m_retryItems.Remove(argRetryQueueItem);
                argRetryQueueItem.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Disposes the queue and then each pending item's delayed updater, including the updaters
        /// of items waiting to retry.
        /// </summary>
        public void Dispose()
        {
            DisposeHelper.SafeDisposeIfDisposable(ref m_queue);
            foreach (RetryQueueItem retryQueueItem in m_retryItems)
            {
                retryQueueItem.Dispose();
            }
            m_retryItems.Clear();
        }


        /// <summary>
        /// Pairs a queue item with a delayed updater whose action counts the retry and then hands
        /// the item back to the queue through the callback.
        /// </summary>
        private class RetryQueueItem : IDisposable
        {
            [NotNull]
            internal DehazeAutoColorProcessingQueueItem Item;
            [NotNull] TimeDelayedUpdater m_timeDelayedUpdater { get; set; }

            internal int Retries { get; private set; }

            internal RetryQueueItem([NotNull] DehazeAutoColorProcessingQueueItem argItem, [NotNull] Action<RetryQueueItem> argAction, [NotNull] TimeSpan argRetryDelay)
            {
                Item = argItem;
                Action action = () =>
                {
                    try
                    {
                        // The count rises before the callback runs, so it includes a retry whose
                        // re-queueing throws.
                        Retries++;
                        argAction(this);
                    }
                    catch (Exception ex)
                    {
                        // A failing re-queue is logged at Info level and ends this item's retries
                        // by disposing its updater; the item itself stays in m_retryItems.
                        Log.LogException(Log.TraceLevel.Info, Log.TraceTag.Dehaze, ex, "Retrying action for DehazeAutoColorProcessingQueueItem failed. Maybe the queue was disposed.");
                        m_timeDelayedUpdater.Dispose();
                    }
                };
                m_timeDelayedUpdater = new TimeDelayedUpdater(action, argRetryDelay);
            }

            public void RetryAfterDelay()
            {
                m_timeDelayedUpdater.UpdateAfterDelay();
            }

            public void Dispose()
            {
                m_timeDelayedUpdater.Dispose();
            }
        }

        /// <summary>
        /// Identifies a request by variant and layer index, so requests for different layers of the
        /// same variant are queued separately.
        /// </summary>
        internal struct QueueKey : IEquatable<QueueKey>
        {
            public QueueKey(Guid argVariantUuid, int argLayerIndex)
            {
                VariantUuid = argVariantUuid;
                LayerIndex = argLayerIndex;
            }

            public Guid VariantUuid { get; }
            public int LayerIndex { get; }

            public bool Equals(QueueKey argOther)
            {
                return VariantUuid.Equals(argOther.VariantUuid) && LayerIndex.Equals(argOther.LayerIndex);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is QueueKey && Equals((QueueKey)obj);
            }

            public override int GetHashCode()
            {
                // XOR keeps equal keys on equal hashes; keys that collide are still told apart by
                // Equals.
                return VariantUuid.GetHashCode() ^ LayerIndex.GetHashCode();
            }

            public static bool operator ==(QueueKey a, QueueKey b)
            {
                return a.Equals(b);
            }

            public static bool operator !=(QueueKey a, QueueKey b)
            {
                return !(a == b);
            }
        }
    }
}
