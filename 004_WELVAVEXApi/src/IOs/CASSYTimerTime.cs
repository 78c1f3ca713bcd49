using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// Time axis t of a timer box. The timer quantities of the same input write the time of each
	/// record into it (MeasuredValue and the oscilloscope values), so its values need not be
	/// equidistant; it reads nothing from the device itself. slowOscilloscope tells whether it is
	/// also recorded in the slow oscilloscope, as its timer quantities are.
	/// </summary>
	public class CASSYTimerTime : CASSYQuantity
	{
		readonly bool slowOscilloscope;

		public override bool IsSlowOscilloscopeChannel { get { return slowOscilloscope; } }
		public override bool IsFastOscilloscopeChannel { get { return true; } }
		public override bool IsAnalogTriggerChannel { get { return false; } }
		public override bool IsEdgeTriggerChannel { get { return false; } }

		public CASSYTimerTime(CASSYIO input, bool slowOscilloscope) : base(input, Resources.QuantityTime, "t")
		{
			this.slowOscilloscope = slowOscilloscope;
			Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 10, 2, 3, Units.Second));
		}

		internal override void SetMeasuredValue() { }

		internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
		{
			return OscilloscopeStates.Stopped;
		}
	}
}
