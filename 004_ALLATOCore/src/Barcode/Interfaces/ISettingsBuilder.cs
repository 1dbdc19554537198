/*
 * Works as a fluent builder: each setter returns the builder so calls can chain, and GetResult
 * yields the assembled discovered settings.
 */
using System.Windows.Input;

namespace ALLATO.Core.Barcode.Interfaces
{
	public interface ISettingsBuilder
	{
		ISettingsBuilder CandidateKey(Key argKeychar);

		ISettingsBuilder FullSettingsMatched();

		ISettingsBuilder FullSettingsNotMatched();

		ISettingsBuilder AddSequanceToMatch(Key[] argSequence);

		IDiscoveredSettings GetResult();
	}
}
