/*
 * Parses a captured key sequence into a barcode configuration, returning a result code and giving
 * the configuration through an out parameter.
 */
using System.Collections.Generic;
using System.Windows.Input;
using ALLATO.Core.Barcode;

namespace ALLATO.Core.Barcode.Interfaces
{
	public interface IBarcodeConfigurationParser
	{
		BarcodeConfigurationParserResult ParseBarcodeConfiguration(IReadOnlyList<Key> argBarcodeMessageString, out BarcodeConfiguration argConfiguration);
	}
}
