/*
 * Named counter of undoable mask states, with a maximum and change notification.
 */
using System.ComponentModel;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	public interface IUndoableMaskStateActionCounter : INotifyPropertyChanged
	{
		int Count { get; }
		void Increment();
		int MaximumStates { get; }
		string CounterName { get; }
	}
}
