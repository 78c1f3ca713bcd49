/*
 * Declares persistent integer FValue and AValue, an ear selection, a log-scale flag and a change
 * event.
 */
using System;

namespace WELVAVEX.Api.IOs
{
	public interface IHearThreshold : IPersistent
	{
		bool LogScale				{ get; }
		int FValue					{ get; set; }
		int AValue					{ get; set; }

		Ears Ears					{ get; set; }

		event EventHandler FAValueChanged;
	}
}
