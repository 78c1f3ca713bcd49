using System;
using System.Linq;

namespace WELVAVEX.Api.IOs
{
	public partial class CASSYIOs
	{
		/// <summary>
		/// Ends the wait for a trigger with pretrigger: of the values recorded while waiting, only
		/// the last PretriggerCount stay, and the times are counted from the trigger at triggerTime
		/// (s since OscilloscopeStartTime), which becomes the start, so the kept values have
		/// negative times. Example: times 0 to 0.5 s at 0.1 s, pretrigger 2 and the trigger at
		/// 0.45 s keep -0.05 s and 0.05 s.
		/// </summary>
		public void KeepPretriggerValues(double triggerTime) {
			int drop = Math.Max(0, times.Count - pretriggerCount);
			var kept = times.Skip(drop).Select(t => t - triggerTime).ToList();
			foreach (var io in this) {
				foreach (var quantity in io) {
					var values = quantity.values.Skip(drop).ToList();
					quantity.values.Clear();
					quantity.values.AddRange(values);
				}
			}
			oscilloscopeStartTime = OscilloscopeStartTime.AddSeconds(triggerTime);
			times.Clear();
			foreach (var time in kept) {
				times.Add(time);
			}
		}
	}
}
