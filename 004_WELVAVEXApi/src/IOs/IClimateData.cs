/*
 * Declares reading and writing climate values as a double array.
 */
namespace WELVAVEX.Api.IOs
{
	public interface IClimateData
	{
		double[] GetClimateData();
		void SetClimateData(double[] calValues);
	}
}
