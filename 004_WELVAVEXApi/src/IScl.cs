/*
 * Declares setting the SCL flag for input ab.
 */
namespace WELVAVEX.Api
{
	public interface IScl
	{
		void SetScl(int ab, bool value);
	}
}
