/*
 * Records a change of primary and side collection selections as one undoable step. Do first
 * snapshots the manager's current selection and then applies the requested one through the
 * manager's no-undo setter. Undo puts that snapshot back, so it relies on Do having run first.
 */
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.Resources;
using GARTARO.ResharperAnnotations;
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core.UndoSupport
{
    using I18N = ALLATO.Core.Resources.I18N;

    /// <summary>
    ///     Undo/redo actions to perform when changing selection among the collections.
    /// </summary>
    internal class SetSelectedCollectionsActions : UndoableAction
    {
        /// <inheritdoc />
        public override string Name => I18N.SET_SELECTED_COLLECTIONS;

        [NotNull] private readonly DocumentSelectedCollectionsManager m_collectionsManager;
        private readonly ISelectedCollection m_primaryDoValue;
        /// <summary>
        /// Set only by Do and stays null until then.
        /// </summary>
        private ISelectedCollection m_primaryUndoValue;
        private readonly IEnumerable<ISelectedCollection> m_sideSelectionsDoValue;
        private IEnumerable<ISelectedCollection> m_sideSelectionsUndoValue;

        public SetSelectedCollectionsActions
        (
            [NotNull] DocumentSelectedCollectionsManager argCollectionsManager,
            ISelectedCollection argPrimaryDoValue,
            IEnumerable<ISelectedCollection> argSideSelectionsDoValue
        )
        {
            m_collectionsManager = argCollectionsManager;
            m_primaryDoValue = argPrimaryDoValue;
            m_sideSelectionsDoValue = argSideSelectionsDoValue;
        }

        public override void Do()
        {
            m_primaryUndoValue = m_collectionsManager.PrimarySelectedCollection;
            // ToArray keeps the saved state from changing when the manager's collection changes
            // later. A null source stays null.
            m_sideSelectionsUndoValue = m_collectionsManager.SelectedCollections?.ToArray();
            m_collectionsManager.SetSelectionImplNoUndo(m_primaryDoValue, m_sideSelectionsDoValue);
        }

        public override void Undo()
        {
            // Restores the snapshot from the latest Do. If Do never ran, null values are passed.
            m_collectionsManager.SetSelectionImplNoUndo(m_primaryUndoValue, m_sideSelectionsUndoValue);
        }
    }
}
