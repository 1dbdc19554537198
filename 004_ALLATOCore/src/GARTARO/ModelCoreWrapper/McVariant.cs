using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// A variant as the model keeps it while it is edited: its settings (see
    /// <see cref="McVariantManagedHandle"/>) and its process history.
    /// </summary>
    public class McVariant
    {
        private readonly object m_lock = new object();
        private McVariantManagedHandle m_settings;
        private readonly List<ProcessHistory> m_processHistory = new List<ProcessHistory>();

        public McVariant()
            : this(new McVariantManagedHandle())
        {
        }

        /// <summary>
        /// A variant holding a copy of argSettings.
        /// </summary>
        public McVariant(McVariantManagedHandle argSettings)
        {
            m_settings = argSettings.DeepCopy();
        }

        public McVariantLayer Layer
        {
            get { lock (m_lock) return m_settings.Layer; }
        }

        public McLocalAdjustmentsList LALayers
        {
            get { lock (m_lock) return m_settings.GetLALayers(); }
        }

        public McRetouchingLayerList RetLayers
        {
            get { lock (m_lock) return m_settings.GetRetLayers(); }
        }

        public McStyleList Styles
        {
            get { lock (m_lock) return m_settings.GetStyles(); }
        }

        public McVariantManagedHandle GetDeepCopy()
        {
            lock (m_lock)
                return m_settings.DeepCopy();
        }

        /// <summary>
        /// Takes a copy of argSettings as the variant's settings.
        /// </summary>
        public void SetFrom(McVariantManagedHandle argSettings)
        {
            lock (m_lock)
                m_settings = argSettings.DeepCopy();
        }

        /// <summary>
        /// Returns a copy of the variant whose background adjustments that a local adjustment layer
        /// can hold (the <see cref="McPropertyEnum"/> ids) are moved into argLayer: the layer gets
        /// them, the copy's variant layer no longer has them. The variant itself is not changed; a
        /// null layer is replaced by a new one.
        /// </summary>
        public McVariantManagedHandle MoveBackgroundAdjustmentsToNewLayer(ref McLocalAdjustmentsLayer argLayer)
        {
            if (argLayer == null)
                argLayer = new McLocalAdjustmentsLayer();

            var copy = GetDeepCopy();
            var moved = copy.Layer.GetSetValues().Where(x => Enum.IsDefined(typeof(McPropertyEnum), x.Key)).ToList();
            foreach (var value in moved)
            {
                argLayer.SetUntyped(value.Key, value.Value);
                copy.Layer.UnSet(value.Key);
            }
            return copy;
        }

        public IReadOnlyList<ProcessHistory> GetProcessHistory()
        {
            lock (m_lock)
                return m_processHistory.ToList();
        }

        public void SetProcessHistory(IEnumerable<ProcessHistory> argHistory)
        {
            lock (m_lock)
            {
                m_processHistory.Clear();
                if (argHistory != null)
                    m_processHistory.AddRange(argHistory);
            }
        }

        public bool AddProcessHistory(ProcessHistory argItem)
        {
            lock (m_lock)
                m_processHistory.Add(argItem);
            return true;
        }

        /// <summary>
        /// False when there was no history to clear.
        /// </summary>
        public bool ClearProcessHistory()
        {
            lock (m_lock)
            {
                bool hadHistory = m_processHistory.Count > 0;
                m_processHistory.Clear();
                return hadHistory;
            }
        }
    }
}
