/*
 * Lists the copy stand stages, from none found, through calibration, to control.
 */
namespace ALLATO.Core.CopyStand
{
	public enum CopyStandCalibrationStage
	{
		NoCopyStandFound = 0,
		Calibration = 1,
		CalibrationInProgress = 2,
		CopyStandControl = 3
	}
}
