/*
 * Declares setting a DAC's input and gain, and its voltage, for each xy index.
 */
namespace WELVAVEX.Api
{
	public interface IDacModes
	{
		void SetDacMode(int xy, DacInput input, DacGain gain);

		void SetDacVoltage(int xy, double value);
	}
}
