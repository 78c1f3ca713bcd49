/*
 * Declares a read-only NTC temperature and high and low NiCrNi temperatures.
 */
namespace WELVAVEX.Api
{
	public interface INiCrNi
	{
		double NtcTemperature			{ get; }
		double NiCrNiHighTemperature	{ get; }
		double NiCrNiLowTemperature		{ get; }
	}
}
