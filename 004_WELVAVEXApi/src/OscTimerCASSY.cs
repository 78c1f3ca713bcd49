/*
 * Drives the oscilloscope, timer, MCA and CAN/LIN commands of a CASSY device. Each public method
 * builds a CASSYBuffer for a command number and appends its parameters. It then sends the buffer,
 * throws a CASSYException if the send fails, and reads status fields from fixed reply offsets.
 * Oscilloscope and timer state, trigger time and delay, and CAN results are cached in private
 * fields that each reply overwrites. Reset methods stage NextTxdDelay, start methods copy it into
 * TxdDelay, and both are zeroed once a stopped state is seen. The streaming reads share one loop:
 * reset the buffer, read chunks, decode, and give up after two consecutive stalled checks. Timer
 * decoding keeps per-channel tick history across calls, so successive reads continue one time
 * base.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api
{
	public abstract class OscTimerCASSY : CASSY
	{
		/// <summary>
		/// Delay staged for TxdDelay. It is copied into TxdDelay by the start methods, and by
		/// ResetTimer when run is set. It is reset to zero whenever a stop or stopped state is
		/// observed.
		/// </summary>
		private int nextTxdDelay;
		/// <summary>
		/// Last oscilloscope state; most replies overwrite it from reply byte 1.
		/// </summary>
		private OscilloscopeStates oscilloscopeStatus;
		/// <summary>
		/// Trigger time in seconds, taken from one of the two status-and-times replies; zero after
		/// a failed query.
		/// </summary>
		private double triggerTime;
		/// <summary>
		/// Offset added to trigger times, in seconds; negative for some device classes after
		/// ResetOscilloscope.
		/// </summary>
		private double triggerDelay;
		private TimerStates timerStatus;
		/// <summary>
		/// CAN results of the last FindCanMessage call: mean bit time, bit count and skipped count,
		/// all cleared at the start of each call.
		/// </summary>
		private double canBitTime;
		private int canBitCount;
		private int canSkipped;
		/// <summary>
		/// Per-channel timer history, indexed [ab &amp; 1][ef &amp; 1]. It holds the last decoded
		/// time, the record index where the last array read ended, and how many 32-bit tick wraps
		/// have been counted. Together these extend raw tick counts into a continuous time.
		/// </summary>
		private double[][] timerTimes;
		private int[][] timerStarts;
		private uint[][] timerOverflows;

		[Browsable(false)]
		[DefaultValue(0)]
		protected int NextTxdDelay
		{
			get
			{
				return nextTxdDelay;
			}
			set
			{
				nextTxdDelay = value;
			}
		}

		[Browsable(false)]
		public OscilloscopeStates OscilloscopeStatus
		{
			get
			{
				return oscilloscopeStatus;
			}
		}

		[Browsable(false)]
		public int OscilloscopeCounter
		{
			get
			{
				return GetOscilloscopeCounter();
			}
		}

		[Browsable(false)]
		public ReadOnlyCollection<int> OscilloscopeCounter2
		{
			get
			{
				return GetOscilloscopeCounter2();
			}
		}

		[Browsable(false)]
		public double TriggerTime
		{
			get
			{
				return triggerTime;
			}
		}

		[Browsable(false)]
		public double TriggerDelay
		{
			get
			{
				return triggerDelay;
			}
		}

		[Browsable(false)]
		public TimerStates TimerStatus
		{
			get
			{
				return timerStatus;
			}
		}

		[Browsable(false)]
		public double CanBitTime
		{
			get
			{
				return canBitTime;
			}
		}

		[Browsable(false)]
		public int CanBitCount
		{
			get
			{
				return canBitCount;
			}
		}

		[Browsable(false)]
		public int CanSkipped
		{
			get
			{
				return canSkipped;
			}
		}

		protected OscTimerCASSY(System.ComponentModel.IContainer container, Pids pid, CASSY leftCASSY, int indexOffset)
			: base(container, pid, leftCASSY, indexOffset)
		{
			this.oscilloscopeStatus = OscilloscopeStates.Stopped;
			this.timerStatus = TimerStates.Stopped;
			// Both dimensions have size 2 because every index is masked with & 1, so any ab or ef
			// value maps onto a valid slot.
			this.timerTimes = new double[2][];
			this.timerTimes[0] = new double[2];
			this.timerTimes[1] = new double[2];
			this.timerStarts = new int[2][];
			this.timerStarts[0] = new int[2];
			this.timerStarts[1] = new int[2];
			this.timerOverflows = new uint[2][];
			this.timerOverflows[0] = new uint[2];
			this.timerOverflows[1] = new uint[2];
		}

		/// <summary>
		/// Configures the oscilloscope with command 26 and derives the trigger delay and staged
		/// TxdDelay from dt.
		/// </summary>
		public virtual void ResetOscilloscope(double dt, int count, TriggerBits trigger, int value)
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 26, 1))
			{
				// The sample interval is sent in 10 µs units; dt = 0.0002 s gives Math.Round(20.0)
				// = 20.
				cassyBuffer.AddInt16((int)Math.Round(100000.0 * dt));
				cassyBuffer.AddInt16(count);
				cassyBuffer.AddByte((int)trigger);
				cassyBuffer.AddInt16(value);
				if (!cassyBuffer.Send())
				{
					throw new CASSYException(Resources.OscilloscopeError);
				}
			}
			// The trigger delay depends on the device class only after a successful send. For
			// example, Power with dt = 0.00002 s (below 5E-05) gives -40 µs; Profi always gives
			// -200 µs; every other class gives 0.
			switch (CASSYClassType)
			{
			case CASSYTypes.Power:
				triggerDelay = ((dt < 5E-05) ? (-4E-05) : (-5E-05));
				break;
			case CASSYTypes.Profi:
				triggerDelay = -0.0002;
				break;
			default:
				triggerDelay = 0.0;
				break;
			}
			// Sample intervals shorter than 20 µs stage a delay of 5, which takes effect at the
			// next StartOscilloscope. Longer intervals leave any earlier staged value in place.
			if (dt < 2E-05)
			{
				NextTxdDelay = 5;
			}
		}

		public void ResetOscilloscope2(double dt, int sum, int preCount, int postCount, OscilloscopeChannels mask, TriggerBits trigger, int value)
		{
			// Zeroed before the send, so it stays zero even if the send throws.
			// SetOscilloscopeStatusAndTimes2 later fills it from the device.
			triggerDelay = 0.0;
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 112, 1))
			{
				// The interval is sent in whole microseconds as 32 bits; dt = 2.5E-06 rounds to 2
				// (banker's rounding) and dt = 0.001 gives 1000.
				int microseconds = (int)Math.Round(1000000.0 * dt);
				cassyBuffer.AddInt32(microseconds);
				cassyBuffer.AddInt16(sum);
				cassyBuffer.AddInt32(preCount);
				cassyBuffer.AddInt32(postCount);
				cassyBuffer.AddByte((int)mask);
				cassyBuffer.AddByte((int)trigger);
				cassyBuffer.AddInt16(value);
				if (!cassyBuffer.Send())
				{
					throw new CASSYException(Resources.OscilloscopeError);
				}
			}
		}

		public void StartOscilloscope(bool all)
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 27, 1))
			{
				// The state is set to TriggerWaiting locally rather than read back, and only after
				// the send succeeds.
				if (cassyBuffer.Send(all))
				{
					oscilloscopeStatus = OscilloscopeStates.TriggerWaiting;
					TxdDelay = NextTxdDelay;
				}
				else
				{
					throw new CASSYException(Resources.OscilloscopeError);
				}
			}
		}

		public void StopOscilloscope(bool all)
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 28, 1))
			{
				if (!cassyBuffer.Send(all))
				{
					throw new CASSYException(Resources.OscilloscopeError);
				}
				// A failed send throws before any state changes. A successful send clears the
				// state and both delays only if the oscilloscope was not already stopped.
				if (OscilloscopeStatus != OscilloscopeStates.Stopped)
				{
					oscilloscopeStatus = OscilloscopeStates.Stopped;
					TxdDelay = (NextTxdDelay = 0);
				}
			}
		}

		private int GetOscilloscopeCounter()
		{
			int result;
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 29, 4))
			{
				if (!cassyBuffer.Send())
				{
					throw new CASSYException(Resources.OscilloscopeError);
				}
				// Reply byte 1 is the state, and bytes 2–3 hold the counter. Seeing Stopped here
				// also clears the staged and active delays.
				oscilloscopeStatus = (OscilloscopeStates)cassyBuffer.GetByte(1);
				if (OscilloscopeStatus == OscilloscopeStates.Stopped)
				{
					TxdDelay = (NextTxdDelay = 0);
				}
				result = cassyBuffer.GetInt16(2);
			}
			return result;
		}

		private ReadOnlyCollection<int> GetOscilloscopeCounter2()
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 113, 18))
			{
				if (!cassyBuffer.Send())
				{
					throw new CASSYException(Resources.OscilloscopeError);
				}
				// Reply byte 1 is the state, followed by four 32-bit counters at offsets 2, 6, 10
				// and 14. Unlike GetOscilloscopeCounter, a stopped state does not clear the delays
				// here.
				oscilloscopeStatus = (OscilloscopeStates)cassyBuffer.GetByte(1);
				return new ReadOnlyCollection<int>(new int[4]
				{
					cassyBuffer.GetInt32(2),
					cassyBuffer.GetInt32(6),
					cassyBuffer.GetInt32(10),
					cassyBuffer.GetInt32(14)
				});
			}
		}

		public void SetOscilloscopeStatusAndTimes()
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 116, 6))
			{
				if (cassyBuffer.Send())
				{
					oscilloscopeStatus = (OscilloscopeStates)cassyBuffer.GetByte(1);
					// Ticks of 0.25 µs; 4,000,000 ticks give 1.0 s.
					triggerTime = cassyBuffer.GetUInt32(2) * 2.5E-07;
					if (OscilloscopeStatus == OscilloscopeStates.Stopped)
					{
						TxdDelay = (NextTxdDelay = 0);
					}
				}
				else
				{
					// On a failed send, the state is refreshed through the counter query, which
					// may itself clear the delays. If that also fails, the state is forced to
					// Stopped. Either way the trigger time becomes zero.
					try
					{
						GetOscilloscopeCounter();
					}
					catch (CASSYException)
					{
						oscilloscopeStatus = OscilloscopeStates.Stopped;
					}
					triggerTime = 0.0;
				}
			}
		}

		public void SetOscilloscopeStatusAndTimes2()
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 117, 12))
			{
				if (cassyBuffer.Send())
				{
					oscilloscopeStatus = (OscilloscopeStates)cassyBuffer.GetByte(1);
					// A 64-bit tick count at 72,000,000 ticks per second; 36,000,000 gives 0.5 s.
					// Bytes 10–11 give the trigger delay in microseconds; 120 gives 0.00012 s.
					triggerTime = cassyBuffer.GetInt64(2) / 7.2E+07;
					triggerDelay = cassyBuffer.GetUInt16(10) / 1000000.0;
				}
				else
				{
					// Failure here resets the state and both times and throws nothing.
					oscilloscopeStatus = OscilloscopeStates.Stopped;
					triggerTime = 0.0;
					triggerDelay = 0.0;
				}
			}
		}

		public void TrimOscilloscopeArray2(int ab, CASSYRanges range, double dt)
		{
			// Command 118 or 119, chosen by the low bit of ab. A failed send leaves the state
			// unchanged and throws nothing.
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 118 + (ab & 1), 2))
			{
				cassyBuffer.AddByte((int)range);
				cassyBuffer.AddInt32((int)Math.Round(1000000.0 * dt));
				if (cassyBuffer.Send())
				{
					oscilloscopeStatus = (OscilloscopeStates)cassyBuffer.GetByte(1);
				}
			}
		}

		public short[] GetOscilloscopeArray(int ab, int start, int count, int delta)
		{
			// The command number combines both low bits of ab: 0 gives 30, 1 gives 31, 2 gives 30
			// + 80 = 110, and 3 gives 111.
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 30 + (ab & 1) + 40 * (ab & 2), 2))
			{
				cassyBuffer.AddInt16(start);
				cassyBuffer.AddInt16(count);
				cassyBuffer.AddInt16(delta);
				if (!cassyBuffer.Send())
				{
					throw new CASSYException(Resources.OscilloscopeError);
				}
				oscilloscopeStatus = (OscilloscopeStates)cassyBuffer.GetByte(1);
				if (oscilloscopeStatus == OscilloscopeStates.Stopped)
				{
					TxdDelay = (NextTxdDelay = 0);
				}
				// Bluetooth and LAN connections get the longer stall limit inside the decoder.
				return DecodeOscilloscopeArray(cassyBuffer, count, Connection == Connection.Bluetooth || Connection == Connection.Lan);
			}
		}

		public short[] GetOscilloscopeArray2(int ab, CASSYRanges range, int skip, int count)
		{
			// Command 114 or 115; the samples are selected by range, skip count and count. A
			// stopped state does not clear the delays here.
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 114 + (ab & 1), 2))
			{
				cassyBuffer.AddByte((int)range);
				cassyBuffer.AddInt32(skip);
				cassyBuffer.AddInt32(count);
				if (!cassyBuffer.Send())
				{
					throw new CASSYException(Resources.OscilloscopeError);
				}
				oscilloscopeStatus = (OscilloscopeStates)cassyBuffer.GetByte(1);
				return DecodeOscilloscopeArray(cassyBuffer, count, Connection == Connection.Bluetooth || Connection == Connection.Lan);
			}
		}

		/// <summary>
		/// Decodes a variable-length sample stream into at most count values, tracking a running
		/// value that delta entries add to. Each entry is picked by its first byte. Top three bits
		/// zero: a two-byte absolute value whose bit 12 is the sign. Byte 48: a 16-bit absolute
		/// value in the next two bytes. Pattern 00111xxx: an 11-bit delta in two bytes. High bit
		/// set: a 7-bit delta. Pattern 01xxxxxx: two 3-bit deltas. Byte 32 ends the stream. The
		/// result is trimmed to the number of values actually decoded.
		/// </summary>
		private static short[] DecodeOscilloscopeArray(CASSYBuffer buffer, int count, bool bluetooth)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			int position = 0;
			int decoded = 0;
			int value = 0;
			bool timedOut = false;
			bool finished = false;
			short[] array = new short[count];
			buffer.Reset(16384);
			do
			{
				if (buffer.Read())
				{
					try
					{
						int previous;
						do
						{
							previous = decoded;
							// Sign extension example: 0x1FFF has bit 12 set, and OR with -8192
							// gives -1, while 0x0FFF stays 4095. If the second byte has not
							// arrived yet, position stays on this entry for the next pass.
							if ((buffer.GetByte(position) & 0xE0) == 0)
							{
								if (position + 1 < buffer.InputBufferSize)
								{
									value = buffer.GetInt16(position);
									position += 2;
									if ((value & 0x1000) == 0x1000)
									{
										value |= -8192;
									}
									array[decoded++] = (short)value;
								}
							}
							else if (buffer.GetByte(position) == 48)
							{
								if (position + 2 < buffer.InputBufferSize)
								{
									value = buffer.GetInt16(position + 1);
									position += 3;
									array[decoded++] = (short)value;
								}
							}
							else if ((buffer.GetByte(position) & 0xF8) == 56)
							{
								if (position + 1 < buffer.InputBufferSize)
								{
									// The low 11 bits form a signed delta: 0x7FF becomes -1 and
									// 0x001 stays +1.
									int difference = buffer.GetInt16(position) & 0x7FF;
									if ((difference & 0x400) == 0x400)
									{
										difference |= -2048;
									}
									position += 2;
									value += difference;
									array[decoded++] = (short)value;
								}
							}
							else if ((buffer.GetByte(position) & 0x80) == 0x80)
							{
								// A single-byte delta: 0xFF gives 0x7F, bit 6 is set, so it
								// becomes -1; 0x81 gives +1.
								int difference = buffer.GetByte(position++) & 0x7F;
								if ((difference & 0x40) == 0x40)
								{
									difference |= -128;
								}
								value += difference;
								array[decoded++] = (short)value;
							}
							else if ((buffer.GetByte(position) & 0xC0) == 0x40)
							{
								// Two deltas from one byte, bits 5–3 then bits 2–0, each
								// sign-extended from its top bit. For example, 0x4F gives +1 then
								// -1, storing two samples.
								int difference = (buffer.GetByte(position) & 0x3F) >> 3;
								if ((difference & 4) == 4)
								{
									difference |= -8;
								}
								value += difference;
								array[decoded++] = (short)value;
								difference = buffer.GetByte(position++) & 7;
								if ((difference & 4) == 4)
								{
									difference |= -8;
								}
								value += difference;
								array[decoded++] = (short)value;
							}
							else
							{
								// Any other first byte decodes nothing, which ends the inner loop.
								// Only byte 32 ends the stream; otherwise reading continues until
								// a stall throws.
								finished = (buffer.GetByte(position) == 32);
							}
						}
						while (position < buffer.InputBufferSize && decoded != previous);
						// Each successful read restarts the stall timer and clears the
						// first-strike flag.
						stopwatch.Reset();
						stopwatch.Start();
						timedOut = false;
					}
					catch (IndexOutOfRangeException)
					{
						// Reading past the received bytes, or storing more than count values,
						// surfaces as a transmission error.
						throw new CASSYException(Resources.TransmissionError);
					}
				}
				else if (stopwatch.ElapsedMilliseconds > (bluetooth ? 5000 : 50))
				{
					if (timedOut)
					{
						throw new CASSYException(Resources.TransmissionError);
					}
					timedOut = true;
				}
			}
			while (!finished);
			short[] result = new short[decoded];
			Array.Copy(array, result, decoded);
			return result;
		}

		public bool GetTimerInput(int ab, int ef)
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 32 + (ab & 1), 2))
			{
				if (!cassyBuffer.Send())
				{
					throw new CASSYException(Resources.InvalidInput, ab);
				}
				// Returns bit ef of reply byte 1; with ef = 1, a byte of 0x02 gives true. A failed
				// send formats InvalidInput with ab, so ab = 0 names input 'A'.
				return (cassyBuffer.GetByte(1) & (1 << ef)) != 0;
			}
		}

		public void ResetTimer(int ab, TimerModes mode, bool run, double gateTime, int count, TimerEdges eEdge, TimerEdges fEdge)
		{
			// The history for both inputs of this channel is cleared before sending, so later
			// array reads start from zero wraps.
			timerTimes[ab & 1][0] = (timerTimes[ab & 1][1] = 0.0);
			timerStarts[ab & 1][0] = (timerStarts[ab & 1][1] = 0);
			timerOverflows[ab & 1][0] = (timerOverflows[ab & 1][1] = 0u);
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 34 + (ab & 1), 1))
			{
				// Bit 7 of the mode byte carries the run flag, so mode value 3 with run becomes
				// 131.
				cassyBuffer.AddByte((int)mode | (run ? 128 : 0));
				switch (mode)
				{
				case TimerModes.Counter:
				case TimerModes.Mca:
				case TimerModes.GMCoincidence:
					// Gate time in 10 ms units: 1.5 s gives 150. Every branch of this switch
					// appends exactly four bytes after the mode byte.
					cassyBuffer.AddInt32((int)Math.Round(gateTime * 100.0));
					break;
				case TimerModes.Recorder:
				case TimerModes.RecorderE:
				case TimerModes.RecorderF:
				case TimerModes.Lin:
					cassyBuffer.AddInt16(count);
					cassyBuffer.AddByte((int)eEdge);
					cassyBuffer.AddByte((int)fEdge);
					break;
				case TimerModes.RecorderUS:
					cassyBuffer.AddInt16(count);
					cassyBuffer.AddByte((int)Math.Round(gateTime * 100.0));
					cassyBuffer.AddByte((int)eEdge);
					break;
				case TimerModes.Can:
					cassyBuffer.AddInt16(count);
					cassyBuffer.AddByte((int)eEdge);
					cassyBuffer.AddByte(0);
					// CAN mode stages a delay of 5, which becomes active immediately if run is
					// set, or later through StartTimer.
					NextTxdDelay = 5;
					break;
				default:
					cassyBuffer.AddInt16(0);
					cassyBuffer.AddInt16(0);
					break;
				}
				if (!cassyBuffer.Send(200))
				{
					throw new CASSYException(Resources.TimerError);
				}
				if (run)
				{
					TxdDelay = NextTxdDelay;
				}
			}
		}

		public void ResetTimer2(int ab, TimerModes mode, bool run, double gateTime, int count, TimerEdges eEdge, TimerEdges fEdge)
		{
			timerTimes[ab & 1][0] = (timerTimes[ab & 1][1] = 0.0);
			timerStarts[ab & 1][0] = (timerStarts[ab & 1][1] = 0);
			timerOverflows[ab & 1][0] = (timerOverflows[ab & 1][1] = 0u);
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 120 + (ab & 1), 1))
			{
				// Same layout as ResetTimer but sent as command 120/121, with a 32-bit count.
				// Every branch appends six bytes. It neither stages nor applies any TxdDelay.
				cassyBuffer.AddByte((int)mode | (run ? 128 : 0));
				switch (mode)
				{
				case TimerModes.Counter:
				case TimerModes.Mca:
				case TimerModes.GMCoincidence:
					cassyBuffer.AddInt32((int)Math.Round(gateTime * 100.0));
					cassyBuffer.AddByte(0);
					cassyBuffer.AddByte(0);
					break;
				case TimerModes.Recorder:
				case TimerModes.RecorderE:
				case TimerModes.RecorderF:
				case TimerModes.Lin:
					cassyBuffer.AddInt32(count);
					cassyBuffer.AddByte((int)eEdge);
					cassyBuffer.AddByte((int)fEdge);
					break;
				case TimerModes.RecorderUS:
					cassyBuffer.AddInt32(count);
					cassyBuffer.AddByte((int)Math.Round(gateTime * 100.0));
					cassyBuffer.AddByte((int)eEdge);
					break;
				case TimerModes.Can:
					cassyBuffer.AddInt32(count);
					cassyBuffer.AddByte((int)eEdge);
					cassyBuffer.AddByte(0);
					break;
				default:
					cassyBuffer.AddInt32(0);
					cassyBuffer.AddInt16(0);
					break;
				}
				if (!cassyBuffer.Send(200))
				{
					throw new CASSYException(Resources.TimerError);
				}
			}
		}

		public void ResetMcaCoincidenceTimer(int ab, int e1, int e2, int dt1, int dt2)
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 34 + (ab & 1), 1))
			{
				// Uses the same command as ResetTimer with a fixed mode byte of 7. The levels are
				// sent divided by 8 (integer division), so 100 becomes 12. This does not clear the
				// channel's timer history.
				cassyBuffer.AddByte(7);
				cassyBuffer.AddByte(e1 / 8);
				cassyBuffer.AddByte(e2 / 8);
				cassyBuffer.AddByte(dt1);
				cassyBuffer.AddByte(dt2);
				if (!cassyBuffer.Send(200))
				{
					throw new CASSYException(Resources.TimerError);
				}
			}
		}

		public void StartTimer(bool all)
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 37, 1))
			{
				if (cassyBuffer.Send(all))
				{
					TxdDelay = NextTxdDelay;
				}
				else
				{
					throw new CASSYException(Resources.TimerError);
				}
			}
		}

		public void StopTimer(bool all)
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 38, 1))
			{
				if (!cassyBuffer.Send(all))
				{
					throw new CASSYException(Resources.TimerError);
				}
				// As with the oscilloscope, the state and delays are cleared only if the timer was
				// not already stopped. A failed send throws first.
				if (TimerStatus != TimerStates.Stopped)
				{
					timerStatus = TimerStates.Stopped;
					TxdDelay = (NextTxdDelay = 0);
				}
			}
		}

		[CLSCompliant(false)]
		public TimerCounter GetTimerCounter(int ab)
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 39 + (ab & 1), 11))
			{
				if (!cassyBuffer.Send())
				{
					throw new CASSYException(Resources.TimerError);
				}
				// The reply holds the mode in byte 1 and the state in byte 2. The state is trusted
				// only for counter-type modes and is marked Invalid otherwise. Bytes 3–6 are the
				// gate time in 10 ms units (150 gives 1.5 s); bytes 7–10 are the count.
				TimerModes mode = (TimerModes)cassyBuffer.GetByte(1);
				if (mode == TimerModes.Counter || mode == TimerModes.Mca || mode == TimerModes.GMCoincidence)
				{
					timerStatus = (TimerStates)cassyBuffer.GetByte(2);
				}
				else
				{
					timerStatus = TimerStates.Invalid;
				}
				return new TimerCounter(cassyBuffer.GetUInt32(3) / 100.0, cassyBuffer.GetUInt32(7));
			}
		}

		public TimerRecorder GetTimerRecorder(int ab)
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 39 + (ab & 1), 11))
			{
				if (!cassyBuffer.Send())
				{
					throw new CASSYException(Resources.TimerError);
				}
				int mode = cassyBuffer.GetByte(1);
				// The accepted modes are numeric values 3–5 and 8–10. The time is reported in 0.25
				// µs ticks, followed by two 16-bit values.
				if ((mode >= 3 && mode <= 5) || (mode >= 8 && mode <= 10))
				{
					timerStatus = (TimerStates)cassyBuffer.GetByte(2);
				}
				else
				{
					timerStatus = TimerStates.Invalid;
				}
				return new TimerRecorder(cassyBuffer.GetUInt32(3) * 2.5E-07, cassyBuffer.GetInt16(7), cassyBuffer.GetInt16(9));
			}
		}

		public TimerBmw GetTimerBmw(int ab)
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 39 + (ab & 1), 11))
			{
				if (!cassyBuffer.Send())
				{
					throw new CASSYException(Resources.TimerError);
				}
				TimerModes mode = (TimerModes)cassyBuffer.GetByte(1);
				if (mode == TimerModes.Bmw || mode == TimerModes.RotMot)
				{
					timerStatus = (TimerStates)cassyBuffer.GetByte(2);
				}
				else
				{
					timerStatus = TimerStates.Invalid;
				}
				// The 32-bit tick count is extended by the stored wrap count of slot [ab & 1][0],
				// which is the same slot that array reads for input 0 use.
				double time = (cassyBuffer.GetUInt32(3) + timerOverflows[ab & 1][0] * 65536.0 * 65536.0) * 2.5E-07;
				// A time lower than the previous one means the counter wrapped, so 2^32 × 0.25 µs
				// = 1073.741824 s is added. For example, after 1073.7 s a raw time of 0.1 s
				// becomes 1073.841824 s, and later calls include the wrap through the stored
				// count.
				if (time < timerTimes[ab & 1][0])
				{
					timerOverflows[ab & 1][0]++;
					time += 1073.741824;
				}
				timerTimes[ab & 1][0] = time;
				double value = cassyBuffer.GetInt32(7);
				// Mode byte 2 scales the 32-bit value by 1/1000. Any other mode scales it by 0.18,
				// so 1000 gives 180.
				if (cassyBuffer.GetByte(1) == 2)
				{
					value /= 1000.0;
				}
				else
				{
					value *= 0.18;
				}
				return new TimerBmw(time, value);
			}
		}

		public TimerRecord[] GetTimerArray(int ab, int ef, int start, int count)
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 41 + (ab & 1), 2))
			{
				cassyBuffer.AddByte(ef);
				cassyBuffer.AddInt16(start);
				cassyBuffer.AddInt16(count);
				if (!cassyBuffer.Send())
				{
					throw new CASSYException(Resources.TimerError);
				}
				timerStatus = (TimerStates)cassyBuffer.GetByte(1);
				// The first record is chosen by start, and ticks are 0.25 µs.
				return DecodeTimerArray(cassyBuffer, ab, ef, start, count, 2.5E-07, Connection == Connection.Bluetooth || Connection == Connection.Lan);
			}
		}

		public TimerRecord[] GetTimerArray2(int ab, int ef, int count)
		{
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 122 + (ab & 1), 2))
			{
				cassyBuffer.AddByte(ef);
				cassyBuffer.AddInt16(count);
				if (!cassyBuffer.Send())
				{
					throw new CASSYException(Resources.TimerError);
				}
				timerStatus = (TimerStates)cassyBuffer.GetByte(1);
				// No start index is sent, and start 0 is passed, so each call resets this input's
				// history. Ticks are 1/72,000,000 s.
				return DecodeTimerArray(cassyBuffer, ab, ef, 0, count, 1.3888888888888889E-08, Connection == Connection.Bluetooth || Connection == Connection.Lan);
			}
		}

		/// <summary>
		/// Decodes timer records into absolute times. It continues from the stored wrap count and
		/// last time of [ab &amp; 1][ef &amp; 1] when start continues where the previous read
		/// ended. Each record is a tag byte (its low 7 bits + 1 is the edge) followed by a 32-bit
		/// tick count. If the tag's high bit is set, a 32-bit wrap count comes before the ticks and
		/// replaces the stored one.
		/// </summary>
		private TimerRecord[] DecodeTimerArray(CASSYBuffer buffer, int ab, int ef, int start, int count, double resolution, bool bluetooth)
		{
			if (start == 0)
			{
				timerTimes[ab & 1][ef & 1] = 0.0;
				timerStarts[ab & 1][ef & 1] = 0;
				timerOverflows[ab & 1][ef & 1] = 0u;
			}
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			int position = 0;
			int decoded = 0;
			bool timedOut = false;
			bool finished = false;
			// A time decrease counts as a wrap only when this read starts at or after the previous
			// read's end. For a re-read of earlier records, the stored wrap count is used
			// unchanged.
			bool continued = start >= timerStarts[ab & 1][ef & 1];
			TimerRecord[] array = new TimerRecord[count];
			buffer.Reset(16384);
			do
			{
				if (buffer.Read())
				{
					try
					{
						int previous;
						do
						{
							previous = decoded;
							// A plain record needs five bytes; with fewer received, the code
							// checks for the 0xFF end marker instead.
							if (position + 4 < buffer.InputBufferSize)
							{
								TimerEdges timerEdges = (TimerEdges)((buffer.GetByte(position) & 0x7F) + 1);
								if ((buffer.GetByte(position) & 0x80) != 0)
								{
									// A prefixed record needs nine bytes. If they have not all
									// arrived, the loop breaks without consuming the record, so it
									// is retried after the next read.
									if (position + 8 >= buffer.InputBufferSize)
									{
										break;
									}
									timerOverflows[ab & 1][ef & 1] = buffer.GetUInt32(position + 1);
									timerTimes[ab & 1][ef & 1] = 0.0;
									position += 4;
								}
								double time = buffer.GetUInt32(position + 1) * resolution;
								position += 5;
								if (continued && time < timerTimes[ab & 1][ef & 1])
								{
									timerOverflows[ab & 1][ef & 1]++;
								}
								timerTimes[ab & 1][ef & 1] = time;
								// Absolute time = ticks × resolution + 2^32 × resolution × wraps.
								// With 0.25 µs ticks, one wrap adds 1073.741824 s.
								array[decoded++] = new TimerRecord(timerEdges, time + 4.294967296E+09 * resolution * timerOverflows[ab & 1][ef & 1]);
							}
							else
							{
								finished = (buffer.GetByte(position) == byte.MaxValue);
							}
						}
						while (position < buffer.InputBufferSize && decoded != previous);
						stopwatch.Reset();
						stopwatch.Start();
						timedOut = false;
					}
					catch (IndexOutOfRangeException)
					{
						throw new CASSYException(Resources.TransmissionError);
					}
				}
				else if (stopwatch.ElapsedMilliseconds > (bluetooth ? 5000 : 50))
				{
					if (timedOut)
					{
						throw new CASSYException(Resources.TransmissionError);
					}
					timedOut = true;
				}
			}
			while (!finished);
			TimerRecord[] result = new TimerRecord[decoded];
			Array.Copy(array, result, decoded);
			// Records where this read ended, so a following call with start equal to this value
			// continues the same time base.
			timerStarts[ab & 1][ef & 1] = start + decoded;
			return result;
		}

		[CLSCompliant(false)]
		public ushort[] GetMcaArray(int ab, int start, int count, int delta, int sum)
		{
			// Command 60/61 returns histogram counts in a format like the oscilloscope stream, but
			// without deltas. A tag byte with its top three bits zero carries a 16-bit count, a
			// high-bit byte carries a 7-bit count, pattern 01xxxxxx carries two 3-bit counts, and
			// byte 32 ends the stream.
			bool bluetooth = Connection == Connection.Bluetooth || Connection == Connection.Lan;
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 60 + (ab & 1), 2))
			{
				cassyBuffer.AddInt16(start);
				cassyBuffer.AddInt16(count);
				cassyBuffer.AddInt16(delta);
				cassyBuffer.AddByte(sum);
				if (!cassyBuffer.Send())
				{
					throw new CASSYException(Resources.MCAError);
				}
				timerStatus = (TimerStates)cassyBuffer.GetByte(1);
				Stopwatch stopwatch = new Stopwatch();
				stopwatch.Start();
				int position = 0;
				int decoded = 0;
				bool timedOut = false;
				bool finished = false;
				ushort[] array = new ushort[count];
				cassyBuffer.Reset(16384);
				do
				{
					if (cassyBuffer.Read())
					{
						try
						{
							int previous;
							do
							{
								previous = decoded;
								if ((cassyBuffer.GetByte(position) & 0xE0) == 0)
								{
									if (position + 1 < cassyBuffer.InputBufferSize)
									{
										array[decoded++] = cassyBuffer.GetUInt16(position);
										position += 2;
									}
								}
								else if ((cassyBuffer.GetByte(position) & 0x80) == 0x80)
								{
									array[decoded++] = (ushort)(cassyBuffer.GetByte(position++) & 0x7F);
								}
								else if ((cassyBuffer.GetByte(position) & 0xC0) == 0x40)
								{
									// Byte 0x5A yields two counts: (0x1A >> 3) = 3 and 0x5A & 7 =
									// 2.
									array[decoded++] = (ushort)((cassyBuffer.GetByte(position) & 0x3F) >> 3);
									array[decoded++] = (ushort)(cassyBuffer.GetByte(position++) & 7);
								}
								else
								{
									finished = (cassyBuffer.GetByte(position) == 32);
								}
							}
							while (position < cassyBuffer.InputBufferSize && decoded != previous);
							stopwatch.Reset();
							stopwatch.Start();
							timedOut = false;
						}
						catch (IndexOutOfRangeException)
						{
							throw new CASSYException(Resources.TransmissionError);
						}
					}
					else if (stopwatch.ElapsedMilliseconds > (bluetooth ? 5000 : 50))
					{
						if (timedOut)
						{
							throw new CASSYException(Resources.TransmissionError);
						}
						timedOut = true;
					}
				}
				while (!finished);
				// Unlike the other decoders, this one requires exactly count values and throws a
				// transmission error on a shortfall.
				if (decoded != count)
				{
					throw new CASSYException(Resources.TransmissionError);
				}
				return array;
			}
		}

		/// <summary>
		/// Searches for a CAN frame starting at offset and returns its bits. The offset is passed
		/// by reference, so the caller's value advances by the amount the device reports.
		/// </summary>
		public bool[] FindCanMessage(int ab, ref int offset, int id, int bits)
		{
			bool bluetooth = Connection == Connection.Bluetooth || Connection == Connection.Lan;
			using (CASSYBuffer cassyBuffer = new CASSYBuffer(this, 62 + (ab & 1), 9))
			{
				cassyBuffer.AddInt16(offset);
				cassyBuffer.AddInt16(id);
				cassyBuffer.AddByte(bits);
				canBitCount = 0;
				canBitTime = 0.0;
				canSkipped = 0;
				// The CAN results were cleared before this send, so a failed send leaves them at
				// zero.
				if (!cassyBuffer.Send(500))
				{
					throw new CASSYException(Resources.CANBusError);
				}
				timerStatus = (TimerStates)cassyBuffer.GetByte(1);
				// Any state other than the default clears the staged and active delays.
				if (TimerStatus != default(TimerStates))
				{
					TxdDelay = (NextTxdDelay = 0);
				}
				offset += cassyBuffer.GetUInt16(2);
				canBitCount = cassyBuffer.GetByte(4);
				if (canBitCount > 0)
				{
					// Mean bit time = total duration in µs ÷ bit count: 1000 µs over 10 bits gives
					// 1E-04 s. The check avoids dividing by zero when no bits were found.
					canBitTime = 1E-06 * cassyBuffer.GetUInt16(5) / CanBitCount;
				}
				canSkipped = cassyBuffer.GetUInt16(7);
				Stopwatch stopwatch = new Stopwatch();
				stopwatch.Start();
				int position = 0;
				bool timedOut = false;
				// The bit count comes from one byte, so at most 255 bits are returned.
				bool[] array = new bool[canBitCount];
				cassyBuffer.Reset(16384);
				do
				{
					if (cassyBuffer.Read())
					{
						do
						{
							int value = cassyBuffer.GetByte(position);
							for (int i = 0; i < 8; i++)
							{
								if (8 * position + i < canBitCount)
								{
									// Bits are unpacked most significant first: 0xA0 gives true,
									// false, true, false, followed by four false values. Bits
									// beyond the reported count are ignored.
									array[8 * position + i] = (value & (0x80 >> i)) != 0;
								}
							}
							position++;
						}
						while (position < cassyBuffer.InputBufferSize);
						stopwatch.Reset();
						stopwatch.Start();
						timedOut = false;
					}
					else if (stopwatch.ElapsedMilliseconds > (bluetooth ? 5000 : 50))
					{
						if (timedOut)
						{
							throw new CASSYException(Resources.TransmissionError);
						}
						timedOut = true;
					}
				}
				while (position < (CanBitCount + 7) / 8);
				return array;
			}
		}

		/// <summary>
		/// Scans timer records of input 0 in blocks of 20, starting at offset, and pairs
		/// consecutive records. A gap above 1000 s drops sync. A gap of at least 0.55 ms marks a
		/// frame boundary: if a frame has already been collected while in sync, its times are
		/// returned; otherwise collection restarts. While in sync, both times of each pair are
		/// kept.
		/// </summary>
		public double[] FindLinMessage(int ab, ref int offset, ref bool sync)
		{
			int startOffset = offset;
			List<double> list = new List<double>();
			int index;
			do
			{
				index = 0;
				TimerRecord[] timerArray = GetTimerArray(ab, 0, offset, 20);
				while (index < timerArray.Length - 1)
				{
					double gap = timerArray[index + 1].Time - timerArray[index].Time;
					if (gap > 1000.0)
					{
						sync = false;
					}
					else
					{
						if (gap >= 0.00055)
						{
							if (sync && list.Count > 0)
							{
								// Offset moves to the boundary pair, so the next call begins with
								// that pair and starts the next frame from there.
								offset += index;
								return list.ToArray();
							}
							list.Clear();
							sync = true;
						}
						if (sync)
						{
							list.Add(timerArray[index].Time);
							list.Add(timerArray[index + 1].Time);
						}
					}
					// Pairs are consumed two records at a time. A block of 20 ends with index 20,
					// and a block of 5 ends with index 4, leaving its unpaired last record to be
					// read again.
					index += 2;
				}
				offset += index;
			}
			while (index != 0 && offset - startOffset <= 100);
			// With no frame found, sync is true only if no records were consumed at all, and an
			// empty array is returned.
			sync = offset == startOffset;
			return new double[0];
		}
	}
}
