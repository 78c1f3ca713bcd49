/*
 * Declares a settable touch sensitivity and a ConfigChanged event.
 */
using System;

namespace WELVAVEX.Api
{
	public interface ITouch
	{
		double TouchSensitivity			{ get; set; }

		event EventHandler ConfigChanged;
	}
}
