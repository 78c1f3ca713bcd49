using System;
using System.Collections.Generic;
using System.Drawing;
using WELVAVEX.Api.Properties;
using WELVAVEX.Components;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// Box 524046 - Reaction time box
	/// </summary>
	public class Box524046 : CASSYIO
	{
		private CASSYQuantity quantityT;
		/// <summary>
		/// Quantity Temperature
		/// </summary>
		public CASSYQuantity QuantityT { get { return quantityT; } protected set { quantityT = value; } }
		/// <summary>
		/// Gets a <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}">ReadOnlyCollection&lt;<see cref="CASSYTypes"/>&gt;</see> that specifies with which CASSY types this I/O is compatible.
		/// </summary>
		/// <value>The compatible CASSY types.</value>
		public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return SensorsPocketCollection; } }
		internal override Measurement DefaultMeasurement { get { return Measurement.Normal; } }
		/// <summary>
		/// Initializes a new instance of the <see cref="Box524046"/> class.
		/// </summary>
		/// <param name="cassy">The CASSY instance that will own this I/O.</param>
		/// <param name="ab">The letter of the A/B connector the I/O is connected to.</param>
		public Box524046(CASSY cassy, int ab) : base(cassy, ab, 524046)
		{
			// The base box uses the quantity without the signal flag; the second argument feeds
			// both the symbol suffix and how the input is read.
			quantityT = new t524046(this, false);
			AddConfiguration(quantityT, new DefaultAxes(DefaultAxisMode.Index, quantityT));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Box524046"/> class.
		/// </summary>
		/// <param name="cassy">The CASSY instance that will own this I/O.</param>
		/// <param name="ab">The letter of the A/B connector the I/O is connected to.</param>
		/// <param name="sensorBox">The I/O's device code.</param>
		/// <param name="labm">if set to <c>true</c> [labm].</param>
		protected Box524046(CASSY cassy, int ab, int sensorBox, bool labm)
			: base(cassy, ab, sensorBox)
		{
			quantityT = new t524046(this, labm);
			AddConfiguration(quantityT, new DefaultAxes(DefaultAxisMode.Index, quantityT));
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			g.DrawBox(g.SmallBox, SensorBoxValid);
			g.DrawSymbol(g.SocketU, SymbolStyle.Top, this);
			// Both sockets light together because the box has only one quantity.
			g.DrawSocket(g.SocketU - g.X19mmDiv2, Sockets.Din, SelectedQuantities.Count > 0);
			g.DrawSocket(g.SocketU + g.X19mmDiv2, Sockets.Din, SelectedQuantities.Count > 0);
			return g.SmallBox;
		}

		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			ConvertAllQuantitiesFrom(invalidInput as Box524046, list);
		}

		internal class t524046 : CASSYQuantity, ITimerPending
		{
			private bool justStarted;
			private bool valid;
			private bool timerPending;
			public bool TimerPending { get { return timerPending; } set { timerPending = value; } }
			private bool signal;
			private Color valueColor;
			public override Color ValueColor { get { return valueColor; } }
			public t524046(CASSYIO input, bool signal)
				: base(input, Resources.QuantityReactionTime, "t", signal ? "Signal" : "")
			{
				justStarted = true;
				this.signal = signal;
				valueColor = base.ValueColor;
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0, 0.0, 2.0, 0.5, 2, Units.Second));
			}

			internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
			{
				base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
				justStarted = true;
			}

			internal override void SetMeasuredValue()
			{
				// The signal variant is read in signal mode even when several inputs are present;
				// otherwise signal mode applies only when one input is configured.
				double value = CASSY.GetReactionInput(AB, Input.Count == 1 || signal);
				switch (CASSY.ReactionStatus)
				{
					case ReactionStates.TimeValid:
						// A time read right after start, or a zero time, is rejected until a
						// waiting state has been seen.
						if (justStarted || value == 0)
							throw new CASSYException("Value not valid");
						// The pending timer flag is cleared only once, on the first valid time
						// after waiting.
						if (!valid)
						{
							timerPending = false;
							valid = true;
						}
						break;
					case ReactionStates.HandWaiting:
					case ReactionStates.FootWaiting:
						SetValueColor(Color.Blue);
						// The waiting state clears the start guard so the next valid time is
						// accepted.
						justStarted = false;
						valid = false;
						throw new CASSYException("Value not valid");
					case ReactionStates.HandRedSignal:
					case ReactionStates.FootSignal:
						SetValueColor(Color.Red);
						break;
					case ReactionStates.HandGreenSignal:
						SetValueColor(Color.Green);
						break;
					case ReactionStates.HandYellowSignal:
						// Opaque yellow, components (alpha 255, red 192, green 192, blue 0).
						SetValueColor(Color.FromArgb(255, 192, 192, 0));
						break;
				}
				MeasuredValue = value;
			}

			private void SetValueColor(Color value)
			{
				// Only a real colour change triggers a refresh.
				if (valueColor != value)
				{
					valueColor = value;
					double prev = MeasuredValue;
					// Writing NaN and then the previous value forces a value change so the new
					// colour is shown even though the number stays the same.
					MeasuredValue = double.NaN;
					MeasuredValue = prev;
				}
			}
		}
	}

	public class Box5240461 : Box524046, ISensorQuantities
	{
		private CASSYQuantity quantityTSignal;
		private CASSYQuantity quantityTNoSignal;
		private SensorQuantities sensorQuantities = new SensorQuantities();

		public CASSYQuantity QuantityTSignal { get { return quantityTSignal; } }
		public CASSYQuantity QuantityTNoSignal { get { return quantityTNoSignal; } }
		/// <summary>
		/// Gets the quantities that are readable by this instance.
		/// </summary>
		/// <value>The sensor quantities.</value>
		public override ReadOnlyCollection<CASSYQuantity> SensorQuantities { get { return new ReadOnlyCollection<CASSYQuantity>(sensorQuantities); } }
		/// <summary>
		/// Gets a <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}">ReadOnlyCollection&lt;<see cref="CASSYTypes"/>&gt;</see> that specifies with which CASSY types this I/O is compatible.
		/// </summary>
		/// <value>The compatible CASSY types.</value>
		public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(base.CompatibleCASSYs, CASSYTypes.UmiB); } }
		public Box5240461(CASSY cassy, int ab)
			: this(cassy, ab, false)
		{
		}
		public Box5240461(CASSY cassy, int ab, bool labm)
			: base(cassy, ab, 5240461, labm)
		{
			sensorQuantities.Add(QuantityT);
			// Exactly one of the two extra quantities exists: the unsignalled one in labm mode,
			// the signalled one otherwise; the other field stays null.
			if (labm)
			{
				sensorQuantities.Add(quantityTNoSignal = new t524046(this, false));
				AddConfiguration(quantityTNoSignal, new DefaultAxes(DefaultAxisMode.Index, quantityTNoSignal));
			}
			else
			{
				sensorQuantities.Add(quantityTSignal = new t524046(this, true));
				AddConfiguration(quantityTSignal, new DefaultAxes(DefaultAxisMode.Index, quantityTSignal));
			}
		}

		public override bool ConvertQuantitiesToLabm()
		{
			if (!base.ConvertQuantitiesToLabm())
				return false;
			// Conversion is refused while the signal quantity is in use, so no selection is lost.
			if (quantityTSignal.Selected)
				return false;

			RemoveQuantity(quantityTSignal);
			sensorQuantities.Remove(quantityTSignal);
			quantityTSignal = null;
			sensorQuantities.Add(quantityTNoSignal = new t524046(this, false));

			AddConfiguration(quantityTNoSignal, new DefaultAxes(DefaultAxisMode.Index, quantityTNoSignal));

			return true;
		}
		
		protected override void BeginConvertToLabX()
		{
			// Removing and re-adding both quantities puts the unsignalled one first; QuantityT and
			// the signal field are then swapped so QuantityT refers to it.
			RemoveQuantity(QuantityT); RemoveQuantity(quantityTNoSignal);
			AddQuantity(quantityTNoSignal);
			AddQuantity(QuantityT);
			quantityTSignal = QuantityT;
			QuantityT = quantityTNoSignal;
			sensorQuantities.Clear();
			sensorQuantities.Add(QuantityT);
			sensorQuantities.Add(quantityTSignal);

			AddConfiguration(QuantityT, new DefaultAxes(DefaultAxisMode.Index, QuantityT));
			AddConfiguration(quantityTSignal, new DefaultAxes(DefaultAxisMode.Index, quantityTSignal));
		}

		protected override void EndConvertToLabX()
		{
			base.EndConvertToLabX();
			quantityTNoSignal = null;
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			return g.DrawStandardBox(this, Boxes.DinSensorS);
		}

		internal override bool Select(BoxGraphics g, Point pos, bool set)
		{
			// With nothing selected, a click selects the signal quantity.
			Select(SelectedQuantities.Count > 0 ? SelectedQuantities[0] : (QuantityTSignal ?? QuantityT), set);
			return true;
		}
	}
}
