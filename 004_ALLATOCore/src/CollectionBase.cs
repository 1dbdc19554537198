using ALLATO.Core.UndoSupport;
using ALLATO.Framework.Collections;

namespace ALLATO.Core
{
	/// <summary>
	/// Thread-safe, sortable observable list of the model (stacks, filtered stacks, child
	/// collections) that belongs to an undo manager, as the model's other objects do.
	/// </summary>
	public class CollectionBase<T> : ThreadSafeObservableCollection<T>, IUndo where T : class
	{
		public CollectionBase(IUndoManager argUndoManager)
		{
			UndoManager = argUndoManager;
		}

		public IUndoManager UndoManager { get; set; }
	}
}
