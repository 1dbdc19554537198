namespace ALLATO.Core.Retouching
{
    using System;
    using ALLATO.Core.Resources;
    using ALLATO.Core.UndoSupport;
    using ALLATO.Framework;

    /// <summary>
    /// Add a new retouching layer or existing layer.
    /// </summary>
    internal class AddRetouchingLayerAction : UndoableAction
    {
        private readonly IRetouchingLayerCollection m_layers;
        private CoreRetouchingLayer m_layer;
        private readonly int m_insertAtIndex;
        /// <summary>
        /// -1 until Do() records the selection.
        /// </summary>
        private int m_selectedIndexBeforeAdding = -1;

        // If a non-null layer is passed in, then that layer gets added.
        // However, it must not already have been added to another variant.
        // If null, then a new layer gets added by the Action.
        public AddRetouchingLayerAction(IRetouchingLayerCollection argLayers, CoreRetouchingLayer argLayer,
            int argInsertAtIndex)
        {
            m_layers = argLayers;
            m_layer = argLayer;
            m_insertAtIndex = argInsertAtIndex;
        }

        public override string Name
        {
            get { return I18N.ADD_LOCAL_ADJUSTMENTS_LAYER; }
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so a failed Do() still leaves the action looking
        /// applied to the undo system.
        /// </summary>
        public override void Do()
        {
            try
            {
                CoreRetouchingLayer useLayer = m_layer ??
                    new CoreRetouchingLayer(null, NoUndoManager.CreateForTemporaryUse("Do"));
                // Keeping the layer means a second Do() on this object (redo after undo) inserts
                // the same layer instance again, with its content.
                m_layer = useLayer; // In case Do() is called on same object, reuse the same layer.
                m_selectedIndexBeforeAdding = m_layers.SelectedLayerIndex;
                m_layers.AddWithNoUndo(useLayer, m_insertAtIndex);
            }
            catch (Exception e)
            {
                Framework.Log.LogLineAndDebugFail("AddRetouchingLayerAction failed during Do: " + e.ToString());
            }
        }

        public override void Undo()
        {
            try
            {
                // Undo removes by the stored index, not by the layer, so it relies on the list
                // being as Do() left it.
                m_layers.RemoveAtNoUndo(m_insertAtIndex);
                // Restores the selection saved in Do(); it stays -1 if Do() failed before reading
                // it.
                m_layers.SelectedLayerIndex = m_selectedIndexBeforeAdding;
            }
            catch (Exception e)
            {
                Framework.Log.LogLineAndDebugFail("AddRetouchingLayerAction undo failed: " + e.ToString());
            }
        }
    }
}
