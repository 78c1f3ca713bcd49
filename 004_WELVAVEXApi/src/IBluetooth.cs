/*
 * Declares the Bluetooth open and connecting state and class type, a settable address and name, a
 * drawing call taking graphics, font and size, and two change events.
 */
using System;
using System.Drawing;

namespace WELVAVEX.Api
{
	public interface IBluetooth
	{
		bool IsOpen						{ get; }
		bool IsConnecting				{ get; }
		CASSYTypes CASSYClassType		{ get; }

		long BluetoothAddress			{ get; set; }
		string BluetoothName			{ get; set; }

		void DrawGraphic(Graphics graphics, Font font, Size size);

		event EventHandler ConfigChanged;
		event EventHandler BluetoothNameChanged;
	}
}
