/*
 * Declares a machine model with read-only frequency, voltage and rpm limits and clearance and
 * commutation flags. It has settable nominal ratings, pole pairs, gear factor and commutation
 * type. Init takes a ConverterController and returns a bool, and MachineChanged reports changes.
 */
using System;

namespace WELVAVEX.Api.IOs
{
	public interface ICcMachine
	{
		double MaxAllowedFrequency		{ get; }
		double MaxAllowedVoltage		{ get; }
		double MaxAllowedRpm			{ get; }
		bool Clearance					{ get; }
		bool HasCommutation				{ get; }

		bool IsGridDC					{ get; set; }
		bool UseVoltPerRpm				{ get; set; }
		double NominalVoltage			{ get; set; }
		double NominalCurrent			{ get; set; }
		double NominalCosPhi			{ get; set; }
		int PolePairs					{ get; set; }
		double NominalFrequency			{ get; set; }
		double NominalRpm				{ get; set; }
		double GearFactor				{ get; set; }
		CcMotorCommutation MotorCommutation	{ get; set; }

		bool Init(ConverterController converterController);

		event EventHandler MachineChanged;
	}
}
