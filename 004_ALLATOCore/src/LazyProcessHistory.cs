using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ALLATO.Core
{
    /// <summary>
    /// Lazy loading wrapper for process history stored in a variant.
    /// </summary>
    internal class LazyProcessHistory
    {
        private readonly McVariant m_variant;
        private long m_variantId = -1;
        private IProcessHistoryProvider m_processHistoryProvider;
        private bool m_historyInitialized;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LazyProcessHistory(McVariant argVariant)
        {
            m_variant = argVariant;
            m_historyInitialized = false;
        }

        /// <summary>
        /// Sets the process history provider 
        /// </summary>
        internal void SetProcessHistoryProvider(IProcessHistoryProvider argProcessHistoryProvider, long argVariantId)
        {
            // A null provider is ignored and the variant id is left unchanged.
            if (argProcessHistoryProvider == null)
            {
                return;
            }

            m_variantId = argVariantId;
            m_processHistoryProvider = argProcessHistoryProvider;
        }

        /// <summary>
        /// Adds a process history to the variant.
        /// </summary>
        internal (bool success, IReadOnlyList<ProcessHistory> oldProcessHistory, IReadOnlyList<ProcessHistory> newProcessHistory) AddProcessHistory(ProcessHistory argItem)
        {
            InitializeProcessHistory();

            // The old list is read after initialization, so it reflects the loaded history rather
            // than a not-yet-loaded one.
            IReadOnlyList<ProcessHistory> oldProcessHistory = GetProcessHistory();
            bool success = m_variant.AddProcessHistory(argItem);
            IReadOnlyList<ProcessHistory> newProcessHistory = GetProcessHistory();
            return (success, oldProcessHistory, newProcessHistory);
        }

        /// <summary>
        /// Returns the process history for the variant.
        /// </summary>
        internal IReadOnlyList<ProcessHistory> GetProcessHistory()
        {
            InitializeProcessHistory();

            return m_variant.GetProcessHistory();
        }

        private void InitializeProcessHistory()
        {
            // With no provider set, nothing is loaded and the flag stays false, so a provider set
            // later still triggers one load.
            if (!m_historyInitialized && m_processHistoryProvider != null)
            {
                try
                {
                    // The flag is set only after the provider call returns, so a non-SQLite
                    // exception leaves it false and the next access tries the load again.
                    m_variant.SetProcessHistory(m_processHistoryProvider.GetVariantProcessHistory(m_variantId));
                    m_historyInitialized = true;
                }
                catch (SQLiteException ex)
                {
                    // Set flag to prevent infinite retry loop and log the database error
                    m_historyInitialized = true;
                    // After a SQLite failure the variant keeps whatever history it already held,
                    // and later reads return that without querying again.
                    Log.LogLine(Log.TraceLevel.ERROR, Log.TraceTag.INFO, $"Database I/O error while loading process history for variant {m_variantId}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Clears the process history for the variant.
        /// </summary>
        internal bool ClearProcessHistory()
        {
            // The history is loaded before clearing, so a later read does not pull the stored
            // history back into the variant.
            InitializeProcessHistory();

            return m_variant.ClearProcessHistory();
        }
    }
}
