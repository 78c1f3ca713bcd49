/*
 * Declares NativeMethods, a static class with no members, under Ports.
 */
namespace WELVAVEX.Api.Ports
{
	public static class NativeMethods
	{
	}
}
