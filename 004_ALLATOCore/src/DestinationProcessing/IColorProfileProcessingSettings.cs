/*
 * Holds the color profile choice: the default and show-all flags and the profile path are
 * writable, while the profile name is read-only.
 */
using System.ComponentModel;

namespace ALLATO.Core.DestinationProcessing
{
	public interface IColorProfileProcessingSettings : INotifyPropertyChanged
	{
		bool DefaultValues { get; set; }

		bool ShowAllProfiles { get; set; }

		string ColorProfilePath { get; set; }

		string ColorProfileName { get; }
	}
}
