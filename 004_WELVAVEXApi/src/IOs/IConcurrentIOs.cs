/*
 * Declares a read-only collection of CASSYIO inputs named ConcurrentIOs.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
	public interface IConcurrentIOs
	{
		ReadOnlyCollection<CASSYIO> ConcurrentIOs { get; }
	}
}
