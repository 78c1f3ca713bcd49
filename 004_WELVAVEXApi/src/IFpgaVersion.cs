/*
 * Declares a read-only FPGA version as a string.
 */
namespace WELVAVEX.Api
{
	public interface IFpgaVersion
	{
		string FpgaVersion				{ get; }
	}
}
