/*
 * Declares a settable measured value and whether dropping a value is allowed.
 */
namespace WELVAVEX.Api.IOs
{
	public interface IDragValue
	{
		bool AllowDrop				{ get; }
		double MeasuredValue		{ get; set; }
	}
}
