/*
 * Declares an identifier picked from a read-only list, its bit sizes, and a settable data-bit
 * start and count.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
	public interface ICanLinFilter
	{
		ReadOnlyCollection<string> Ids	{ get; }
		string Id						{ get; set; }
		int IdBits						{ get; }
		int IdBitCount					{ get; }
		int DataBitStart				{ get; set; }
		int DataBitCount				{ get; set; }
	}
}
