/*
 * Maps a WPF key to a character and tells whether that character prints.
 */
using System.Windows.Input;

namespace ALLATO.Core.Barcode.Interfaces
{
	public interface IKeyTranslation
	{
		Key WpfKey { get; }

		char Translation { get; }

		bool IsPrinatble { get; }
	}
}
