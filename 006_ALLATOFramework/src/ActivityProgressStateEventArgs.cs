using System;

namespace ALLATO.Framework
{
	/// <summary>Sent with an activity's progress and state changes.</summary>
	public class ActivityProgressStateEventArgs : EventArgs
	{
		public ActivityProgressStateEventArgs(ActivityState argState)
		{
			State = argState;
		}

		public ActivityState State { get; }
	}
}
