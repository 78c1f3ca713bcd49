/*
 * Extends IRateSound with a settable Source value.
 */
namespace WELVAVEX.Api
{
	public interface ISource : IRateSound
	{
		double Source					{ get; set; }
	}
}
