/*
 * Extends IRelay with a signal filter for each range and a frequency and phase reading across two
 * ranges.
 */
namespace WELVAVEX.Api
{
	public interface IPowerAnalyser : IRelay
	{
		void SetSignalFilter(CASSYRanges range, bool filter);

		FrequencyPhase GetFrequencyPhase(CASSYRanges range1, CASSYRanges range2);
	}
}
