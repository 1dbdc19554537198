// Missing part: what a scanned configuration barcode yields (IBarcodeConfigurationParser, IBarcodeConfigurationDetector),
// written from its callers and the parser's results.
using System.Windows.Input;

namespace ALLATO.Core.Barcode;

/// <summary>
/// The keys a barcode scanner sends before and after each barcode, as found by scanning the
/// configuration barcode.
/// </summary>
public class BarcodeConfiguration
{
    public BarcodeConfiguration(Key argPrefix, Key argSuffix)
    {
        Prefix = argPrefix;
        Suffix = argSuffix;
    }

    public Key Prefix { get; }

    public Key Suffix { get; }
}
