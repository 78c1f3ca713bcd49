/*
 * Declares delegates for a parameterless action, a double calculator and a sensor-IO factory.
 */
namespace WELVAVEX.Api.IOs
{
	internal delegate void ActionWithoutParameters();

	public delegate double Calculator();

	public delegate CASSYIO CreateSensorIO(CASSY cassy, int index, int sensorBox, bool labm);
}
