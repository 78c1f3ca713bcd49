/*
 * Extends IDragValue with decimals, a unit, and range and value change events.
 */
using System;

namespace WELVAVEX.Api.IOs
{
	public interface IEditValue : IDragValue
	{
		int Dec						{ get; }
		string Unit					{ get; }

		event EventHandler RangeChanged;
		event EventHandler ValueChanged;
	}
}
