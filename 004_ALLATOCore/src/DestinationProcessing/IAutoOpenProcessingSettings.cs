/*
 * Exposes the auto-open program name and path as read-only, and sets both together through one
 * call.
 */
using System.ComponentModel;

namespace ALLATO.Core.DestinationProcessing
{
	public interface IAutoOpenProcessingSettings : INotifyPropertyChanged
	{
		string AutoOpenProgramName { get; }

		string AutoOpenProgramPath { get; }

		void SetAutoOpenProgram(string argName, string argPath);
	}
}
