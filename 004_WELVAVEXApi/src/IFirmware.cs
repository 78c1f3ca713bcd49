/*
 * Declares read-only validity, open and power state, product id, type and class type, and
 * hardware, firmware and ROM versions. It also has settable I2C sensor-box and firmware-status
 * properties and a ConfigChanged event.
 */
using System;

namespace WELVAVEX.Api
{
	public interface IFirmware
    {
		bool				Valid				{ get; }
		bool				IsOpen				{ get; }
		bool				PowerGood			{ get; }
		bool				I2CSensorBoxes		{ get; set; }

		Pids				Pid					{ get; }
		CASSYTypes			CASSYType			{ get; }
		CASSYTypes			CASSYClassType		{ get; }
		int					HardwareVersion		{ get; }
		int					FirmwareVersion		{ get; }
		int					RomVersion			{ get; }
		FirmwareStates		FirmwareStatus		{ get; set; }

		event EventHandler ConfigChanged;
	}
}
