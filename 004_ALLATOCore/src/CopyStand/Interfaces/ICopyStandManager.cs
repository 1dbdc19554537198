/*
 * Operates a copy stand device. It joins initialization and device information with connection,
 * calibration, position, speed, stop limit and PPI settings, and it raises events on connect or
 * disconnect and on property changes. Positions exist both in the selected length unit and in
 * millimeters, and two methods convert between them. Movement either goes to the target position
 * or steps up and down by move type until StopMove.
 */
using System.Drawing;
using ALLATO.Core.CopyStand;

namespace ALLATO.Core.CopyStand.Interfaces
{
	public interface ICopyStandManager : ICopyStandInitializer, ICopyStandInformationProvider
	{
		event CopyStandDelegates.CopyStandConnectedDisconnected CopyStandConnectedDisconnectedEvent;

		event CopyStandDelegates.CopyStandPropertyChanged CopyStandPropertyChangedEvent;

		LengthUnits SelectedLengthUnit { get; set; }

		bool IsCopyStandConnected();

		bool IsCopyStandCalibrated { get; }

		double CurrentPosition { get; }

		double CurrentPositionMillimeter { get; }

		double TargetPositionMillimeter { get; }

		/// <summary>
		/// UpDownDirections values are +1 and -1, so the direction can be used as a sign.
		/// </summary>
		UpDownDirections PositiveDirection { get; }

		bool CopyStandMoving { get; }

		double TargetPosition { get; set; }

		double TargetPPI { get; set; }

		double CurrentPPI { get; }

		PointF PPIpoint1 { get; set; }

		PointF PPIpoint2 { get; set; }

		uint SpeedFast { get; set; }

		uint SpeedSlow { get; set; }

		/// <summary>
		/// Each stop is wrapped in ICopyStandBasicProperty, so it carries an enabled flag beside
		/// its value.
		/// </summary>
		ICopyStandBasicProperty<double> VirtualStopLower { get; set; }

		ICopyStandBasicProperty<double> VirtualStopUpper { get; set; }

		ICopyStandBasicProperty<double> HardStopLower { get; set; }

		ICopyStandBasicProperty<double> HardStopUpper { get; set; }

		bool EnablePPIinterpolation { get; set; }

		bool MoveToTarget();

		void StartStopCalibration(bool argStart);

		void MoveUp(CopyStandMoveType argMoveType);

		void MoveDown(CopyStandMoveType argMoveType);

		void StopMove();

		void SetCurrentPosition(double argValue);

		void SetZeroPosition(bool argValue);

		void SetPositiveDirecion(UpDownDirections argDirection);

		double ConvertFromMillimetersToSelectedUnit(double argValue);

		double ConvertFromSelectedUnitToMilimeters(double argValue);
	}
}
