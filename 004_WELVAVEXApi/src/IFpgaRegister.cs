/*
 * Declares reading and writing an FPGA register by its integer address.
 */
namespace WELVAVEX.Api
{
	public interface IFpgaRegister
	{
		int GetFpgaRegister(int address);
		void SetFpgaRegister(int address, int value);
	}
}
