/*
 * Declares persistent gate time, rate-sound and coincidence settings, plus a read-only flag for
 * whether coincidence is possible and its change event.
 */
using System;

namespace WELVAVEX.Api.IOs
{
	public interface IGMCoincidence : IPersistent
	{
		double GateTime				{ get; set; }
		bool SourceRateSound		{ get; set; }
		bool GMCoincidence			{ get; set; }
		bool GMCoincidencePossible	{ get; }

		event EventHandler GMCoincidencePossibleChanged;
	}
}
