/*
 * Declares a function generator with its init state, run state and counter. It offers DAC, output
 * and limit access for each output, keyed by xy and CASSYRanges. Further calls set up a waveform,
 * send a user waveform array as shorts, and start or stop one generator or all of them.
 */
namespace WELVAVEX.Api
{
	public interface IFunctionGenerator
	{
		FunctionGeneratorInitStates FunctionGeneratorInitStatus	{ get; set; }
		FunctionGeneratorStates FunctionGeneratorStatus			{ get; }
		int FunctionGeneratorCounter							{ get; }

		void SetDac(int xy, CASSYRanges range, int value);
		double GetOutput(int xy, CASSYRanges range);
		void SetOutput(int xy, CASSYRanges range, double value);
		double GetMinLimit(int xy, CASSYRanges range);
		double GetMaxLimit(int xy, CASSYRanges range);
		void SetLimits(int xy, CASSYRanges range, double min, double max);

		void InitFunctionGenerator(Waveforms waveform, double frequency, int amplitude, int offset, int ratio);
		int SendWaveformArray(short[] waveArray);
		void StartFunctionGenerator(bool all);
		void StopFunctionGenerator(bool all);
	}
}
