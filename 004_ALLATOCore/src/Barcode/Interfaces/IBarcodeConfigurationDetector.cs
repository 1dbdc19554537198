/*
 * Takes key presses one at a time and reports through its events either a detected barcode
 * configuration or a scanner setup error.
 */
using System;
using System.Windows.Input;
using ALLATO.Core.Barcode;

namespace ALLATO.Core.Barcode.Interfaces
{
	public interface IBarcodeConfigurationDetector
	{
		event Action<ScannerSetupError> ConfigurationDetectionFailed;

		event Action<BarcodeConfiguration> ConfigurationDetectionSucceeded;

		bool HandleKeyPress(Key argKey);
	}
}
