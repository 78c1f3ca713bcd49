/*
 * Declares two oscilloscope contracts. IOscilloscope resets a capture from an interval, count,
 * trigger bits and value, starts or stops one unit or all, refreshes the status and trigger times,
 * and reads raw short samples for each input ab. IOscilloscope2 adds pre- and post-trigger counts,
 * a channel mask and a sum. It also adds reads that take a range and a skip count, trimming, and a
 * counter for each channel.
 */
namespace WELVAVEX.Api
{
	public interface IOscilloscope
	{
		OscilloscopeStates OscilloscopeStatus	{ get; }
		int OscilloscopeCounter					{ get; }
		double TriggerTime						{ get; }
		double TriggerDelay						{ get; }

		void ResetOscilloscope(double dt, int count, TriggerBits trigger, int value);
		void StartOscilloscope(bool all);
		void StopOscilloscope(bool all);
		void SetOscilloscopeStatusAndTimes();
		short[] GetOscilloscopeArray(int ab, int start, int count, int delta);
	}

	public interface IOscilloscope2 : IOscilloscope
    {
		int MaxPretriggerCount					{ get; }
		System.Collections.ObjectModel.ReadOnlyCollection<int> OscilloscopeCounter2	{ get; }

		void ResetOscilloscope2(double dt, int sum, int preCount, int postCount, OscilloscopeChannels mask, TriggerBits trigger, int value);
		void SetOscilloscopeStatusAndTimes2();
		short[] GetOscilloscopeArray2(int ab, CASSYRanges range, int skip, int count);
		void TrimOscilloscopeArray2(int ab, CASSYRanges range, double dt);
	}
}
