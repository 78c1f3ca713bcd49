/*
 * Declares a date and time that can be read and set.
 */
using System;

namespace WELVAVEX.Api
{
	public interface IClock
	{
		DateTime DateTime				{ get; set; }
	}
}
