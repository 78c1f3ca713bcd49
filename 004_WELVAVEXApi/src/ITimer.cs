/*
 * Declares timers for each input ab. ITimer resets a timer with a mode, gate time, count and
 * edges, or resets it for MCA coincidence, and starts or stops one timer or all. It returns
 * counter, recorder, BMW and record results, MCA arrays of ushort, and CAN or LIN messages found
 * from a ref offset. ITimer2 repeats the reset without defaults and reads records without a start
 * index.
 */
using System;

namespace WELVAVEX.Api
{
	/// <summary>
	/// CLSCompliant(false) is needed because GetMcaArray returns ushort[], and unsigned types are
	/// outside the CLS.
	/// </summary>
	[CLSCompliant(false)]
	public interface ITimer
	{
		TimerStates TimerStatus			{ get; }
		double CanBitTime				{ get; }
		int CanBitCount					{ get; }
		int CanSkipped					{ get; }

		bool GetTimerInput(int ab, int ef);
		/// <summary>
		/// Modes with a gate (Counter, Mca, GMCoincidence) need no count and no edges.
		/// </summary>
		void ResetTimer(int ab, TimerModes mode, bool run, double gateTime, int count = 0, TimerEdges eEdge = TimerEdges.Off, TimerEdges fEdge = TimerEdges.Off);
		void ResetMcaCoincidenceTimer(int ab, int e1, int e2, int dt1, int dt2);
		void StartTimer(bool all);
		void StopTimer(bool all);

		TimerCounter GetTimerCounter(int ab);
		TimerRecorder GetTimerRecorder(int ab);
		TimerBmw GetTimerBmw(int ab);
        TimerRecord[] GetTimerArray(int ab, int ef, int start, int count);
        ushort[] GetMcaArray(int ab, int start, int count, int delta, int sum);
		bool[] FindCanMessage(int ab, ref int offset, int id, int bits);
		double[] FindLinMessage(int ab, ref int offset, ref bool sync);
	}

	[CLSCompliant(false)]
	public interface ITimer2 : ITimer
    {
		void ResetTimer2(int ab, TimerModes mode, bool run, double gateTime, int count, TimerEdges eEdge, TimerEdges fEdge);
        TimerRecord[] GetTimerArray2(int ab, int ef, int count);
	}
}
