using System;

namespace ALLATO.Framework.Windows.IPC.Interfaces
{
	/// <summary>Carries a message received from another process.</summary>
	public class IpcDataReceivedEventArgs : EventArgs
	{
		public IpcDataReceivedEventArgs(IInterProcessCommunicationMessage argMessage)
		{
			Message = argMessage;
		}

		public IInterProcessCommunicationMessage Message { get; }
	}
}
