/*
 * Declares a settable serial number, a validity flag and ConfigChanged.
 */
using System;

namespace WELVAVEX.Api
{
	public interface ISerialNumber
    {
		bool				Valid				{ get; }
		int					SerialNumber		{ get; set; }

		event EventHandler ConfigChanged;
	}
}
