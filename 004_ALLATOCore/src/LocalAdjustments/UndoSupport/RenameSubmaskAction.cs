/*
 * Undoable rename of one submask: Do applies the new name at the stored index, and Undo applies
 * the old name. Unlike the GeometryAwareAction subclasses, neither direction checks for a change
 * in image size.
 */
using ALLATO.Localization;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	internal class RenameSubmaskAction : UndoableAction
	{
		private LocalAdjustmentsMask m_mask;
		private int m_index;
		private string m_oldName;
		private string m_newName;

		public RenameSubmaskAction(
			LocalAdjustmentsMask argMask,
			int argIndex,
			string argOldName,
			string argNewName)
		{
			m_mask = argMask;
			m_index = argIndex;
			m_oldName = argOldName;
			m_newName = argNewName;
		}

		public override void Do()
		{
			m_mask.RenameSubmask(
				m_index,
				m_newName);
		} // Do()

		public override void Undo()
		{
			m_mask.RenameSubmask(
				m_index,
				m_oldName);
		} // Undo()

		public override string Name => Localize.RENAME_SUBMASK_ACTION_NAME;
	}
}
