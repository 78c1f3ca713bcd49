/*
 * Extends IRange with an automatic-range switch and an explicit DoAutoRange call.
 */
namespace WELVAVEX.Api.IOs
{
	public interface IAutoRange : IRange
	{
		bool AutoRange			{ get; set; }
		void DoAutoRange();
	}
}
