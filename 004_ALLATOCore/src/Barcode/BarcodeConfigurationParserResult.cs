/*
 * Lists the results of parsing a barcode configuration; zero means a configuration was found, and
 * each other value names a missing part or an invalid character.
 */
namespace ALLATO.Core.Barcode
{
	public enum BarcodeConfigurationParserResult
	{
		BarcodeConfigurationFound = 0,
		BarcodeMissing = 1,
		PrefixMissing = 2,
		SuffixMissing = 3,
		InvalidPrefixChar = 4,
		InvalidSuffixChar = 5
	}
}
