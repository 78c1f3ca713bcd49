/*
 * Declares LED visibility, scheme and brightness, a sensor-box lookup for each input ab, and
 * ConfigChanged.
 */
using System;

namespace WELVAVEX.Api
{
	public interface ILeds
	{
		bool LedsVisible				{ get; set; }
		LedScheme LedScheme				{ get; set; }
		double LedBrightness			{ get; set; }

		int GetSensorBox(int ab, int expectedSensorBox);

		event EventHandler ConfigChanged;
	}
}
