/*
 * Declares a settable LCD brightness and a ConfigChanged event.
 */
using System;

namespace WELVAVEX.Api
{
	public interface ILcd
	{
		double LcdBrightness			{ get; set; }

		event EventHandler ConfigChanged;
	}
}
