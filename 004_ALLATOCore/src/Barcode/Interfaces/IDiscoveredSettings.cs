/*
 * Holds a candidate key, a configuration key sequence and a flag for a full sequence match, all
 * writable.
 */
using System.Windows.Input;

namespace ALLATO.Core.Barcode.Interfaces
{
	public interface IDiscoveredSettings
	{
		Key CandidateKey { get; set; }

		Key[] ConfigurationSequence { get; set; }

		bool FullSequenceMatched { get; set; }
	}
}
