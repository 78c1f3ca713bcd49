/*
 * Integrates a source quantity over time. In slow oscilloscope mode, each reading adds a trapezoid
 * of the scaled source value over the wall-clock time since the last reading. In the fast
 * oscilloscope, the whole integral curve is built from the stored source samples. All stored sums
 * are rescaled when the display unit changes. The largest absolute integral seen is kept as AbsMax
 * and saved with its unit.
 */
using System;
using WELVAVEX.Components;
using System.Xml;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// Integral from a CASSY quantity. Can be read out in measuring mode. In the oscilloscope mode
	/// the whole integral curve can bee displayed in the adjacent window.
	/// </summary>
	public abstract class CASSYIntegrationQuantity : CASSYQuantity, ITare, IPersistent {
		public Tare Tare {
			get { return Tare.ToZero; }
		}
		
		DateTime lastTime;
		
		CASSYQuantity sourceQuantity;
		
		public override bool IsSlowOscilloscopeChannel {
			get { return sourceQuantity.IsSlowOscilloscopeChannel; }
		}
		
		public override bool IsFastOscilloscopeChannel {
			get { return sourceQuantity.IsFastOscilloscopeChannel; }
		}

		public override bool IsAnalogTriggerChannel {
			get { return false; }
		}
		
		public override bool IsDigitalTriggerChannel {
			get { return false; }
		}
		
		public override IQuantity DefaultXQuantity {
			get { return sourceQuantity.DefaultXQuantity; }
		}
		
		public CASSYQuantity SourceQuantity {
			get { return sourceQuantity; }
		}

		double lastIntegralValue;
		
		double lastValue;
		
		double absMax;
		
		public double AbsMax {
			get { return absMax; }
		}
		
		double integrationFactor = 1.0;
		
		public double IntegrationFactor {
			get { return integrationFactor; }
			set { integrationFactor = value; }
		}
		
		double lastMax;
		string lastUnit, lastMaxUnit;
		
		
		public CASSYIntegrationQuantity(CASSYQuantity sourceQuantity, string name, string symbol) : 
			this(sourceQuantity, name, symbol, "") {
		}
		
		public CASSYIntegrationQuantity(CASSYQuantity sourceQuantity, string name, string symbol, string comment) : 
			base(sourceQuantity.Input, name, symbol, comment) {
			
			this.sourceQuantity = sourceQuantity;
		}
		
		public void ReadAttributes(AnsiStreamReader reader, bool addedLine) {
		}

		public void ReadAttribute(XmlReader xml) {
			switch(xml.Name) {
				// A saved maximum restores both the persisted and the current maximum.
				case "lastmax" : lastMax = absMax = xml.ReadContentAsDouble(); break;
				case "lastmaxunit" : lastMaxUnit = xml.ReadContentAsString();
					if(lastMaxUnit != "")
						Range.Unit = lastMaxUnit;
					break;
			}
		}
		
		public void WriteAttributes(XmlWriter xml) {
			xml.WriteAttributeString("lastmax", XmlConvert.ToString(lastMax));
			if(lastMaxUnit != "")
				xml.WriteAttributeString("lastmaxunit", lastMaxUnit);
		}
		
		internal override void InitRange() {
			// Only a NaN value is reset to zero, so an existing integral survives a range change
			// while the trapezoid restarts from a fresh time stamp.
			if(double.IsNaN(MeasuredValue))
				MeasuredValue = lastIntegralValue = 0;
			lastValue = double.NaN;
			lastUnit = Unit;
			lastTime = DateTime.Now;
			absMax = 0;
		}
		
		public void DoTare() {
			MeasuredValue = lastIntegralValue = 0;
			lastValue = double.NaN;
			lastTime = DateTime.Now;
			absMax = 0;
		}
		
		/// <summary>
		/// When the unit has changed, all stored sums and the last value are multiplied by the
		/// conversion factor, so accumulation continues in the new unit.
		/// </summary>
		void TestUnit() {
			if(lastUnit != Unit) {
				double factor = Units.GetUnitFactor(lastUnit, Unit);
				absMax *= factor;
				lastMax *= factor;
				lastIntegralValue *= factor;
				lastValue *= factor;
				lastUnit = Unit;
				lastMaxUnit = Unit;
			}
		}
		
		internal override void SetMeasuredValue() {
			if(OscilloscopeMode == MeasurementMode.SlowOscilloscope) {
				TestUnit();
				double value = integrationFactor * sourceQuantity.Value;
				if(double.IsNaN(value)) {
					MeasuredValue = double.NaN;
					return;
				}
				// While no oscilloscope value is stored yet, the source value counts as zero.
				if(values.Count == 0)
					value = 0;
				DateTime time = DateTime.Now;
				// After a reset lastValue is NaN, so the first step uses a rectangle; later steps
				// use the trapezoid, so a previous value of 2 and a current value of 4 over 0.5 s
				// add 1.5.
				if(double.IsNaN(lastValue))
					MeasuredValue = lastIntegralValue = lastIntegralValue + value * (time - lastTime).TotalSeconds;
				else
					MeasuredValue = lastIntegralValue = lastIntegralValue + (value + lastValue) * (time - lastTime).TotalSeconds / 2;
				lastMax = absMax = Math.Max(absMax, Math.Abs(lastIntegralValue));
				lastMaxUnit = Unit;
				lastValue = value;
				lastTime = time;
			}
		}
		
		internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount) {
			DoTare();
			base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
		}
		
		internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope) {
			TestUnit();
			// find out if time quantity
			var timeQuantity = DefaultXQuantity as CASSYTimerTime;
			for(int i = values.Count; i < sourceQuantity.values.Count; i++) {
				double integralValue;
				// Pretrigger samples hold the current measured value, which is zero right after
				// InitOscilloscope tares.
				if(i <= PretriggerCount)
					integralValue = MeasuredValue;
				else {
					// The trapezoid height is the mean of two neighbouring source samples times
					// the factor, so 1 and 3 give 2, and an interval of 0.01 s then adds 0.02.
					// values[values.Count - 1] is the previous integral point because values holds
					// exactly i entries here.
					var value = integrationFactor * (sourceQuantity.values[i] + sourceQuantity.values[i - 1]) / 2;
					if(timeQuantity == null)	// equidistant intervals between values
						integralValue = values[values.Count - 1] + value * OscilloscopeInterval;
					else {		// time may be 'stopped', so intervals may be nonequidistant
						var dt = timeQuantity.Values[i] - timeQuantity.Values[i - 1];
						integralValue = values[values.Count - 1] + value * dt;
					}
				}
					

				values.Add(integralValue);
				lastMax = absMax = Math.Max(absMax, Math.Abs(integralValue));
			}
			// Auto range runs once, after all new points are added.
			IAutoRange iar = this as IAutoRange;
			if(iar != null && iar.AutoRange)
				iar.DoAutoRange();
			return OscilloscopeStates.Stopped;
		}

	}
}
