/*
 * Models one measurable quantity of a CASSY input and is the shared base for concrete quantities.
 * Each quantity is built against a CASSYIO, registers itself there, and reads through that input's
 * CASSY device. SetMeasuredValue polls a raw reading for the current CASSYRange and converts it
 * with GetSensorBoxValue; Value then applies Factor and Offset, and ValueChanged fires. Range,
 * measurement and origin are per-quantity state that raises RangeChanged, and range switches and
 * offset compensations run under the shared CASSYIOs mutexes. Settings persist through a
 * line-based reader and an XML reader/writer, whose optional attributes depend on which capability
 * interfaces the concrete type implements, and nested helpers convert sensor voltages to
 * temperatures.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Xml;
using System.Threading;
using WELVAVEX.Components;
using WELVAVEX.Communication;
using Range = WELVAVEX.Api.IOs.CASSYRange;
using Units = WELVAVEX.Api.Units;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// Derived types opt into extra persisted settings by implementing interfaces such as IGateTime
	/// or ICanLinFilter, which this class detects with 'as' casts in every Read and Write.
	/// </summary>
	public abstract class CASSYQuantity: ICASSYQuantity
	{
		/// <summary>
		/// Opaque red, returned as ValueColor unless a derived type overrides it.
		/// </summary>
		public readonly Color DefaultColor = Color.FromArgb(255, 250, 0, 0);
		#region Fields
		/// <summary>
		/// Owning input, set once in the constructor and used for socket name, selection, mean time
		/// and device access.
		/// </summary>
		CASSYIO input;
		/// <summary>
		/// Ranges in order; RangeIndex points into this list, and auto ranging steps to a lower
		/// index on over-range and a higher index on under-range.
		/// </summary>
		EventCollection<CASSYRange> ranges;

		string name;
		string symbol;
		string comment;

		Measurement measurement;
		Origin origin;
		Calibration calibration;
		/// <summary>
		/// The Range property reads Ranges at this index without checking, so it must be a valid
		/// index whenever Range, Min, Max, Unit or Dec is used.
		/// </summary>
		int rangeIndex;

		/// <summary>
		/// Start of the current communication timeout window, set by StartTimeout and compared by
		/// IsTimeout.
		/// </summary>
		DateTime timeoutTime;

		/// <summary>
		/// Time of the last secondary (Range2) reading; starts at DateTime's default, so the first
		/// dual-range poll reads at once.
		/// </summary>
		DateTime yTime;
		bool autoRange;
		bool overRange;
		bool underRange;
		bool visible;
		/// <summary>
		/// Set when the oscilloscope mode returns to Normal, so the next SetMeasuredValue raises
		/// ValueChanged even if the value is unchanged.
		/// </summary>
		bool oscilloscopeStopped;

		/// <summary>
		/// Converted reading before Factor and Offset; NaN means there is no valid reading.
		/// </summary>
		double measuredValue;
		/// <summary>
		/// Latest Range2 reading, passed to GetSensorBoxValue as its second argument; zero until
		/// the first secondary read.
		/// </summary>
		double yValue;
		/// <summary>
		/// Calibration pair used as Value = MeasuredValue * factor + offset; ReadCalibration may
		/// overwrite both from the device.
		/// </summary>
		double factor;
		double offset;

		/// <summary>
		/// False until the first block after InitOscilloscope has been fetched; only that first
		/// block pads pretrigger NaNs and trims discarded samples.
		/// </summary>
		Boolean triggerSync;
		/// <summary>
		/// Tracks whether InitRange has run for the currently attached sensor box; see
		/// InitRangeForNewSensorBox.
		/// </summary>
		Boolean sensorBoxInitialized;

		/// <summary>
		/// Sample interval in seconds, stored together with the pretrigger and total sample counts
		/// by InitOscilloscope.
		/// </summary>
		double oscilloscopeInterval;
		int pretriggerCount;
		int oscilloscopeCount;
		MeasurementMode oscilloscopeMode;

		/// <summary>
		/// Offset measured by DoDacCompensation and subtracted from every raw reading before
		/// conversion.
		/// </summary>
		internal double dacOffset;
		/// <summary>
		/// Sample buffers; values is exposed read-only through Values and is rescaled in place when
		/// a range change alters the unit.
		/// </summary>
		internal PausedObservableCollection<Double> pretriggerValues;
		internal PausedObservableCollection<Double> values;
		ReadOnlyObservableCollection<Double> valuesReadOnlyCollection;
		#endregion

		#region Constructors
		/// <summary>
		/// Chains with an empty comment, so Text omits the parenthesized part.
		/// </summary>
		protected CASSYQuantity(CASSYIO input, String name, String symbol): this(input, name, symbol, "") {
		}

		/// <summary>
		/// Virtual members (DefaultFactor, DefaultOffset, ReadCalibration) are called here, so
		/// derived overrides run before the derived constructor body has set its own fields.
		/// </summary>
		protected CASSYQuantity(CASSYIO input, String name, String symbol, String comment) {
			this.input = input;
			this.name = name;
			this.symbol = symbol;
			this.comment = comment;
			// Measurement starts from the input's default, while origin is always Center.
			measurement = Input.DefaultMeasurement;
			origin = Origin.Center;
			measuredValue = Double.NaN;
			// The handler is attached before any range exists, so every range added later gets its
			// RangeChanged wired by ranges_RangeAdded.
			ranges = new EventCollection<CASSYRange>();
			ranges.ItemAdded += ranges_RangeAdded;
			pretriggerValues = new PausedObservableCollection<Double>();
			values = new PausedObservableCollection<Double>();
			// Wraps the same values list, so later additions show up in Values without copying.
			valuesReadOnlyCollection = new ReadOnlyObservableCollection<Double>(values);
			// At this point factor and offset still hold zero; their defaults are assigned right
			// after.
			Input.AddQuantity(this);
			factor = DefaultFactor;
			offset = DefaultOffset;
			visible = true;
			// Derives the Calibration status from factor and offset and, for calibrating types,
			// takes values stored on the device.
			ReadCalibration();
		}

		void ranges_RangeAdded(object sender, ListEventArgs<CASSYRange> e) {
			e.Item.RangeChanged += cassyRange_RangeChanged;
		}

		/// <summary>
		/// Every range is subscribed, but only a change of the currently selected range is
		/// forwarded as this quantity's RangeChanged.
		/// </summary>
		void cassyRange_RangeChanged(object sender, EventArgs e) {
			if (sender == Range) {
				OnRangeChanged();
			}
		}
		#endregion

		#region File Input and Output
		/// <summary>
		/// Reads one quantity record from the line-based format and copies each line it consumes to
		/// writer. Parameters are peeked from the current line before ReadLine advances, so peeks
		/// and reads must follow the record layout: header, name, symbol, unit, limits, optional
		/// persistent data, then an optional CAN/LIN part.
		/// </summary>
		public void Read(AnsiStreamReader reader, TextWriter writer) {
			IEditQuantity quantity = this as IEditQuantity;
			IRangeMax rangeMax = this as IRangeMax;
			IGateTime gateTime = this as IGateTime;
			IRadius radius = this as IRadius;
			ITimerStart timerStart = this as ITimerStart;
			ITimerStop timerStop = this as ITimerStop;
			ITimerInvertEdges timerInvertEdges = this as ITimerInvertEdges;
			ITimerPendulum timerPendulum = this as ITimerPendulum;
			ICanLinFilter canLinFilter = this as ICanLinFilter;
			ICanLinBus canLinBus = this as ICanLinBus;
			IPersistent persistent = this as IPersistent;
			// The header line is echoed first; its parameters 3, 4 and 6 then go through the
			// property setters, which raise the usual change events.
			writer.WriteLine(reader.PeekLine());
			Measurement = (Measurement)reader.PeekParameterAsInt(3);
			Origin = (Origin)reader.PeekParameterAsInt(4);
			// Goes through SetRangeIndex, so the range mutex is taken and stored samples may be
			// rescaled.
			RangeIndex = reader.PeekParameterAsInt(6);
			if (gateTime != null) {
				gateTime.GateTime = reader.PeekParameterAsDouble(10);
			}
			if (radius != null) {
				radius.Radius = reader.PeekParameterAsDouble(11);
			}
			if (timerStart != null) {
				timerStart.TimerStart = reader.PeekParameterAsBoolean(13);
			}
			if (timerStop != null) {
				timerStop.TimerStop = reader.PeekParameterAsBoolean(14);
				timerStop.TimerStopCount = reader.PeekParameterAsInt(15);
			}
			if (timerInvertEdges != null) {
				timerInvertEdges.TimerInvertEdges = reader.PeekParameterAsBoolean(16);
			}
			if (timerPendulum != null) {
				timerPendulum.TimerPendulum = reader.PeekParameterAsBoolean(17);
			}
			// First persistent pass, with false, while the header line is still current.
			if (persistent != null) {
				persistent.ReadAttributes(reader, false);
			}
			// Consumes the header; the next three lines are taken whole as name, symbol and unit.
			reader.ReadLine();
			String name = reader.ReadLine();
			String symbol = reader.ReadLine();
			String unit = reader.ReadLine();
			// Limits are peeked from the fifth line before it is consumed into limitsString.
			double min = reader.PeekParameterAsDouble(0);
			double max = reader.PeekParameterAsDouble(1);
			int dec = reader.PeekParameterAsInt(4);
			int displayResolution = reader.PeekParameterAsInt(6);
			String limitsString = reader.ReadLine();
			if (quantity != null) {
				quantity.Name = name;
				quantity.Symbol = symbol;
				quantity.Unit = unit;
				quantity.Min = min;
				quantity.Max = max;
				quantity.Dec = dec;
			}
			if(rangeMax != null) {
				rangeMax.RangeMax = max;
				// A display resolution parameter of 1 multiplies the stored maximum by 1000; e.g.
				// max 2.5 becomes RangeMax 2500.
				if (displayResolution == 1) {
					rangeMax.RangeMax *= 1000;
				}
			}
			// Echoed in the same order they were read, after the header line written above.
			writer.WriteLine(name);
			writer.WriteLine(symbol);
			writer.WriteLine(unit);
			writer.WriteLine(limitsString);
			// Second persistent pass, with true, after the limits line has been consumed.
			if (persistent != null) {
				persistent.ReadAttributes(reader, true);
			}
			// The identifier is a whole line; bit start, bit count and display are then peeked
			// from the following line before it is consumed. These two lines are not echoed to
			// writer.
			if (canLinFilter != null) {
				canLinFilter.Id = reader.ReadLine();
				canLinFilter.DataBitStart = reader.PeekParameterAsInt(2);
				canLinFilter.DataBitCount = reader.PeekParameterAsInt(3);
				if (canLinBus != null) {
					canLinBus.Display = (CanLinDisplay)reader.PeekParameterAsInt(4);
				}
				reader.ReadLine();
			}
		}

		/// <summary>
		/// Reads a quantity element written by Write. Fields are first reset to the values Write
		/// omits (Normal, Center, NaN, factor 1, offset 0), so a missing attribute restores the
		/// default instead of keeping earlier state.
		/// </summary>
		public void Read(XmlReader xml) {
			// If the reader is not on a quantity element, it advances to the next sibling of that
			// name.
			if(xml.Name != "quantity") {
				xml.ReadToNextSibling("quantity");
			}
			measurement = Measurement.Normal;
			origin = Origin.Center;
			measuredValue = Double.NaN;
			factor = 1;
			offset = 0;
			IEditQuantity quantity = this as IEditQuantity;
			IRangeQuantity rangeQuantity = this as IRangeQuantity;
			IAutoRange autoRange = this as IAutoRange;
			IRangeMax rangeMax = this as IRangeMax;
			IXRayBeta xRayBeta = this as IXRayBeta;
			IGateTime gateTime = this as IGateTime;
			IAutoRepeatGateTime autoRepeatGateTime = this as IAutoRepeatGateTime;
			IRadius radius = this as IRadius;
			ITimerStop timerStop = this as ITimerStop;
			ITimerInvertEdges timerInvertEdges = this as ITimerInvertEdges;
			ITimerPendulum timerPendulum = this as ITimerPendulum;
			ICanLinFilter canLinFilter = this as ICanLinFilter;
			ICanLinBus canLinBus = this as ICanLinBus;
			IPersistent persistent = this as IPersistent;
			IRunPersistent runPersistent = this as IRunPersistent;
			// Base settings are written straight into fields without raising events; capability
			// settings go through the interfaces. An attribute name with no case is handed to
			// IPersistent when it is implemented and otherwise ignored.
			for(int i = 0; i < xml.AttributeCount; ++ i) {
				xml.MoveToAttribute(i);
				switch(xml.Name) {
					// Sets the field directly and bypasses SetRangeIndex, so no mutex, rescaling
					// or RangeChanged happens here.
					case "rangeindex":
						rangeIndex = xml.ReadContentAsInt();
						break;
					case "measurement":
						measurement = (Measurement)xml.ReadContentAsInt();
						break;
					case "origin":
						origin = (Origin)xml.ReadContentAsInt();
						break;
					case "value":
						measuredValue = xml.ReadContentAsDouble();
						break;
					case "factor":
						factor = xml.ReadContentAsDouble();
						break;
					case "offset":
						offset = xml.ReadContentAsDouble();
						break;
					case "name":
						if(quantity != null) {
							quantity.Name = xml.ReadContentAsString();
						}
						break;
					case "symbol":
						if(quantity != null) {
							quantity.Symbol = xml.ReadContentAsString();
						}
						break;
					case "unit":
						if(quantity != null) {
							quantity.Unit = xml.ReadContentAsString();
						}
						break;
					// Min, max and dec go to IEditQuantity and to IRangeQuantity, each when
					// implemented; max is also offered to IPersistent.
					case "min":
						if(quantity != null) {
							quantity.Min = xml.ReadContentAsDouble();
						}
						if(rangeQuantity != null) {
							rangeQuantity.Min = xml.ReadContentAsDouble();
						}
						break;
					case "max":
						if(quantity != null) {
							quantity.Max = xml.ReadContentAsDouble();
						}
						if(rangeQuantity != null) {
							rangeQuantity.Max = xml.ReadContentAsDouble();
						}
						if(persistent != null) {
							persistent.ReadAttribute(xml);
						}
						break;
					case "dec":
						if(quantity != null) {
							quantity.Dec = xml.ReadContentAsInt();
						}
						if(rangeQuantity != null) {
							rangeQuantity.Dec = xml.ReadContentAsInt();
						}
						break;
					case "autorange":
						if(autoRange != null) {
							autoRange.AutoRange = xml.ReadContentAsBoolean();
						}
						break;
					case "rangemin":
						if(xRayBeta != null) {
							xRayBeta.RangeMin = xml.ReadContentAsDouble();
						}
						break;
					// One rangemax attribute serves both IRangeMax and IXRayBeta.
					case "rangemax":
						if(rangeMax != null) {
							rangeMax.RangeMax = xml.ReadContentAsDouble();
						}
						if(xRayBeta != null) {
							xRayBeta.RangeMax = xml.ReadContentAsDouble();
						}
						break;
					case "gatetime":
						if(gateTime != null) {
							gateTime.GateTime = xml.ReadContentAsDouble();
						}
						break;
					case "autorepeat":
						if(autoRepeatGateTime != null) {
							autoRepeatGateTime.AutoRepeat = xml.ReadContentAsBoolean();
						}
						break;
					case "radius":
						if(radius != null) {
							radius.Radius = xml.ReadContentAsDouble();
						}
						break;
					case "timerstop":
						if(timerStop != null) {
							timerStop.TimerStop = xml.ReadContentAsBoolean();
						}
						break;
					case "timerstopcount":
						if(timerStop != null) {
							timerStop.TimerStopCount = xml.ReadContentAsInt();
						}
						break;
					case "timerinvertedges":
						if(timerInvertEdges != null) {
							timerInvertEdges.TimerInvertEdges = xml.ReadContentAsBoolean();
						}
						break;
					case "timerpendulum":
						if(timerPendulum != null) {
							timerPendulum.TimerPendulum = xml.ReadContentAsBoolean();
						}
						break;
					case "canlinid":
						if(canLinFilter != null) {
							canLinFilter.Id = xml.ReadContentAsString();
						}
						break;
					case "canlindatabitstart":
						if(canLinFilter != null) {
							canLinFilter.DataBitStart = xml.ReadContentAsInt();
						}
						break;
					case "canlindatabitcount":
						if(canLinFilter != null) {
							canLinFilter.DataBitCount = xml.ReadContentAsInt();
						}
						break;
					case "canlindisplay":
						if(canLinBus != null) {
							canLinBus.Display = (CanLinDisplay)xml.ReadContentAsInt();
						}
						break;
					default:
						if(persistent != null) {
							persistent.ReadAttribute(xml);
						}
						break;
				}
			}
			// Child elements are read only when IRunPersistent reports loaded entries; otherwise
			// Skip moves past the whole element, children included.
			if(runPersistent != null && runPersistent.LoadedCount > 0) {
				xml.ReadStartElement();
				runPersistent.ReadElements(xml);
				xml.ReadEndElement();
			}
			else {
				xml.Skip();
			}
			// Recomputes the calibration status from the restored factor and offset, and for
			// calibrating types from the device.
			ReadCalibration();
		}

		/// <summary>
		/// Writes one 'quantity' element. Base attributes that equal their defaults are left out,
		/// matching the reset at the start of Read(XmlReader); rangeindex is always written.
		/// </summary>
		public void Write(XmlWriter xml) {
			xml.WriteStartElement("quantity");
			if (Selected) {
				xml.WriteAttributeString("selected", XmlConvert.ToString(Selected));
			}
			xml.WriteAttributeString("rangeindex", XmlConvert.ToString(rangeIndex));
			if (measurement != Measurement.Normal) {
				xml.WriteAttributeString("measurement", XmlConvert.ToString((Int32)measurement));
			}
			if (origin != Origin.Center) {
				xml.WriteAttributeString("origin", XmlConvert.ToString((Int32)origin));
			}
			// Written only when Value is finite; the stored number is measuredValue, the reading
			// before factor and offset.
			if (ValueValid) {
				xml.WriteAttributeString("value", XmlConvert.ToString(measuredValue));
			}
			if (factor != 1) {
				xml.WriteAttributeString("factor", XmlConvert.ToString(factor));
			}
			if (offset != 0) {
				xml.WriteAttributeString("offset", XmlConvert.ToString(offset));
			}
			IEditQuantity quantity = this as IEditQuantity;
			IRangeQuantity rangeQuantity = this as IRangeQuantity;
			IAutoRange autoRange = this as IAutoRange;
			IRangeMax rangeMax = this as IRangeMax;
			IXRayBeta xRayBeta = this as IXRayBeta;
			IGateTime gateTime = this as IGateTime;
			IAutoRepeatGateTime autoRepeatGateTime = this as IAutoRepeatGateTime;
			IRadius radius = this as IRadius;
			ITimerStop timerStop = this as ITimerStop;
			ITimerInvertEdges timerInvertEdges = this as ITimerInvertEdges;
			ITimerPendulum timerPendulum = this as ITimerPendulum;
			ICanLinFilter canLinFilter = this as ICanLinFilter;
			ICanLinBus canLinBus = this as ICanLinBus;
			IPersistent persistent = this as IPersistent;
			IRunPersistent runPersistent = this as IRunPersistent;
			// IEditQuantity takes precedence, so when both interfaces are implemented only its
			// min, max and dec are written.
			if(quantity != null) {
				xml.WriteAttributeString("name", quantity.Name);
				xml.WriteAttributeString("symbol", quantity.Symbol);
				xml.WriteAttributeString("unit", quantity.Unit);
				xml.WriteAttributeString("min", XmlConvert.ToString(quantity.Min));
				xml.WriteAttributeString("max", XmlConvert.ToString(quantity.Max));
				xml.WriteAttributeString("dec", XmlConvert.ToString(quantity.Dec));
			}
			else if(rangeQuantity != null) {
				xml.WriteAttributeString("min", XmlConvert.ToString(rangeQuantity.Min));
				xml.WriteAttributeString("max", XmlConvert.ToString(rangeQuantity.Max));
				xml.WriteAttributeString("dec", XmlConvert.ToString(rangeQuantity.Dec));
			}
			if(autoRange != null) {
				xml.WriteAttributeString("autorange", XmlConvert.ToString(autoRange.AutoRange));
			}
			if(rangeMax != null) {
				xml.WriteAttributeString("rangemax", XmlConvert.ToString(rangeMax.RangeMax));
			}
			if(xRayBeta != null) {
				xml.WriteAttributeString("rangemin", XmlConvert.ToString(xRayBeta.RangeMin));
				xml.WriteAttributeString("rangemax", XmlConvert.ToString(xRayBeta.RangeMax));
			}
			if(gateTime != null) {
				xml.WriteAttributeString("gatetime", XmlConvert.ToString(gateTime.GateTime));
			}
			// autorepeat is written only when it is false.
			if(autoRepeatGateTime != null && autoRepeatGateTime.AutoRepeat == false) {
				xml.WriteAttributeString("autorepeat", XmlConvert.ToString(autoRepeatGateTime.AutoRepeat));
			}
			if(radius != null) {
				xml.WriteAttributeString("radius", XmlConvert.ToString(radius.Radius));
			}
			if(timerStop != null) {
				xml.WriteAttributeString("timerstop", XmlConvert.ToString(timerStop.TimerStop));
				xml.WriteAttributeString("timerstopcount", XmlConvert.ToString(timerStop.TimerStopCount));
			}
			if(timerInvertEdges != null) {
				xml.WriteAttributeString("timerinvertedges", XmlConvert.ToString(timerInvertEdges.TimerInvertEdges));
			}
			if(timerPendulum != null) {
				xml.WriteAttributeString("timerpendulum", XmlConvert.ToString(timerPendulum.TimerPendulum));
			}
			if(canLinFilter != null) {
				xml.WriteAttributeString("canlinid", canLinFilter.Id);
				xml.WriteAttributeString("canlindatabitstart", XmlConvert.ToString(canLinFilter.DataBitStart));
				xml.WriteAttributeString("canlindatabitcount", XmlConvert.ToString(canLinFilter.DataBitCount));
			}
			if(canLinBus != null) {
				xml.WriteAttributeString("canlindisplay", XmlConvert.ToString((int)canLinBus.Display));
			}
			// Persistent attributes come after all fixed attributes and child elements come last,
			// because XmlWriter needs attributes before element content.
			if(persistent != null) {
				persistent.WriteAttributes(xml);
			}
			if(runPersistent != null) {
				runPersistent.WriteElements(xml);
			}
			xml.WriteEndElement();
		}
		#endregion // File Input and Output

		#region Name, Symbol and Text
		public String Name {
			get {
				return name;
			}
		}

		public virtual String Symbol {
			get {
				return GetSymbol();
			}
		}

		public String Comment {
			get {
				return comment;
			}
		}

		/// <summary>
		/// Uses $ around the symbol; e.g. name 'Voltage', symbol 'UA1' and comment 'x' give
		/// 'Voltage $UA1$ (x)', and with no comment 'Voltage $UA1$'.
		/// </summary>
		public virtual String Text {
			get {
				return Name + " $" + this.Symbol + (String.IsNullOrEmpty(this.Comment) ? "$" : "$ (" + this.Comment + ")");
			}
		}
		
		/// <summary>
		/// Inserts the input's socket name before a trailing digit of the symbol, or appends it
		/// otherwise; e.g. with socket name A, 'U1' becomes 'UA1' and 'I' becomes 'IA'. A null or
		/// empty symbol gives an empty string.
		/// </summary>
		String GetSymbol() {
			if (String.IsNullOrEmpty(symbol)) {
				return "";
			}
			char lastCharacter = symbol[symbol.Length-1];
			if (Char.IsDigit(lastCharacter)) {
				return symbol.Substring(0, symbol.Length-1) + Input.SocketName + lastCharacter;
			} else {
				return symbol + Input.SocketName;
			}
		}

		public override String ToString() {
			return Input + ": " + this.ToolTipText;
		}

		public String ToolTipText {
			get {
				return MathString.ConvertToToolTipText(this.Text);
			}
		}
		#endregion
		#region Display Value

		/// <summary>
		/// Formats with exactly Range.Dec decimals in the current culture; e.g. Dec 2 turns 1.234
		/// into '1.23', or '1,23' in a culture that uses a decimal comma.
		/// </summary>
		String GetValueString(double value) {
			return value.ToString("F" + Range.Dec.ToString(CultureInfo.InvariantCulture),
				CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// A ValueText from a derived type replaces the numeric text entirely. Only the numeric
		/// path adds a leading space for non-negative values, so ' 1.23' lines up with '-1.23',
		/// before Units.ConcatValueUnit appends Range.Unit.
		/// </summary>
		string GetValueUnitString(double value) {
			var text = new System.Text.StringBuilder();
			string valueString = ValueText;
			if(valueString == null) {
				valueString = GetValueString(value);
				if(valueString[0] != '-') {
					text.Append(" ");
				}
			}
			text.Append(Units.ConcatValueUnit(valueString, Range.Unit));
			return text.ToString();
		}

		string GetSymbolValueUnitString(double value) {
			return MathString.ConvertToToolTipText(this.Symbol)
				+ " = " + GetValueUnitString(value);
		}
		#endregion

		#region Selected and Visible
		/// <summary>
		/// Selection lives in the input: reading checks membership in SelectedQuantities, and
		/// writing delegates to Select or Unselect.
		/// </summary>
		public bool Selected {
			get {
				return Input.SelectedQuantities.Contains(this);
			}
			set {
				if (value) {
					Input.Select(this, true);
				}
				else {
					Input.Unselect(this);
				}
			}
		}

		public bool SelectableInAddition {
			get {
				return Input.SelectableInAddition(this);
			}
		}

		/// <summary>
		/// When the changed quantity is selected, it becomes the only visible entry of the list. On
		/// unselection nothing is hidden; if no entry is visible afterwards, the first entry is
		/// shown.
		/// </summary>
		static void SetVisibleSensorQuantity(ReadOnlyCollection<CASSYQuantity> list, CASSYQuantity changedQuantity) {
			if (changedQuantity.Selected) {
				foreach (CASSYQuantity quantity in list) {
					if (quantity != changedQuantity) {
						quantity.Visible = false;
					}
				}
				changedQuantity.Visible = true;
			}
			else {
				bool foundSelected = false;
				foreach (CASSYQuantity quantity in list) {
					if(quantity.Visible) {
						foundSelected = true;
						break;
					}
				}
				if(!foundSelected) {
					list[0].Visible = true;
				}
			}
		}

		/// <summary>
		/// Applies the visibility rule to whichever sensor list of the input holds this quantity,
		/// checking the first list before the second, and then raises SelectedChanged.
		/// </summary>
		internal void OnSelectedChanged() {
			ISensorQuantities sensorQuantities = Input as ISensorQuantities;
			if(sensorQuantities != null) {
				var list1 = sensorQuantities.SensorQuantities;
				var list2 = sensorQuantities.SensorQuantities2;
				if(list1 != null && list1.Contains(this)) {
					SetVisibleSensorQuantity(list1, this);
				}
				else if(list2 != null && list2.Contains(this)) {
					SetVisibleSensorQuantity(list2, this);
				}
			}
			if(SelectedChanged != null) {
				SelectedChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Only library code can change visibility, through SetVisible, which raises VisibleChanged
		/// on an actual change.
		/// </summary>
		public bool Visible {
			get {
				return visible;
			}
			internal set {
				SetVisible(value);
			}
		}
		#endregion

		#region Measurement and Origin
		/// <summary>
		/// When a derived type returns true, measurement and origin changes are also pushed to the
		/// input.
		/// </summary>
		public virtual bool MeasurementOriginOfInput {
			get {
				return false;
			}
		}

		public Measurement Measurement {
			get {
				return measurement;
			}
			set {
				SetMeasurement(value);
			}
		}

		public virtual double RmsFactor {
			get {
				return GetRmsFactor();
			}
		}
		
		public bool VariableMeanTime {
			get {
				return Input.VariableMeanTime;
			}
		}

		/// <summary>
		/// Mean time is stored on the input, so all its quantities share it; the setter ignores
		/// NaN.
		/// </summary>
		public double MeanTime {
			get {
				return Input.MeanTime;
			}
			set {
				SetMeanTime(value);
			}
		}

		public Origin Origin {
			get {
				return origin;
			}
			set {
				SetOrigin(value);
			}
		}
		#endregion

		#region Calibration
		/// <summary>
		/// With None, ReadCalibration, SetFactor and SetOffset never call the device's calibration
		/// functions.
		/// </summary>
		internal virtual CalibrationType CalibrationType {
			get {
				return CalibrationType.None;
			}
		}

		internal virtual bool DefaultOpen {
			get {
				return true;
			}
		}

		public virtual QuantityType QuantityType {
			get {
				return QuantityType.Input;
			}
		}

		public virtual Calibration Calibration {
			get {
				return calibration;
			}
			internal set {
				calibration = value;
			}
		}
		#endregion

		#region Oscilloscope

		/// <summary>
		/// Base defaults for the channel flags below: slow oscilloscope plus analog and edge
		/// triggering are supported, while fast, MCA and digital are not.
		/// </summary>
		public virtual bool PreferSlowOscilloscope {
			get {
				return false;
			}
		}

		public virtual bool IsSlowOscilloscopeChannel {
			get {
				return true;
			}
		}

		public virtual bool IsMcaOscilloscopeChannel {
			get {
				return false;
			}
		}

		public virtual bool IsFastOscilloscopeChannel {
			get {
				return false;
			}
		}

		public virtual bool IsAnalogTriggerChannel {
			get {
				return true;
			}
		}

		public virtual bool IsDigitalTriggerChannel {
			get {
				return false;
			}
		}

		public virtual bool IsEdgeTriggerChannel {
			get {
				return true;
			}
		}

		public virtual bool HasConstantFastOscilloscopeValues {
			get {
				return false;
			}
		}

		public MeasurementMode OscilloscopeMode {
			get {
				return oscilloscopeMode;
			}
			set {
				SetOscilloscopeMode(value);
			}
		}
		#endregion

		#region Range

		public EventCollection<CASSYRange> Ranges {
			get {
				return this.ranges;
			}
		}

		public int RangeIndex {
			get {
				return this.rangeIndex;
			}
			set {
				SetRangeIndex(value);
			}
		}

		/// <summary>
		/// RangeIndex must be a valid index into Ranges whenever this is read.
		/// </summary>
		public Range Range {
			get {
				return this.Ranges[this.RangeIndex];
			}
		}

		/// <summary>
		/// Displayed limits depend on measurement and origin as well as on the range itself.
		/// </summary>
		public double Min {
			get {
				return Range.GetDisplayedMin(this.Measurement, this.Origin);
			}
		}

		public double Max {
			get {
				return Range.GetDisplayedMax(this.Measurement, this.Origin);
			}
		}

		public double Scale {
			get {
				return Range.Scale;
			}
		}

		public int Dec {
			get {
				return this.Range.Dec;
			}
		}
		
		public bool DecForAll {
			get {
				return false;
			}
		}

		public String Unit {
			get {
				return this.Range.Unit;
			}
		}

		/// <summary>
		/// Counts as a sensor when the primary range has none of the U10VB bits set.
		/// </summary>
		public bool IsSensor {
			get {
				return (this.Range.Range1 & (CASSYRanges.U10VB)) == 0;
			}
		}

		public bool AutoRange {
			get {
				return autoRange;
			}
			set {
				SetAutoRange(value);
			}
		}

		public bool OverRange {
			get {
				return overRange;
			}
			internal set {
				overRange = value;
			}
		}

		public bool UnderRange {
			get {
				return underRange;
			}
			internal set {
				underRange = value;
			}
		}

		/// <summary>
		/// Picks one of four trigger bits from IsSensor and from whether AB is nonzero; e.g. a
		/// non-sensor quantity with AB 1 gives InputB.
		/// </summary>
		public virtual TriggerBits TriggerBits {
			get {
				if (this.IsSensor) {
					if (this.AB != 0) {
						return TriggerBits.SensorB;
					}
					else {
						return TriggerBits.SensorA;
					}
				}
				else {
					if (this.AB != 0) {
						return TriggerBits.InputB;
					}
					else {
						return TriggerBits.InputA;
					}
				}
			}
		}

		/// <summary>
		/// Same selection as TriggerBits, mapped onto oscilloscope channels.
		/// </summary>
		public virtual OscilloscopeChannels OscilloscopeChannel {
			get {
				if (this.IsSensor) {
					if (this.AB != 0) {
						return OscilloscopeChannels.SensorB;
					}
					else {
						return OscilloscopeChannels.SensorA;
					}
				}
				else {
					if (this.AB != 0) {
						return OscilloscopeChannels.InputB;
					}
					else {
						return OscilloscopeChannels.InputA;
					}
				}
			}
		}

		/// <summary>
		/// Under CASSYIOs.RangeMutex: ExitRange on the old range, store the index, InitRange on the
		/// new one, clear the reading and the over-range flag, rescale stored samples if the unit
		/// changed, then raise RangeChanged. Setting the current index does nothing.
		/// </summary>
		void SetRangeIndex(int value) {
			if (this.rangeIndex != value) {
				try {
					CASSYIOs.RangeMutex.WaitOne();
				
					// The old unit is captured only when the old index is still valid; otherwise
					// no rescaling happens.
					String oldUnit = this.rangeIndex < Ranges.Count ? this.Unit : null;
					this.ExitRange();
					this.rangeIndex = value;
					this.InitRange();
					this.MeasuredValue = Double.NaN;
					this.OverRange = false;
					
					// Samples are converted in place; e.g. if GetUnitFactor returns 1000, a stored
					// 0.25 becomes 250. A factor of exactly 1 skips the loop.
					if(oldUnit != null && oldUnit != this.Unit && this.values.Count > 0) {
						double factor = Units.GetUnitFactor(oldUnit, this.Unit);
						if (factor != 1) {
							for (int i = 0; i < this.values.Count; ++i) {
								this.values[i] *= factor;
							}
						}
					}
					this.OnRangeChanged();
				}
				finally {
					CASSYIOs.RangeMutex.ReleaseMutex();
				}
			}
		}

		protected virtual void OnRangeChanged()
		{
            RangeChanged?.Invoke(this, EventArgs.Empty);
		}

		protected void OnGlobalCalibrationChanged()
		{
            GlobalCalibrationChanged?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		#region Values

		public double MeasuredValue {
			get {
				return measuredValue;
			}
			set {
				SetMeasuredValue(value);
			}
		}

		/// <summary>
		/// Applies calibration; e.g. MeasuredValue 2, Factor 1.5 and Offset -0.5 give 2.5. A NaN
		/// reading stays NaN.
		/// </summary>
		public virtual double Value {
			get {
				return (this.MeasuredValue * this.Factor) + this.Offset;
			}
		}

		public bool ValueValid {
			get {
				return !Double.IsNaN(this.Value) && !Double.IsInfinity(this.Value);
			}
		}

		public ReadOnlyObservableCollection<Double> Values {
			get {
				return valuesReadOnlyCollection;
			}
		}

		public double[] GetValues() {
			return GetValues(values.Count);
		}

		/// <summary>
		/// Copies the oldest samples, up to maxCount; a negative maxCount makes the array
		/// allocation throw.
		/// </summary>
		public double[] GetValues(int maxCount) {
			double[] values = new double[Math.Min(this.values.Count, maxCount)];
			for(int i = 0; i < values.Length; i++) {
				values[i] = this.values[i];
			}
			return values;
		}
		#endregion

		#region Quantities Relations

		public virtual IQuantity DefaultXQuantity
		{
			get {
				return null;
			}
		}

		public bool IsFft {
			get {
				return false;
			}
		}

		public bool IsCorrelationX
		{
			get {
				return false;
			}
		}

		public bool IsCorrelationY
		{
			get {
				return false;
			}
		}

		public virtual bool IsMcaX {
			get {
				return false;
			}
		}

		public virtual bool IsMcaY {
			get {
				return false;
			}
		}

		public virtual bool IsPGaps {
			get {
				return false;
			}
		}

		public bool IsManualParameter {
			get {
				return false;
			}
		}

		public virtual bool Binary {
			get {
				return false;
			}
		}
		#endregion

		#region Display
		public virtual Color ValueColor {
			get {
				return DefaultColor;
			}
		}

		public virtual String ValueText {
			get {
				return null;
			}
		}

		/// <summary>
		/// All three display strings are built from Value, i.e. after Factor and Offset.
		/// </summary>
		public String ValueString {
			get {
				return GetValueString(Value);
			}
		}

		public String ValueUnitString {
			get {
				return GetValueUnitString(Value);
			}
		}

		public String SymbolValueUnitString {
			get {
				return GetSymbolValueUnitString(Value);
			}
		}
		#endregion

		#region EventHandler
		protected void OnNameChanged() {
            NameChanged?.Invoke(this, EventArgs.Empty);
		}

		internal void OnSymbolChanged() {
            SymbolChanged?.Invoke(this, EventArgs.Empty);
		}

		protected void OnTextChanged() {
			if(TextChanged != null) {
				TextChanged(this, EventArgs.Empty);
			}
		}

		public event EventHandler NameChanged;
		public event EventHandler SymbolChanged;
		public event EventHandler TextChanged;
		public event EventHandler SelectedChanged;
		public event EventHandler VisibleChanged;
		public event EventHandler RangeChanged;
        public event EventHandler MeasurementChanged;
        public event EventHandler OriginChanged;
		public event EventHandler MeanTimeChanged;
		public event EventHandler GlobalCalibrationChanged;
		public event EventHandler ValueChanged;
		public event EventHandler OscilloscopeModeChanged;

		void SetVisible(bool value) {
			if(this.visible != value) {
				this.visible = value;
				this.OnVisibleChanged();
			}
		}

		void OnVisibleChanged() {
            VisibleChanged?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		#region Input Relation
		public CASSYIO Input {
			get {
				return input;
			}
		}

		public CASSY CASSY {
			get {
				return input.CASSY;
			}
		}

		public virtual ReadOnlyCollection<IQuantity> SiblingQuantities {
			get {
				return null;
			}
		}

		internal ITimer TimerCASSY {
			get {
				return input.TimerCASSY;
			}
		}

		internal ITimer2 TimerCASSY2 {
			get {
				return input.TimerCASSY2;
			}
		}

		internal IOscilloscope OscilloscopeCASSY {
			get {
				return input.OscilloscopeCASSY;
			}
		}

		internal IOscilloscope2 OscilloscopeCASSY2 {
			get {
				return input.OscilloscopeCASSY2;
			}
		}

		internal double OscilloscopeInterval {
			get {
				return oscilloscopeInterval;
			}
		}

		internal int PretriggerCount {
			get {
				return this.pretriggerCount;
			}
		}
		
		internal int OscilloscopeCount {
			get {
				return this.oscilloscopeCount;
			}
		}

		/// <summary>
		/// Socket selector taken from the input and passed as the first argument to every device
		/// call.
		/// </summary>
		public virtual int AB {
			get {
				return Input.AB;
			}
		}

		/// <summary>
		/// Origin and measurement changes raise their own event and then RangeChanged, because the
		/// displayed Min and Max depend on them.
		/// </summary>
		void SetOrigin(Origin value) {
			if (this.origin != value) {
				this.origin = value;
				if (this.MeasurementOriginOfInput) {
					Input.Origin = value;
				}
				this.OnOriginChanged();
			}
		}

		void OnOriginChanged() {
            OriginChanged?.Invoke(this, EventArgs.Empty);

            OnRangeChanged();
		}

		void SetMeasurement(Measurement value) {
			if (this.measurement != value) {
				this.measurement = value;
				if (this.MeasurementOriginOfInput) {
					this.Input.Measurement = value;
				}
				this.OnMeasurementChanged();
			}
		}

        protected virtual void OnMeasurementChanged()
        {
            MeasurementChanged?.Invoke(this, EventArgs.Empty);

            OnRangeChanged();
        }

		/// <summary>
		/// Returns 0.7 for Rms and AC, 1 for Peak and 0 for any other measurement.
		/// </summary>
		double GetRmsFactor() {
			switch(this.Measurement)
			{
			case Measurement.Rms:
			case Measurement.AC:
				return 0.7;
			case Measurement.Peak:
				return 1;
			default:
                return 0;
			}
		}

		void SetMeanTime(double value) {
			if (!Double.IsNaN(value)) {
				this.Input.MeanTime = value;
				OnMeanTimeChanged();
			}
		}

		internal void OnMeanTimeChanged() {
			if(MeanTimeChanged != null) {
				MeanTimeChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Switching to Normal arms oscilloscopeStopped so the next measured value is published
		/// even if it equals the last one.
		/// </summary>
		void SetOscilloscopeMode(MeasurementMode value) {
			if (this.oscilloscopeMode != value) {
				this.oscilloscopeMode = value;
				if(this.oscilloscopeMode == MeasurementMode.Normal) {
					this.oscilloscopeStopped = true;
				}
                if (OscilloscopeModeChanged != null) {
                    OscilloscopeModeChanged(this, EventArgs.Empty);
                }
			}
		}

		/// <summary>
		/// Toggling auto range reinitializes the current range; the index itself is left unchanged.
		/// </summary>
		void SetAutoRange(bool value) {
			if (this.autoRange != value) {
				this.autoRange = value;
				this.InitRange();
			}
		}

		/// <summary>
		/// No locking of the range itself, as this method only changes fields, not the CASSY instance.
		/// </summary>
		internal virtual void InitRange() {
		}

		/// <summary>
		/// No locking of the range itself, as this method only changes fields, not the CASSY instance.
		/// </summary>
		internal virtual void ExitRange() {
		}

		/// <summary>
		/// Polled to detect a sensor box; the input refreshes SensorBoxValid first. Returns true
		/// only on the call that finds a valid box while not yet initialized, after running
		/// InitRange. A box that becomes invalid clears the flag, so a later reattach initializes
		/// again. Non-I2C boxes get a 100 ms pause before InitRange.
		/// </summary>
		protected internal bool InitRangeForNewSensorBox() {
			this.Input.SetSensorBoxValid();
			// This is the normal condition to test for
			if(sensorBoxInitialized) {
				// Sensorbox was removed
				if(!this.Input.SensorBoxValid) {
					this.sensorBoxInitialized = false;
				}
			}
			else {
				// Sensorbox that requires initialization was found
				if(this.Input.SensorBoxValid) {
					if(!this.CASSY.IsI2CSensorBox(this.AB)) {
						Thread.Sleep(100);
					}
					this.InitRange();
					this.sensorBoxInitialized = true;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only for selected quantities: turns the timer for this socket off, and a missing timer
		/// (null or CASSYException) is ignored.
		/// </summary>
		protected void ResetTimerCASSY() {
			if(Selected) {
				try {
					TimerCASSY.ResetTimer(AB, TimerModes.Off, false, 0, 0, TimerEdges.Off, TimerEdges.Off);
				}
				catch(NullReferenceException) {
					// TimerCASSY not available
				}
				catch(CASSYException) {
					// TimerCASSY not available
				}
			}
		}

		/// <summary>
		/// Acts on the whole device. Returns false when not selected, when the device does not
		/// implement IFunctionGenerator (the 'as' cast gives null and the call throws
		/// NullReferenceException) or when the device call fails.
		/// </summary>
		internal bool StartFunctionGenerator(bool all) {
			if(Selected) {
				try {
					(CASSY as IFunctionGenerator).StartFunctionGenerator(all);
					return true;
				}
				catch(NullReferenceException) {
				}
				catch(CASSYException) {
				}
			}
			return false;
		}

		internal bool StopFunctionGenerator(bool all) {
			if(Selected) {
				try {
					(CASSY as IFunctionGenerator).StopFunctionGenerator(all);
					return true;
				}
				catch(NullReferenceException) {
				}
				catch(CASSYException) {
				}
			}
			return false;
		}
		#endregion

		#region Calibration
		/// <summary>
		/// Status starts from the local pair: Off for factor 1 and offset 0, MeasuringOnly
		/// otherwise. For calibrating types GetCalibrationValue may update factor, and for pH and
		/// O2 types also offset, through ref; a true result sets On, but a pair still equal to 1
		/// and 0 falls back to Off. ValueChanged fires only for calibrating types.
		/// </summary>
		internal virtual void ReadCalibration() {
			calibration = factor == 1 && offset == 0 ? WELVAVEX.Api.IOs.Calibration.Off : WELVAVEX.Api.IOs.Calibration.MeasuringOnly;
			if (CalibrationType != CalibrationType.None) {
				try {
					if(CASSY.GetCalibrationValue(AB, CalibrationType, ref factor)) {
						calibration = WELVAVEX.Api.IOs.Calibration.On;
					}
					switch(CalibrationType) {
						case CalibrationType.pHFactor:
							if(CASSY.GetCalibrationValue(AB, CalibrationType.pHOffset, ref offset)) {
								calibration = WELVAVEX.Api.IOs.Calibration.On;
							}
							break;
						case CalibrationType.O2Factor:
							if(CASSY.GetCalibrationValue(AB, CalibrationType.O2Offset, ref offset)) {
								calibration = WELVAVEX.Api.IOs.Calibration.On;
							}
							break;
					}
					if (factor == 1 && offset == 0) {
						calibration = WELVAVEX.Api.IOs.Calibration.Off;
					}
				}
				catch (CASSYException) {
					//calibrating quantity not available
				}
				OnValueChanged();
			}
		}

		/// <summary>
		/// Reads this quantity's calibration table from the sensor box's I2C data. The word at 1026
		/// is split into count (bits 0–7), base (bits 8–15) and table pointer (bits 16–31). The
		/// entry at pointer plus this quantity's index in the input gives a value count (low 16
		/// bits) and the start address of the values (high 16 bits).
		/// </summary>
		CalibrationValue[] ReadSensorMCalibrationValues() {
			try {
				int sensorInfo = Input.CASSY.GetI2CData(AB, 1026);
				int calibrationNum = sensorInfo & 0xFF;
				int calibrationBase = (sensorInfo >> 8) & 0xFF;
				int calibrationPtr = (sensorInfo >> 16) & 0xFFFF;
				int sensorIndex = Input.IndexOf(this);
				// e.g. sensorInfo 0x00400A02 gives count 2, base 0x0A and pointer 0x0040, and
				// index 1 reads entry 0x0041. An all-ones field, an index outside the count or a
				// CASSYException yields an empty array.
				if(calibrationPtr != 0xFFFF && calibrationNum != 0xFF && sensorIndex >= 0 && sensorIndex < calibrationNum) {
					int calibrationParameters = 
						Input.CASSY.GetI2CData(AB, calibrationPtr + sensorIndex);
					int calibrationValueCount = calibrationParameters & 0xFFFF;
					calibrationPtr = (calibrationParameters >> 16) & 0xFFFF;
					if(calibrationValueCount != 0xFFFF && calibrationPtr != 0xFFFF) {
						var calibrationValues =	new CalibrationValue[calibrationValueCount];
						for(int i = 0; i < calibrationValueCount; i++) {
							// Successive CalibrationValue objects get consecutive addresses
							// starting at the value pointer.
							calibrationValues[i] = new CalibrationValue(Input, calibrationPtr++, calibrationBase);
						}
						return calibrationValues;
					}
				}
			}
			catch(CASSYException) {
				// Not available
			}
			return new CalibrationValue[0];
		}

		/// <summary>
		/// Offers every table value to each range with that range's bit (1 for index 0, 2 for index
		/// 1, 4 for index 2, …); the range decides whether the value applies.
		/// </summary>
		protected void ReadSensorMCalibration() {
			if(Ranges.Count > 0) {
				foreach(var calibrationValue in ReadSensorMCalibrationValues()) {
					for(int rangeIndex = 0; rangeIndex < Ranges.Count; rangeIndex++) {
						Ranges[rangeIndex].SetCalibrationValue(1 << rangeIndex, calibrationValue);
					}
				}
			}
		}

		/// <summary>
		/// Returns the first value whose mask and type both match exactly, or NaN when none matches
		/// or the table is empty.
		/// </summary>
		protected double ReadSensorMCalibrationValue(int rangeMask, CalibrationValueType calibrationType) {
			foreach(var calibrationValue in ReadSensorMCalibrationValues()) {
				if(calibrationValue.RangeMask == rangeMask && calibrationValue.ValueType == calibrationType) {
					return calibrationValue.Value;
				}
			}
			return Double.NaN;
		}

		/// <summary>
		/// Proceeds only when the box identifier read at 1024 equals the input's SensorBox. For
		/// each stored value, the first supplied value with the same mask and type is written if
		/// its number differs; equal values are skipped and failed writes are ignored.
		/// ReadCalibration runs once afterwards if anything was written.
		/// </summary>
		public void WriteSensorMCalibrationValues(params CalibrationValue[] values) {
			if(CASSY.GetI2CData(AB, 1024) != Input.SensorBox) {
				return;
			}
			bool valueWritten = false;
			foreach(var calibrationValue in ReadSensorMCalibrationValues()) {
				foreach(var value in values) {
					if(calibrationValue.RangeMask == value.RangeMask &&
						calibrationValue.ValueType == value.ValueType &&
						calibrationValue.Value != value.Value)
					{
						try {
							calibrationValue.Rewrite(value.Value);
							valueWritten = true;
						}
						catch(CASSYException) {
							// Not available
						}
						break;
					}
				}
			}
			if(valueWritten) {
				ReadCalibration();
			}
		}

		public double Factor {
			get {
				return this.factor;
			}
			set {
				SetFactor(value);
			}
		}

		public double Offset {
			get {
				return this.offset;
			}
			set {
				SetOffset(value);
			}
		}

		public virtual double DefaultFactor {
			get {
				return 1;
			}
		}

		public virtual double DefaultOffset {
			get {
				return 0;
			}
		}

		/// <summary>
		/// Recomputes the status, pushes the factor to the device for calibrating types and raises
		/// ValueChanged; setting the same factor does nothing.
		/// </summary>
		void SetFactor(double value) {
			if(this.factor != value) {
				this.factor = value;
				this.calibration = this.factor == 1 && this.offset == 0 ? WELVAVEX.Api.IOs.Calibration.Off : WELVAVEX.Api.IOs.Calibration.MeasuringOnly;
				if(CalibrationType != CalibrationType.None) {
					try {
						CASSY.SetCalibrationFaktor(AB, CalibrationType, this.Factor);
						if(this.Factor == 1 && this.Offset == 0) {
							calibration = WELVAVEX.Api.IOs.Calibration.Off;
						}
					}
					catch(CASSYException) {
						//calibrating quantity not available
					}
				}
				OnValueChanged();
			}
		}

		void SetOffset(double value) {
			if(this.offset != value) {
				this.offset = value;
				// The offset goes to the device only for pH and O2 types, each into its matching
				// offset slot; other types keep it locally.
				this.calibration = this.factor == 1 && this.offset == 0 ? WELVAVEX.Api.IOs.Calibration.Off : WELVAVEX.Api.IOs.Calibration.MeasuringOnly;				if(CalibrationType != CalibrationType.None) {
					try {
						if(CalibrationType == CalibrationType.pHFactor) {
							CASSY.SetCalibrationOffset(AB, CalibrationType.pHOffset, this.Offset);
						}
						if(CalibrationType == CalibrationType.O2Factor) {
							CASSY.SetCalibrationOffset(AB, CalibrationType.O2Offset, this.Offset);
						}
						if(this.Factor == 1 && this.Offset == 0) {
							calibration = WELVAVEX.Api.IOs.Calibration.Off;
						}
					}
					catch(CASSYException) {
						//calibrating quantity not available
					}
				}
				OnValueChanged();
			}
		}
		#endregion

		#region Quantity
		#region Thermistors
		/// <summary>
		/// Table of 15 resistances at 10-degree steps, where index i corresponds to -20 + 10·i °C.
		/// Values are stored as negated logarithms so the table ascends, as Array.BinarySearch
		/// requires.
		/// </summary>
		protected abstract class Thermistor5K {
			private static double[] ThermistorLogR = {
				-Math.Log(48500), -Math.Log(27650), -Math.Log(16325), -Math.Log(9951), -Math.Log(6247), -Math.Log(4028),
				-Math.Log(2663), -Math.Log(1801), -Math.Log(1244), -Math.Log(876), -Math.Log(628), -Math.Log(458),
				-Math.Log(339), -Math.Log(255), -Math.Log(194)
			};

			/// <summary>
			/// Finds the table interval containing the resistance and interpolates with ln R = a +
			/// B/T between its end points (T in kelvin), then returns °C. e.g. 9951 Ω hits index 3
			/// exactly and returns 10 °C; a resistance outside the table gives NaN.
			/// </summary>
			private static double ToTemperature(double resistance) {
				int index = Array.BinarySearch(ThermistorLogR, -Math.Log(resistance));
				if(index < 0) {
					// ~index is the insertion point, so subtracting one selects the entry just
					// below, and index and index+1 bracket the value.
					index = ~index - 1;
				}
				// The last valid start is Length-2 so that index+1 stays in the table; an exact
				// hit on the last entry therefore also returns NaN.
				if(index < 0 || index > ThermistorLogR.Length - 2) {
					return Double.NaN;
				}
				const double C0 = 273.15;
				const double dT = 10;
				double T1 = C0 + dT * index - 20;
				double T2 = C0 + dT * index - 10;
				double ba1 = -ThermistorLogR[index];
				double ba2 = -ThermistorLogR[index + 1];
				// a and b make the curve pass through both end points: a + B/T1 equals ln R1 and a
				// + B/T2 equals ln R2, with B = (ln R2 - ln R1)/b.
				double b = (1 / T2 - 1 / T1);
				double a = (ba1 / T2 - ba2 / T1) / b;
				return (ba2 - ba1) / b / (Math.Log(resistance) - a) - C0;
			}

			/// <summary>
			/// Solves V = U·R/(R + R1) for R, then removes a parallel R0 with 1/(1/R - 1/R0) before
			/// the table lookup.
			/// </summary>
			public static double ToTemperature524044(double ntcVoltage) {
				const double R0 = 2700.0;
				const double R1 = 3900.0;
				const double U = 2.5;

				double ntcResistance = ntcVoltage * R1 / (U - ntcVoltage);
				return ToTemperature(1 / (1 / ntcResistance - 1 / R0));
			}

			/// <summary>
			/// Here 1/(U/(V·R1) - 1/R0) gives the resistance in one step, with no separate divider
			/// solution.
			/// </summary>
			public static double ToTemperature524045(double ntcVoltage) {
				const double R0 = 2000;
				const double R1 = 6800;
				const double U = 3.4;

				double ntcResistance = 1 / (U / ntcVoltage / R1 - 1 / R0);
				return ToTemperature(ntcResistance);
			}

			public static double ToTemperature524057(double ntcVoltage) {
				const double R0 = 2210;
				const double R1 = 5420;
				const double U = 3;

				double ntcResistance = ntcVoltage * R1 / (U - ntcVoltage);
				return ToTemperature(1 / (1 / ntcResistance - 1 / R0));
			}

			public static double ToTemperature524067(double ntcVoltage) {
				const double R0 = 6800;
				const double R1 = 27000;
				const double U = 5;

				double ntcResistance = ntcVoltage * R1 / (U - ntcVoltage);
				return ToTemperature(1 / (1 / ntcResistance - 1 / R0));
			}

			/// <summary>
			/// Like the others, but removes both a parallel R0 and a further parallel 10000 Ω term.
			/// </summary>
			public static double ToTemperature531836(double ntcVoltage) {
				const double R0 = 27000;
				const double R1 = 27000;
				const double U = 5;

				double ntcResistance = ntcVoltage * R1 / (U - ntcVoltage);
				return ToTemperature(1 / (1 / ntcResistance - 1 / R0 - 1 / 10000.0));
			}
		}

		/// <summary>
		/// Same table layout and interpolation as Thermistor5K, with its own resistances and a
		/// public lookup.
		/// </summary>
		internal protected abstract class Thermistor10K {
			private static double[] ThermistorLogR = {
				-Math.Log(68237), -Math.Log(42506), -Math.Log(27219), -Math.Log(17926), -Math.Log(12081), -Math.Log(8315),
				-Math.Log(5834), -Math.Log(4161), -Math.Log(3014), -Math.Log(2228), -Math.Log(1669), -Math.Log(1268),
				-Math.Log(974), -Math.Log(758), -Math.Log(596)
			};

			public static double ToTemperature(double resistance) {
				int index = Array.BinarySearch(ThermistorLogR, -Math.Log(resistance));
				if(index < 0) {
					index = ~index - 1;
				}
				if(index < 0 || index > ThermistorLogR.Length - 2) {
					return Double.NaN;
				}
				const double C0 = 273.15;
				const double dT = 10;
				double T1 = C0 + dT * index - 20;
				double T2 = C0 + dT * index - 10;
				double ba1 = -ThermistorLogR[index];
				double ba2 = -ThermistorLogR[index + 1];
				double b = (1 / T2 - 1 / T1);
				double a = (ba1 / T2 - ba2 / T1) / b;
				return (ba2 - ba1) / b / (Math.Log(resistance) - a) - C0;
			}
		}

		/// <summary>
		/// Table of 33 resistances at 5-degree steps, where index i corresponds to -40 + 5·i °C;
		/// the interpolation matches Thermistor5K.
		/// </summary>
		internal protected abstract class Thermistor22K {
			private static double[] ThermistorLogR = {
				-Math.Log(641004), -Math.Log(468038), -Math.Log(345469), -Math.Log(257644), -Math.Log(194045), -Math.Log(147521),
				-Math.Log(113159), -Math.Log(87544), -Math.Log(68281), -Math.Log(53672), -Math.Log(42503), -Math.Log(33898),
				-Math.Log(27220), -Math.Log(22000), -Math.Log(17892), -Math.Log(14638), -Math.Log(12045), -Math.Log(9965),
				-Math.Log(8288.3), -Math.Log(6928.4), -Math.Log(5819.8), -Math.Log(4911.4), -Math.Log(4163.4), -Math.Log(3544.6),
				-Math.Log(3030.2), -Math.Log(2600.9), -Math.Log(2241), -Math.Log(1938), -Math.Log(1682), -Math.Log(1464.9),
				-Math.Log(1280), -Math.Log(1122), -Math.Log(986.6)
			};

			private static double ToTemperature(double resistance) {
				int index = Array.BinarySearch(ThermistorLogR, -Math.Log(resistance));
				if(index < 0) {
					index = ~index - 1;
				}
				if(index < 0 || index > ThermistorLogR.Length - 2) {
					return Double.NaN;
				}
				const double C0 = 273.15;
				const double dT = 5;
				double T1 = C0 + dT * index - 40;
				double T2 = C0 + dT * index - 35;
				double ba1 = -ThermistorLogR[index];
				double ba2 = -ThermistorLogR[index + 1];
				double b = (1 / T2 - 1 / T1);
				double a = (ba1 / T2 - ba2 / T1) / b;
				return (ba2 - ba1) / b / (Math.Log(resistance) - a) - C0;
			}

			public static double ToTemperature52815(double ntcVoltage) {
				const double R = 22000;

				// Converts the voltage to DA counts for the Ntc range, shifts by 2048 and divides
				// by 4095 to get a fraction f; R·(1/f - 1) is the resistance. e.g. f = 0.5 gives
				// 22000 Ω, which hits index 13 and returns 25 °C.
				double ntcResistance = R * (1 / ((CASSY.VAToDA(ntcVoltage, CASSYRanges.Ntc) + 2048) / 4095.0) - 1);
				return ToTemperature(ntcResistance);
			}

			public static double ToTemperature524019(double ntcVoltage) {
				const double R = 22000;

				// Same as above, but with counts from the Box1V range and no 2048 shift.
				double ntcResistance = R * (1 / (CASSY.VAToDA(ntcVoltage, CASSYRanges.Box1V) / 4095.0) - 1);
				return ToTemperature(ntcResistance);
			}
		}

		/// <summary>
		/// Piecewise-linear conversion between temperature and thermovoltage using 79 table entries
		/// at 20-degree steps from -200 °C; index 10 is 0 °C, where the voltage is 0.
		/// </summary>
		public abstract class Thermoelement {
			private static double[] ThermoVoltages = {
				-5.77, -5.43, -5.03, -4.58, -4.06, -3.49, -2.87, -2.20, -1.50, -0.77, 0, 0.80, 1.61, 2.43, 3.26, 4.10, 4.92, 5.73, 6.53, 7.33,
				8.13, 8.94, 9.75, 10.57, 11.39, 12.21, 13.04, 13.88, 14.71, 15.55, 16.40, 17.24, 18.09, 18.94, 19.79, 20.65, 21.50, 22.35, 23.20, 24.06,
				24.91, 25.76, 26.61, 27.45, 28.29, 29.14, 29.97, 30.81, 31.65, 32.48, 33.30, 34.12, 34.93, 35.75, 36.55, 37.36, 38.16, 38.95, 39.75, 40.53,
				41.31, 42.09, 42.87, 43.63, 44.40, 45.16, 45.92, 46.67, 47.41, 48.15, 48.89, 49.62, 50.34, 51.05, 51.76, 52.46, 53.16, 53.85, 54.54
			};

			/// <summary>
			/// The segment is clamped to the table but the result is not, so temperatures beyond
			/// either end are extrapolated from the first or last segment; e.g. 30 °C falls in
			/// segment 11 and gives 0.80 + 0.5·0.81 = 1.205.
			/// </summary>
			private static double ToThermoVoltage(double temperature) {
				const double dT = 20;
				const double T0 = -200;
				int index = (int)Math.Floor((temperature - T0) / dT);
				if(index < 0) {
					index = 0;
				}
				if(index > ThermoVoltages.Length - 2) {
					index = ThermoVoltages.Length - 2;
				}
				return ((temperature - T0 - dT * index) / dT) * (ThermoVoltages[index + 1] - ThermoVoltages[index]) + ThermoVoltages[index];
			}

			/// <summary>
			/// Inverse of ToThermoVoltage with the same clamping and extrapolation; e.g. 1.205 maps
			/// back to 30 °C.
			/// </summary>
			public static double ToTemperature(double thermoVoltage) {
				const double dT = 20;
				const double T0 = -200;
				int index = Array.BinarySearch(ThermoVoltages, thermoVoltage);
				if(index < 0) {
					index = ~index - 1;
				}
				if(index < 0) {
					index = 0;
				}
				if(index > ThermoVoltages.Length - 2) {
					index = ThermoVoltages.Length - 2;
				}
				return dT * (index + (thermoVoltage - ThermoVoltages[index]) / (ThermoVoltages[index + 1] - ThermoVoltages[index])) + T0;
			}

			/// <summary>
			/// Adds the thermovoltage equivalent of the NTC reference temperature to the measured
			/// voltage before converting; e.g. a reading of 0 with a 30 °C reference returns 30 °C.
			/// </summary>
			public static double ToTemperature(double thermoVoltage, double ntcTemperature) {
				return ToTemperature(ToThermoVoltage(ntcTemperature) + thermoVoltage);
			}
		}

		/// <summary>
		/// Fixed quadratic in the voltage; e.g. 0 V gives 29.804.
		/// </summary>
		protected abstract class PT220 {
			public static double ToTemperature(double voltage) {
				return 29.804 + 191.85 * voltage + 6.9965 * voltage * voltage;
			}
		}
		#endregion
		#endregion

		#region Offsets
		/// <summary>
		/// Polls one reading. For dual ranges a secondary reading yValue is refreshed at most every
		/// 0.9 s plus mean time. The primary reading has dacOffset and BoxOffset removed (in
		/// quadrature for Rms), GetSensorBoxValue combines it with yValue, and Rms, Peak and AC
		/// take the absolute value.
		/// </summary>
		internal virtual void SetMeasuredValue() {
			this.OverRange = false;
			this.UnderRange = false;
			// Only a quantity that finds no pending quantity claims the slot and starts the
			// timeout window; others read without restarting it.
			if(Input.PendingQuantity == null) {
				Input.PendingQuantity = this;
				StartTimeout();
			}
			if(Range.Range1 != Range.Range2) {
				// e.g. with a mean time of 0.1 s, Range2 is read again once more than 1.0 s has
				// passed since yTime.
				if(DateTime.Now - yTime > new TimeSpan((long)((0.9 + CASSY.MeanTime) * TimeSpan.TicksPerSecond))) {
					try {
						switch(Measurement)
						{
						case Measurement.Mean:
							yValue = CASSY.GetMinMaxMeanInput(AB, Range.Range2).Mean;
							break;
						case Measurement.Rms:
							yValue = CASSY.GetMinMaxMeanInput(AB, Range.Range2).Rms;
							break;
						case Measurement.Peak:
							yValue = CASSY.GetMinMaxMeanInput(AB, Range.Range2).Peak;
							break;
						case Measurement.AC:
							yValue = CASSY.GetMinMaxMeanInput(AB, Range.Range2).AC;
							break;
						default:
							yValue = CASSY.GetInput(AB, Range.Range2);
							break;
						}
						this.yTime = DateTime.Now;
						StartTimeout();
						Communication.DeviceManager.Instance.ResetTimeout();
					}
					catch(CASSYException) {
						// Within the grace period a failure is silent and the old value stays;
						// after it the value becomes NaN, and after 4.9 s a communication error is
						// reported to the device manager.
						if(!IsTimeout(0.9 + CASSY.MeanTime)) {
							return;
						}
						if(IsTimeout(4.9)) {
							Communication.DeviceManager.Instance.ErrorDevice(new CommunicationException(CommunicationError.CassyCommunicationFailed));
						}
						Input.PendingQuantity = null;
						MeasuredValue = Double.NaN;
					}
				}
			}
			// set stays true until the raw read and both range flags have succeeded; a
			// CASSYException after that skips the grace period and box reinitialization and only
			// clears the value.
			bool set = true;
			try {
				double value = 0;
				switch(Measurement) {
					case Measurement.Mean:
						value = CASSY.GetMinMaxMeanInput(AB, Range.Range1).Mean - dacOffset - Range.BoxOffset;
						break;
					case Measurement.Rms: {
						// Removes the offsets in quadrature; e.g. rms 0.5, dacOffset 0.3 and
						// BoxOffset 0 give sqrt(0.25 - 0.09) = 0.4. Abs keeps the root real when
						// the offsets exceed the rms.
						double rms = CASSY.GetMinMaxMeanInput(AB, Range.Range1).Rms;
						value = Math.Sqrt(Math.Abs(rms * rms - dacOffset * dacOffset -
							Range.BoxOffset * Range.BoxOffset));
						break;
					}
					case Measurement.Peak:
						value = CASSY.GetMinMaxMeanInput(AB, Range.Range1).Peak;
						break;
					case Measurement.AC:
						value = CASSY.GetMinMaxMeanInput(AB, Range.Range1).AC;
						break;
					default:
						value = CASSY.GetInput(AB, Range.Range1) - dacOffset - Range.BoxOffset;
						break;
				}
				OverRange = CASSY.OverRange;
				UnderRange = CASSY.UnderRange;
				set = false;
				switch(Measurement) {
					case Measurement.Rms:
					case Measurement.Peak:
					case Measurement.AC:
						MeasuredValue = Math.Abs(GetSensorBoxValue(value, yValue));
						break;
					default:
						MeasuredValue = GetSensorBoxValue(value, yValue);
						break;
				}
				Input.PendingQuantity = null;
				Communication.DeviceManager.Instance.ResetTimeout();
			}
			catch(CASSYException) {
				if(set) {
					if(!IsTimeout(0.9 + CASSY.MeanTime)) {
						return;
					}
					if(IsTimeout(4.9)) {
						Communication.DeviceManager.Instance.ErrorDevice(new CommunicationException(CommunicationError.CassyCommunicationFailed));
					}
					// For these two box types, a failure past the grace period also reinitializes
					// the input's ranges.
					if((Input is Box524067 || Input is Box5240671)) {
						Input.InitRanges();
					}
				}
				Input.PendingQuantity = null;
				MeasuredValue = Double.NaN;
			}
		}

		/// <summary>
		/// Raises ValueChanged only when the value differs or oscilloscopeStopped is set. Because
		/// NaN never equals itself, setting NaN again raises the event every time.
		/// </summary>
		void SetMeasuredValue(double value) {
			if(this.measuredValue != value || this.oscilloscopeStopped) {
				this.measuredValue = value;
				this.oscilloscopeStopped = false;
				this.OnValueChanged();
			}
		}

		protected virtual void OnValueChanged() {
            ValueChanged?.Invoke(this, EventArgs.Empty);
		}
		
		protected void StartTimeout() {
			this.timeoutTime = DateTime.Now;
		}

		/// <summary>
		/// True once more than the given seconds have passed since StartTimeout; e.g.
		/// IsTimeout(4.9) becomes true 4.9 s after the window began.
		/// </summary>
		protected bool IsTimeout(double seconds) {
			return DateTime.Now > this.timeoutTime + new TimeSpan((long)(seconds * TimeSpan.TicksPerSecond));
		}

		/// <summary>
		/// Moves at most one range step per call. Over-range, or a value outside the displayed
		/// limits at Center origin, moves to the previous index if there is one. Under-range moves
		/// to the next index only if the value lies within 80 % of that range's limits, converted
		/// to the current unit; e.g. next limits ±3 in the same unit allow ±2.4.
		/// </summary>
		public virtual void DoAutoRange() {
			if(!ValueValid || OscilloscopeMode == MeasurementMode.FastOscilloscope) {
				return;
			}
			if (OverRange || Value > Range.GetDisplayedMax(Measurement, Api.IOs.Origin.Center) || Value < Range.GetDisplayedMin(Measurement, Api.IOs.Origin.Center)) {
				if (RangeIndex > 0) {
					OverRange = false;
					--RangeIndex;
					return;
				}
			}
			if (UnderRange && RangeIndex + 1 < Ranges.Count) {
				var range = Ranges[RangeIndex+1];
				double factor = 0.8 * Units.GetUnitFactor(range.Unit, Range.Unit);
				if (Value > factor * range.GetDisplayedMax(Measurement, Api.IOs.Origin.Center) || Value < factor * range.GetDisplayedMin(Measurement, Api.IOs.Origin.Center)) {
					return;
				}
				UnderRange = false;
				++RangeIndex;
			}
		}

		/// <summary>
		/// Uses the raw Range.Min and Max with no 80 % margin: under-range or a value below Min
		/// steps to the next index, otherwise over-range or a value above Max steps to the previous
		/// one.
		/// </summary>
		protected void DoLogAutoRange() {
			if(!ValueValid || OscilloscopeMode == MeasurementMode.FastOscilloscope) {
				return;
			}
			if(UnderRange || Value < Range.Min) {
				if(RangeIndex + 1 < Ranges.Count) {
					UnderRange = false;
					++RangeIndex;
				}
			}
			else if(OverRange || Value > Range.Max) {
				if(RangeIndex > 0) {
					OverRange = false;
					--RangeIndex;
				}
			}
		}

		/// <summary>
		/// Default conversion scales by the range's box scale and ignores yValue; derived types may
		/// combine both readings.
		/// </summary>
		protected virtual double GetSensorBoxValue(double xValue, double yValue) {
			return xValue * Range.BoxScale;
		}

		#region RingBuffer
		/// <summary>
		/// Keeps the most recent Capacity values in a list and drops the oldest on overflow; e.g.
		/// capacity 3 after adding 1, 2, 3, 4 holds 2, 3, 4, with mean 3 and last value 4. Mean and
		/// last value are NaN when empty.
		/// </summary>
		protected class RingBuffer {
			List<double> values = new List<double>();
			int capacity;

			public int Length {
				get {
					return values.Count;
				}
			}

			public int Capacity {
				get {
					return capacity;
				}
			}

			public double MeanValue {
				get {
					return CalculateMeanValue();
				}
			}

			public double LastValue {
				get {
					return GetLastValue();
				}
			}

			public RingBuffer(int capacity) {
				this.capacity = capacity;
			}

			public void Clear() {
				values.Clear();
			}

			public void Add(double value) {
				values.Add(value);
				// With capacity 0, each added value is removed again at once.
				if (Length > Capacity) {
					values.RemoveAt(0);
				}
			}

			double GetLastValue() {
				if (Length > 0) {
					return values[Length-1];
				}
				else {
					return Double.NaN;
				}
			}

			double CalculateMeanValue() {
				double value = 0;
				foreach (var v in values) {
					value += v;
				}
				if (Length > 0) {
					return value / Length;
				}
				else {
					return Double.NaN;
				}
			}
		}
		#endregion

		/// <summary>
		/// Finds the AD count on the primary range whose fully converted value (offsets, box
		/// conversion, Factor, Offset) is nearest y, by bisection between -ADMax and +ADMax. It
		/// stops on an exact hit or when the counts are adjacent, then returns the closer end, with
		/// ties going to int1. If counts -2047..2047 map linearly to -10..10, y = 5 ends between
		/// 1023 and 1024.
		/// </summary>
		internal int GetTriggerInt(double y) {
			int int1;
			int int2;
			int1 = -CASSY.GetADMax(Range.Range1);
			int2 = CASSY.GetADMax(Range.Range1);
			double value1 = (GetSensorBoxValue(CASSY.ADToVA(int1, Range.Range1) - dacOffset - Range.BoxOffset, yValue)) * Factor + Offset;
			double value2 = (GetSensorBoxValue(CASSY.ADToVA(int2, Range.Range1) - dacOffset - Range.BoxOffset, yValue)) * Factor + Offset;
			// Swapping the ends when the conversion decreases keeps value1 below value2, so the
			// comparisons in the loop work in both directions.
			if (value1 > value2) {
				int tmp = int1;
				int1 = int2;
				int2 = tmp;
				double dtmp = value1;
				value1 = value2;
				value2 = dtmp;
			}
			while (true) {
				int mid = (int1+int2)/2;
				double midvalue = GetSensorBoxValue(CASSY.ADToVA(mid, Range.Range1) - dacOffset - Range.BoxOffset, yValue) * Factor + Offset;
				if (y < midvalue) {
					int2 = mid;
					value2 = midvalue;
				}
				else if (y > midvalue) {
					int1 = mid;
					value1 = midvalue;
				}
				else {
					return mid;
				}
				if (Math.Abs(int2-int1) <= 1)
					break;
			}
			if (Math.Abs(value2 - y) < Math.Abs(value1 - y)) {
				return int2;
			}
			else {
				return int1;
			}
		}

		/// <summary>
		/// Internal overload that shows the current Value together with the device's over-range
		/// flag.
		/// </summary>
		internal void SetDisplayValue(IDisplay display, int displayChannel, bool finished) {
			this.SetDisplayValue(display, displayChannel, Value, this.CASSY.OverRange, finished);
		}

		public void SetDisplayValue(IDisplay display, int displayChannel, double value) {
			this.SetDisplayValue(display, displayChannel, value, false, true);
		}

		/// <summary>
		/// An unfinished display clears the entry. A finite value shows symbol=value unit with the
		/// given over-range flag, and a NaN or infinite value shows a zero in the range format with
		/// the flag forced on. A missing display or device error is ignored.
		/// </summary>
		void SetDisplayValue(IDisplay display, int displayChannel, double value, bool overRange, bool finished) {
			if (display != null) {
				try {
					if (!finished) {
						display.SetDisplay(this.AB, displayChannel, false, "");
					}
					else {
						if ((!Double.IsNaN(value) && !Double.IsInfinity(value))) {
							display.SetDisplay(this.AB, displayChannel, overRange, this.Symbol + "=" + GetValueUnitString(value));
						}
						else {
							// The inner Format builds the pattern and the outer one fills in 0;
							// e.g. Dec 2 and unit V give '={0:F2} V' and then '=0.00 V'.
							display.SetDisplay(this.AB, displayChannel, true, String.Format(CultureInfo.InvariantCulture, String.Format(CultureInfo.InvariantCulture, "={{0:F{0}}} {1}", Range.Dec, Range.Unit), 0));
						}
					}
				}
				catch(NullReferenceException) {
					// Display not available
				}
				catch(CASSYException) {
					// Display not available
				}
			}
		}

		#endregion

		#region Oscilloscope
		/// <summary>
		/// Clears both buffers and stores the interval and counts, so the next
		/// SetOscilloscopeValues starts with first-block handling; gate-time quantities also
		/// reinitialize their range.
		/// </summary>
		internal virtual void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount) {
			this.pretriggerValues.Clear();
			this.values.Clear();
			this.triggerSync = false;
			this.oscilloscopeInterval = timeInterval;
			this.pretriggerCount = pretriggerValueCount;
			this.oscilloscopeCount = oscilloscopeValueCount;
			if(this is IGateTime) {
				this.InitRange();
			}
		}

		internal virtual void StopMeasurement() {
		}

		internal virtual void WaitingForTrigger() {
		}

		/// <summary>
		/// Appends the next block of samples and returns the state for the caller's loop. It is
		/// Stopped once OscilloscopeCount samples exist or nothing could be fetched, the device
		/// status when a fetch returned no samples, and Run otherwise. Blocks hold at most 251
		/// samples when the triggering device is IOscilloscope2, and 51 otherwise.
		/// </summary>
		internal virtual OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope) {
			int remainingValues = OscilloscopeCount - this.values.Count;
			if(remainingValues <= 0) {
				return OscilloscopeStates.Stopped;
			}
			int valueCount = Math.Min(remainingValues, triggeringOscilloscope is IOscilloscope2 ? 251 : 51);
			short[] dmas = null;
			try {
				if(OscilloscopeCASSY2 != null) {
					int skippedValues = 0;
					// First block on the newer device: discard about 200 µs rounded to whole
					// intervals, plus one interval for an IOscilloscope2 trigger, minus the
					// trigger delay when another device triggered; e.g. a 10 µs interval gives 200
					// µs + 10 µs = 210 µs.
					if(!this.triggerSync) {
						double discardTime = (int)Math.Round(200e-6 / OscilloscopeInterval) * OscilloscopeInterval;
						if(triggeringOscilloscope is IOscilloscope2) {
							discardTime += OscilloscopeInterval;
						}
						if(OscilloscopeCASSY2 != triggeringOscilloscope) {
							discardTime -= triggeringOscilloscope.TriggerDelay;
						}
						if(discardTime > 0) {
							OscilloscopeCASSY2.TrimOscilloscopeArray2(AB,Range.Range1, discardTime);
						}
						// Pretrigger samples beyond what the device holds are filled with NaN and
						// counted as skipped, so sample positions stay aligned with
						// PretriggerCount.
						int pretriggerValueCount = this.PretriggerCount - OscilloscopeCASSY2.MaxPretriggerCount;
						for(int i = 0; i < pretriggerValueCount; ++i) {
							skippedValues++;
							this.values.Add(Double.NaN);
							if(--remainingValues <= 0) {
								return OscilloscopeStates.Stopped;
							}
						}
					}
					dmas = OscilloscopeCASSY2.GetOscilloscopeArray2(AB, Range.Range1, skippedValues, valueCount);
				}
				else {
					// Older device: the first block pads NaN for the whole pretrigger plus the
					// trigger delay in intervals; e.g. 100 pretrigger samples and a delay of 5
					// intervals add 105 NaNs.
					if(!this.triggerSync) {
						int i = (int)Math.Round(
							triggeringOscilloscope.TriggerDelay / OscilloscopeInterval);
						for(int j = 0; j < this.PretriggerCount + i; ++j) {
							this.values.Add(Double.NaN);
							if(--remainingValues <= 0) {
								return OscilloscopeStates.Stopped;
							}
						}
					}
					// Device position of the next sample relative to the trigger; on a Sensor-type
					// CASSY a negative delay shifts it further by the delay in intervals.
					int measurementRangePosition = this.values.Count - this.PretriggerCount;
					if(triggeringOscilloscope.TriggerDelay < 0 &&
						CASSY.CASSYClassType == CASSYTypes.Sensor) {
						measurementRangePosition -= (int)Math.Round(
							triggeringOscilloscope.TriggerDelay / OscilloscopeInterval);
					}
					dmas = OscilloscopeCASSY.GetOscilloscopeArray(AB, measurementRangePosition, valueCount, 1);
				}
				// Reached only after a successful fetch; a CASSYException leaves triggerSync
				// false.
				triggerSync = true;
			}
			catch(CASSYException) {
			}
			// Fallback for the older device only: reads from the current sample count with a block
			// of at most 51.
			if(dmas == null && OscilloscopeCASSY != null && OscilloscopeCASSY2 == null) {
				try {
					// At a 10 µs interval, waits for the post-trigger duration minus 50 ms before
					// reading; e.g. 9900 post-trigger samples give 99 ms - 50 = 49 ms.
					if(Math.Round(OscilloscopeInterval * 1e6) == 10) {
						// Wait for pre- and post-trigger values
						Thread.Sleep(Math.Max(0, (int)Math.Round(OscilloscopeInterval * (OscilloscopeCount - PretriggerCount) * 1e3) - 50));
					}
					dmas = OscilloscopeCASSY.GetOscilloscopeArray(AB, this.values.Count, Math.Min(remainingValues, 51), 1);
				}
				catch(CASSYException) {
				}
			}
			if(dmas == null) {
				return OscilloscopeStates.Stopped;
			}
			// Each AD sample goes through the same conversion as GetTriggerInt, Factor and Offset
			// included, so stored samples are calibrated values.
			for(int i = 0; i < dmas.Length; ++i) {
				this.values.Add(
					(GetSensorBoxValue(CASSY.ADToVA(dmas[i], Range.Range1) - dacOffset - Range.BoxOffset, yValue)) * Factor + Offset);
			}
			if(dmas.Length==0) {
				return OscilloscopeCASSY.OscilloscopeStatus;
			}
			else {
				return OscilloscopeStates.Run;
			}
		}

		/// <summary>
		/// Accepts times in the recording window with a 0.1 ms tolerance; e.g. 100 pretrigger
		/// samples of 1000 at 1 ms span -0.1001 s to 0.9001 s.
		/// </summary>
		internal bool IsInMeasurement(double time) {
			return time >= -this.PretriggerCount * this.OscilloscopeInterval - 0.0001 &&
				time <= (this.OscilloscopeCount - this.PretriggerCount) * this.OscilloscopeInterval + 0.0001;
		}

		#region Offset Compensation
		/// <summary>
		/// Locks CASSYIOs.SingleMeasurementMutex.
		/// </summary>
		protected void DoSD10Toggle() {
			try {
				CASSYIOs.SingleMeasurementMutex.WaitOne();
				// One read with SD10 and one with the normal range, under the mutex so no other
				// single measurement runs between them; a failure is ignored.
				CASSY.GetInput(AB, CASSYRanges.SD10);
				CASSY.GetInput(AB, Range.Range1);
			}
			catch(CASSYException) {
				//Not available
			}
			finally {
				CASSYIOs.SingleMeasurementMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Sets Offset so the current reading shows as zero: new Offset = -(Value - Offset) =
		/// -MeasuredValue·Factor; e.g. MeasuredValue 0.2, Factor 1 and Offset 0.05 give Offset
		/// -0.2. In fast oscilloscope mode the last stored sample is used instead, and an empty
		/// buffer or NaN sample is skipped.
		/// </summary>
		protected void DoOffsetCompensation() {
			if(OscilloscopeMode == MeasurementMode.FastOscilloscope) {
				int index = this.values.Count - 1;
				if(index >= 0 && !Double.IsNaN(this.values[index])) {
					Offset = -(this.values[index] - Offset);
				}
			}
			else {
				if(ValueValid) {
					Offset = -(Value - Offset);
				}
			}
		}

		/// <summary>
		/// Locks CASSYIOs.SingleMeasurementMutex.
		/// </summary>
		protected void DoSD2Compensation() {
			try {
				CASSYIOs.SingleMeasurementMutex.WaitOne();
				// Reads with SD2 added to the range, waits 2 s, reads normally again and clears
				// Offset, all under the single-measurement mutex.
				CASSY.GetInput(AB, Range.Range1 | CASSYRanges.SD2);
				Thread.Sleep(2000);
				CASSY.GetInput(AB, Range.Range1);
				Offset = 0;
			}
			catch(CASSYException) {
				//Not available
			}
			finally {
				CASSYIOs.SingleMeasurementMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Locks CASSYIOs.SingleMeasurementMutex.
		/// </summary>
		protected void DoDacCompensation(double compResistor) {
			try {
				CASSYIOs.SingleMeasurementMutex.WaitOne();
				double meanTime = CASSY.MeanTime;
				// Mean time is forced to 0.1 s for the procedure and set back at the end; each
				// wait is 2·MeanTime + 50 ms, i.e. 250 ms.
				CASSY.MeanTime = 0.1;
				CASSY.GetInput(AB, Ranges[0].Range1);
				// Starts at 2048 and adjusts the word sent over SPI: each pass measures the mean
				// offset on Ranges[0], adds its DA equivalent scaled by compResistor/50, clamps to
				// 0..4095 and resends, for at most five passes or until the offset is under 2
				// counts.
				int dac = 2048;
				CASSY.SendSerialSensorData(AB, SerialMode.Spi16Bits, dac);
				int i = 0;
				do {
					try {
						// This read's result is discarded; only the read after the wait feeds
						// dacOffset.
						CASSY.GetMinMaxMeanInput(AB, Ranges[0].Range1);
					}
					catch(CASSYException) {
					}
					Thread.Sleep((int)Math.Round(2000 * CASSY.MeanTime) + 50);
					dacOffset = CASSY.GetMinMaxMeanInput(AB, Ranges[0].Range1).Mean;
					// e.g. with compResistor 50 the offset's DA count is added unchanged, and with
					// 100 it is doubled.
					dac = dac + CASSY.VAToDA(dacOffset * compResistor / 50, Ranges[0].Range1);
					if(dac < 0) {
						dac = 0;
					}
					if(dac > 4095) {
						dac = 4095;
					}
					CASSY.SendSerialSensorData(AB, SerialMode.Spi16Bits, dac);
					i++;
				} while(Math.Abs(CASSY.VAToDA(dacOffset, Ranges[0].Range1)) >= 2 && i <= 4);
				try {
					CASSY.GetMinMaxMeanInput(AB, Range.Range1);
				}
				catch(CASSYException) {
				}
				Thread.Sleep((int)Math.Round(2000 * CASSY.MeanTime) + 50);
				// Rechecked on the current range: beyond 500 counts one more correction, still
				// computed with Ranges[0], is sent and remeasured. The final dacOffset is what
				// every later reading subtracts.
				dacOffset = CASSY.GetMinMaxMeanInput(AB, Range.Range1).Mean;
				if(Math.Abs(CASSY.VAToDA(dacOffset, Range.Range1)) > 500) {
					dac = dac + CASSY.VAToDA(dacOffset * compResistor / 50, Ranges[0].Range1);
					if(dac < 0) {
						dac = 0;
					}
					if(dac > 4095) {
						dac = 4095;
					}
					CASSY.SendSerialSensorData(AB, SerialMode.Spi16Bits, dac);
					try {
						CASSY.GetMinMaxMeanInput(AB, Range.Range1);
					}
					catch(CASSYException) {
					}
					Thread.Sleep((int)Math.Round(2000 * CASSY.MeanTime) + 50);
					dacOffset = CASSY.GetMinMaxMeanInput(AB, Range.Range1).Mean;
				}
				Offset = 0;
				CASSY.MeanTime = meanTime;
			}
			catch(CASSYException) {
				//Not available
			}
			finally {
				CASSYIOs.SingleMeasurementMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Locks CASSYIOs.SingleMeasurementMutex.
		/// </summary>
		protected void DoI2CDacCompensation(CASSYRange range0, CASSYRange range1) {
			try {
				CASSYIOs.SingleMeasurementMutex.WaitOne();
				double meanTime = CASSY.MeanTime;
				CASSY.MeanTime = 0.1;
				// Same loop as DoDacCompensation, but range0.BoxOffset holds the measured offset
				// and the word is sent in volatile mode; BoxOffset is zeroed first so the first
				// pass adds nothing to 2048.
				range0.BoxOffset = 0;
				int dac = 2048;
				int i = 0;
				do {
					dac = dac + CASSY.VAToDA(range0.BoxOffset, range0.Range1);
					if(dac < 0) {
						dac = 0;
					}
					if(dac > 4095) {
						dac = 4095;
					}
					CASSY.SendSerialSensorData(AB, SerialMode.Mcp4725Volatile, dac);
					try {
						CASSY.GetMinMaxMeanInput(AB, range0.Range1);
					}
					catch(CASSYException) {
					}
					Thread.Sleep((int)Math.Round(2000 * CASSY.MeanTime) + 50);
					range0.BoxOffset = CASSY.GetMinMaxMeanInput(AB, range0.Range1).Mean;
					i++;
				} while(Math.Abs(CASSY.VAToDA(range0.BoxOffset, range0.Range1)) >= 2 && i <= 4);
				// Only the final word is stored with the persistent mode, and range1's BoxOffset
				// is measured afterwards with that word in place.
				CASSY.SendSerialSensorData(AB, SerialMode.Mcp4725Persistent, dac);
				try {
					CASSY.GetMinMaxMeanInput(AB, range1.Range1);
				}
				catch(CASSYException) {
				}
				Thread.Sleep((int)Math.Round(2000 * CASSY.MeanTime) + 50);
				range1.BoxOffset = CASSY.GetMinMaxMeanInput(AB, range1.Range1).Mean;
				Offset = 0;
				CASSY.MeanTime = meanTime;
			}
			catch(CASSYException) {
				//Not available
			}
			finally {
				CASSYIOs.SingleMeasurementMutex.ReleaseMutex();
			}
		}
		#endregion offset compensation

		#region Under Range
		protected void SetSoftwareUnderRange() {
			// Runs only with auto range on and a next range available; yValue is passed as 0 here,
			// unlike the normal reading path. Both bounds use 80 % of the next range's displayed
			// limits at Center origin, converted to the current unit; e.g. next limits ±1 give a
			// band of ±0.8.
			if(AutoRange && RangeIndex + 1 < Ranges.Count) {
				try {
					var values = CASSY.GetMinMaxMeanInput(AB, Range.Range1);
					double min = GetSensorBoxValue(values.Min - dacOffset - Range.BoxOffset, 0);
					double max = GetSensorBoxValue(values.Max - dacOffset - Range.BoxOffset, 0);
					var nextRange = Ranges[RangeIndex + 1];
					double nextRangeMax = nextRange.GetDisplayedMax(Measurement, Origin.Center) *
						Units.GetUnitFactor(nextRange.Unit, Range.Unit) * 0.8;
					double nextRangeMin = nextRange.GetDisplayedMin(Measurement, Origin.Center) *
						Units.GetUnitFactor(nextRange.Unit, Range.Unit) * 0.8;
					// The peak-to-peak interval counts as under-range when it lies within the band of
					// 80 % of the next range's limits. Any exception clears the flag.
					UnderRange = Math.Min(min, max) > nextRangeMin && Math.Max(min, max) < nextRangeMax;
				}
				catch {
					UnderRange = false;
				}
			}
		}
		#endregion under range
		#endregion oscilloscope
	}
}
