using System;

namespace ALLATO.Framework.Threading
{
	/// <summary>A queue that runs the actions added to it one at a time, in order, on its own thread.</summary>
	public interface IActionQueue : IOperationQueueBase<Action>
	{
	}
}
