/*
 * Exposes read-only identification strings for the copy stand device.
 */
namespace ALLATO.Core.CopyStand.Interfaces
{
	public interface ICopyStandInformationProvider
	{
		string ManufacturerName { get; }

		string Model { get; }

		string SerialNumber { get; }

		string FirmwareVersion { get; }
	}
}
