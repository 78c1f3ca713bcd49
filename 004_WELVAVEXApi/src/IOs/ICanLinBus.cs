/*
 * Extends ICanLinFilter with a settable Raw, Bin or Hex display mode.
 */
namespace WELVAVEX.Api.IOs
{
	public interface ICanLinBus : ICanLinFilter
	{
		CanLinDisplay Display			{ get; set; }
	}
}
