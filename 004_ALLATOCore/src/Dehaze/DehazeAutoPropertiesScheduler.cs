/*
 * Turns document messages into dehaze auto-color calculations placed on a processing queue.
 * Changes to the dehaze amount and loaded image settings check the active layer, or the variant
 * when no layer is active. Changes to the layer list check every layer. In both cases a
 * background-layer item is queued only when the stored levels or colors are not usable. An
 * explicit calculation message queues an item for the given layer without any check. The queue
 * passed in at construction receives every item and is disposed together with the scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Common;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Framework;
using ALLATO.Framework.Messaging;
using ALLATO.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Dehaze
{
    public sealed class DehazeAutoPropertiesScheduler : IDehazeAutoPropertiesScheduler, IHandleKeyedMessage<VariantPropertyChangedMessage, string>
    {
        [CanBeNull]
        private readonly IDehazeAutoColorProcessingQueue m_dehazeAutoColorProcessingQueue;

        internal DehazeAutoPropertiesScheduler([CanBeNull] IDehazeAutoColorProcessingQueue argDehazeAutoColorProcessingQueue)
        {
            m_dehazeAutoColorProcessingQueue = argDehazeAutoColorProcessingQueue;
        }

        /// <summary>
        /// These two names match the two cases in Handle(VariantPropertyChangedMessage). Any other
        /// property name falls through that switch without effect.
        /// </summary>
        IEnumerable<string> IHandleKeyedMessage<VariantPropertyChangedMessage, string>.KeyFilter { get; } = new List<string>
        {
            DehazePropertyNames.DehazeAmount,
            "LocalAdjustmentsLayers",
        };
        public Guid Id { get; } = Guid.NewGuid();

        public void Handle(VariantPropertyChangedMessage argMessage)
        {
            switch (argMessage.PropertyName)
            {
                case DehazePropertyNames.DehazeAmount:
                    UpdateAutoPropertiesIfNeeded(argMessage.Variant);
                    break;
                case "LocalAdjustmentsLayers":
                    UpdateAutoPropertiesIfNeededForLayers(argMessage.Variant);
                    break;
            }
        }

        public void Handle(ImageSettingsLoadedMessage argMessage)
        {
            foreach (ICoreVariant variant in argMessage.Image.CoreVariants)
            {
                UpdateAutoPropertiesIfNeeded(variant);
            }
        }

        public void Handle(CalculateDehazeAutoColorMessage argMessage)
        {
            // Unlike the other handlers, this one keeps the message's layer indexes and its manual
            // flag, and it skips the property checks.
            DehazeAutoColorProcessingQueueItem item = DehazeAutoColorProcessingQueueItem.CreateForLayer(argMessage.Variant,
                argMessage.LayerIndex, argMessage.LayerIndexIgnoringDisabledLayers, argMessage.IsManualRequest);
            m_dehazeAutoColorProcessingQueue.Add(item);
        }

        private void UpdateAutoPropertiesIfNeeded([NotNull] ICoreVariant argVariant)
        {
            var activeLayer = argVariant.LocalAdjustmentsLayers.ActiveLayer;
            bool isBackgroundLayer = activeLayer == null;
            // When no layer is active, the variant's own properties stand in for the background
            // layer.
            IPropertySet dehazeProperties = activeLayer ?? (IPropertySet)argVariant;

            // A missing or zero dehaze amount means there is nothing to calculate.
            if (!DehazePropertiesProvider.AnyDehazeApplied(dehazeProperties))
            {
                return;
            }

            // Queuing is skipped only when the levels are valid and a manual or calculated color
            // exists on the checked set or, for a layer, on the variant. Example: a layer with
            // amount 0.5, valid levels and no colors of its own, on a variant that has a
            // calculated color, returns here.
            if (DehazePropertiesProvider.ContainsValidDehazeLevels(argVariant))
            {
                if (DehazePropertiesProvider.ContainsValidDehazeProperties(dehazeProperties))
                {
                    return;
                }

                if (!isBackgroundLayer && DehazePropertiesProvider.ContainsValidDehazeProperties(argVariant))
                {
                    return;
                }
            }

            ScheduleAutoCalculateOnVariant(argVariant);
        }

        private void UpdateAutoPropertiesIfNeededForLayers([NotNull] ICoreVariant argVariant)
        {
            // The Select into index pairs does not change the count, so the result is simply the
            // number of layers with a nonzero dehaze amount.
            int layersWithDehazeCount = argVariant.LocalAdjustmentsLayers
                .Where(l => DehazePropertiesProvider.AnyDehazeApplied(l))
                .Select((layer, index) => (index, layer))
                .Count();
            if (layersWithDehazeCount == 0)
            {
                return;
            }

            bool containsValidDehazeLevels = DehazePropertiesProvider.ContainsValidDehazeLevels(argVariant);
            bool containsValidCalculatedDehazeColor = DehazePropertiesProvider.ContainsValidCalculatedDehazeColor(argVariant);
            // Levels and calculated color are checked on the variant, not on the layers. As a
            // result, any number of dehazed layers leads to at most one queued item per message.
            if (!containsValidDehazeLevels || !containsValidCalculatedDehazeColor)
            {
                ScheduleAutoCalculateOnVariant(argVariant);
            }
        }

        private void ScheduleAutoCalculateOnVariant([NotNull] ICoreVariant argVariant)
        {
            // This always queues an automatic item for the background layer, whichever layer
            // triggered the check.
            DehazeAutoColorProcessingQueueItem item = DehazeAutoColorProcessingQueueItem.CreateForBackgroundLayer(argVariant, argIsManualRecalculate: false);
            m_dehazeAutoColorProcessingQueue.Add(item);
        }

        public void Dispose()
        {
            // The queue is disposed only when it implements IDisposable.
            IDisposable disposableQueue = m_dehazeAutoColorProcessingQueue as IDisposable;
            DisposeHelper.SafeDispose(ref disposableQueue);
        }
    }
}
