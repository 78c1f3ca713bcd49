/*
 * Lets the user edit a TimeParameters object (recording mode, measurement time and unit, sampling
 * interval, pretrigger, trigger quantity and slope) through pickers and bindable index properties.
 * The index properties translate between picker positions and values in two fixed ascending
 * tables, shifted by intervalOffset and pretriggerOffset. Changes raised by Timing are routed
 * through Timing_PropertyChanged, which refills the interval and pretrigger pickers whenever the
 * measurement time or interval moves, so the offsets and picker contents stay in step with Timing.
 * The view is visible only while Menu is "time".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class TimeSettings : ContentView {

		/// <summary>
		/// When the first contained CASSY has one of these types, MaxValueCount is capped at 1002
		/// instead of Channel.MaxValues.
		/// </summary>
		static readonly CASSYTypes[] restrictedCassyTypes = new CASSYTypes[] { CASSYTypes.Sensor, CASSYTypes.Power };
		public static readonly int MinValueCount = 10;

		public static readonly BindableProperty MenuProperty = BindableProperty.Create ("Menu", typeof(string), typeof(TimeSettings), null, BindingMode.OneWay,
			propertyChanged: OnMenuChanged);
		public static readonly BindableProperty TimingProperty = BindableProperty.Create ("Timing", typeof(TimeParameters), typeof(TimeSettings), new TimeParameters (),
			propertyChanged: OnTimingChanged);

		bool MaxValueCountIsRestricted {
			get {
				return Timing.CASSYIOs.ContainedCASSYs.Any () && restrictedCassyTypes.Contains (Timing.CASSYIOs.ContainedCASSYs.First ().CASSYClassType);
			}
		}
		public int MaxValueCount { get { if (MaxValueCountIsRestricted) return 1002; else return Channel.MaxValues; } }

		/// <summary>
		/// Must stay sorted ascending, because IntervalIndex finds positions in it with
		/// Array.BinarySearch.
		/// </summary>
		readonly List<double> intervalTimes = new List<double>() { 1e-6, 2e-6, 5e-6, 1e-5, 2e-5, 5e-5, 1e-4, 2e-4, 5e-4, 1e-3, 2e-3, 5e-3, 1e-2, 2e-2, 5e-2, 1e-1, 2e-1, 5e-1, 1, 2, 5, 15, 30, 60, 120, 300, 900, 1800, 3600, 7200, 21600, 43200, 86400, };
		/// <summary>
		/// Also sorted ascending for the BinarySearch in PretriggerIndex; picker item 0 is "0", so
		/// picker position p maps to pretriggerValues[p - 1 + pretriggerOffset].
		/// </summary>
		readonly List<double> pretriggerValues = new List<double>() { 1e-4, 2e-4, 5e-4, 1e-3, 2e-3, 5e-3, 1e-2, 2e-2, 5e-2, 1e-1, 2e-1, 5e-1, 1, 2, 5, 15, 30, 60, 120, 300, 900, 1800, 3600, 7200, 21600, 43200, 86400, 172800, 432000, 864000 };
		/// <summary>
		/// Intervals currently shown in intervalPicker; PopulateIntervals compares against it to
		/// decide whether intervalOffset must be recomputed.
		/// </summary>
		List<double> matchingIntervals = new List<double> ();
		int intervalOffset;
		int pretriggerOffset;

		public TimeSettings ()
		{
			InitializeComponent ();
			// The item order matches the positions returned by RecordingIndex: 0 single, 1
			// regulated, 2 auto-repeat.
			recordingPicker.Items.Add (Languages.Manual);
			recordingPicker.Items.Add (Languages.Automatic);
			recordingPicker.Items.Add (Languages.Repeating);
			//add 'Off' item to list, now something can be selected when no trigger channel is active
			triggerQuantityPicker.Items.Add (Languages.Off);

			// Position 0 is rising and 1 is falling, as TriggerSlopeIndex expects.
			triggerSlopePicker.Items.Add (Languages.Rising);
			triggerSlopePicker.Items.Add (Languages.Falling);

			AllPropertiesChanged ();
		}

		void PopulateIntervals ()
		{
			// An interval qualifies when it yields at least MinValueCount values and no more than
			// MaxValueCount values including the end point. With time 1 and a cap of 1002, the
			// list runs from 1e-3 (1001 values) to 1e-1 (10 values). A time of 0 shows every
			// interval.
			var matchingList = intervalTimes.Where (x => Timing.MeasurementTime == 0 ||
			(Timing.MeasurementTime / x >= MinValueCount && Timing.MeasurementTime / x + 1 <= MaxValueCount)).ToList ();

			var globalCI = DependencyService.Get<ILocalize>().GetCurrentCultureInfo()[0];

			for (int i = 0; i < matchingList.Count; i++) {
				
				var x = matchingList [i];		
				// Rounds before adding the end point, e.g. 1 / 1e-3 + 0.5 gives 1000, so the label
				// shows 1001 values.
				int count = (int)(Timing.MeasurementTime / x + 0.5) + 1;
				string name;
				// The unit is chosen by magnitude, so 2e-5 is shown as 20 micro-seconds and 900 as
				// 15 minutes.
				if (x < 1e-3)
				    name = String.Format(globalCI, "{0:F0} {1}", x * 1e6, Units.Micro + Units.Second);
				else if (x < 1)
				    name = String.Format(globalCI, "{0:F0} {1}", x * 1e3, Units.Milli + Units.Second);
				else if (x < 60)
				    name = String.Format(globalCI, "{0:F0} {1}", x, Units.Second);
				else if (x < 3600)
				    name = String.Format(globalCI, "{0:F0} {1}", x / 60, Units.Minute);
				else
				    name = String.Format(globalCI, "{0:F0} {1}", x / 3600, Units.Hour);
				if (Timing.MeasurementTime > 0)
					name += String.Format (" ({0} {1})", count, Languages.Values);
				// Existing entries are renamed in place, missing ones are appended, and the loop
				// below trims any surplus from the end.
				if (intervalPicker.Items.Count > i) {
					//update item name
					intervalPicker.Items [i] = name;
				}
				else //add item
					intervalPicker.Items.Add (name);

			}
			while (intervalPicker.Items.Count > matchingList.Count)
				intervalPicker.Items.RemoveAt (intervalPicker.Items.Count - 1);
			intervalPicker.Update ();
			// The offset and IntervalIndex notification change only when the set of offered
			// intervals changes, not on every relabel.
			if (!matchingList.SequenceEqual (matchingIntervals)) {
				// The offset is the first table entry whose value count fits under MaxValueCount,
				// which is where picker position 0 points.
				intervalOffset = intervalTimes.IndexOf (intervalTimes.FirstOrDefault (x => Timing.MeasurementTime / x + 1 <= MaxValueCount));
				matchingIntervals = matchingList;
				OnPropertyChanged (nameof(IntervalIndex));
			}

		}

		void PopulatePretriggers ()
		{
			pretriggerPicker.Items.Clear ();
			// A pretrigger qualifies when it spans at least MinValueCount samples and, unless
			// MeasurementCount is 0, no more samples than the measurement. For interval 1e-3 and
			// count 1001, that is 1e-2 up to 1; 2 would need 2000 samples.
			var matchingList = pretriggerValues.Where (x => x / Timing.MeasurementInterval >= MinValueCount &&
				((x / Timing.MeasurementInterval <= Timing.MeasurementCount || Timing.MeasurementCount == 0)));
			// For interval 1e-3, this is the index of 1e-2, i.e. 6.
			pretriggerOffset = pretriggerValues.IndexOf (pretriggerValues.FirstOrDefault (x => x / Timing.MeasurementInterval >= MinValueCount));

			var globalCI = DependencyService.Get<ILocalize>().GetCurrentCultureInfo()[0];
			if (pretriggerPicker.Items.Count == 0)
				pretriggerPicker.Items.Add ("0");
			foreach (var x in matchingList) {
				string name;
				if (x < 1e-3)
					name = String.Format(globalCI, "{0:F0} {1}", x * 1e6, Units.Micro + Units.Second);
				else if (x < 1)
					name = String.Format(globalCI, "{0:F0} {1}", x * 1e3, Units.Milli + Units.Second);
				else if (x < 60)
					name = String.Format(globalCI, "{0:F0} {1}", x, Units.Second);
				else if (x < 3600)
					name = String.Format(globalCI, "{0:F0} {1}", x / 60, Units.Minute);
				else
					name = String.Format(globalCI, "{0:F0} {1}", x / 3600, Units.Hour);
				name += String.Format(" ({0} {1})", (int)(x / Timing.MeasurementInterval), Languages.Values);
				pretriggerPicker.Items.Add (name);
			}
			while (pretriggerPicker.Items.Count > matchingList.Count () + 1)
				pretriggerPicker.Items.RemoveAt (pretriggerPicker.Items.Count - 1);
			// Re-derives PretriggerCount from the position PretriggerIndex resolves, so the stored
			// count snaps to a listed duration for the current interval.
			Timing.PretriggerCount = PretriggerIndex > 0 ? (int)(pretriggerValues [PretriggerIndex - 1 + pretriggerOffset] / Timing.MeasurementInterval) : 0;
			pretriggerPicker.Update ();
			OnPropertyChanged (nameof (PretriggerIndex));

		}

		public TimeParameters Timing {
			get { return (TimeParameters)GetValue (TimingProperty); }
			set { SetValue (TimingProperty, value); }
		}

		public string Menu {
			get{ return (string)GetValue (MenuProperty); }
			set{ SetValue (MenuProperty, value); }
		}

		public double MeasurementTimeValue {
			get {
				return Timing.MeasurementTime;
			}
			set {
				// FixInterval reads IntervalIndex, so it is evaluated before any setter below
				// triggers repopulation through Timing_PropertyChanged.
				double fixedInterval = FixInterval (value);
				//the order is important to avoid multiple events!
				Timing.MeasurementTime = value; 
				Timing.MeasurementInterval = fixedInterval;
				Timing.MeasurementTime = value;

			}
		}

		public int MeasurementTimeUnitIndex {
			get {
				// Picker order is milliseconds, seconds, minutes, hours; any other scale,
				// including None, shows as seconds.
				switch (Timing.MeasurementTimeScale) {
				case TimeScale.MilliSec:
					return 0;
				case TimeScale.Min:
					return 2;
				case TimeScale.Hour:
					return 3;
				default:
					return 1;
				}
			}
			set {
				TimeScale newtimeScale = TimeScale.None;
				switch (value) {
				case 0:
					newtimeScale = TimeScale.MilliSec;
					break;
				case 1:
					newtimeScale = TimeScale.None;
					break;
				case 2:
					newtimeScale = TimeScale.Min;
					break;
				case 3:
					newtimeScale = TimeScale.Hour;
					break;
				}
				// The numeric time is rescaled by the ratio of the old and new time factors, so
				// switching the unit keeps the same duration.
				double oldfactor = ChannelValue.GetTimeFactor (Timing.MeasurementTimeScale);
				double newfactor = ChannelValue.GetTimeFactor (newtimeScale);
				double convertedTime = Timing.MeasurementTime * oldfactor / newfactor;
				double fixedInterval = FixInterval (convertedTime);
				//the order is important to avoid multiple events!
				Timing.MeasurementTimeScale = newtimeScale;
				Timing.MeasurementTime = convertedTime;
				Timing.MeasurementInterval = fixedInterval;
				Timing.MeasurementTime = convertedTime;

			}
		}

		public int RecordingIndex {
			get {
				if (Timing.MeasurementMode == MeasurementMode.SingleMeasurement)
					return 0;
				if (!Timing.AutoRepeat)
					return 1;
				
				return 2;
			}
			set {
				if (value != RecordingIndex) {
					switch (value) {
					case 0:
						Timing.AutoRepeat = false;
						Timing.MeasurementMode = MeasurementMode.SingleMeasurement;
						break;
					case 1:
						Timing.AutoRepeat = false;
						Timing.MeasurementMode = MeasurementMode.Regulated;
						break;
					case 2:
						// With no value count, the time is set to MinValueCount intervals, e.g.
						// interval 0.1 gives time 1.
						if (Timing.MeasurementCount == 0) {
							Timing.MeasurementTime = Timing.MeasurementInterval * MinValueCount;

						}
						Timing.AutoRepeat = true;
						Timing.MeasurementMode = MeasurementMode.Regulated;

						break;

					}
					OnPropertyChanged (nameof(RecordingIndex));
				}
			}
		}

		public int IntervalIndex {
			get {
				double measurementInterval = Timing.MeasurementInterval;
				// Returns -1 (no selection) when the current time and interval exceed the
				// restricted value cap.
				if (MaxValueCountIsRestricted && Timing.MeasurementTime / measurementInterval + 1 > MaxValueCount) 
					return -1;
				// Intervals below the first offered entry are clamped to it.
				if (measurementInterval < intervalTimes[intervalOffset])
					measurementInterval = intervalTimes[intervalOffset];
				int index = Array.BinarySearch (intervalTimes.ToArray (), measurementInterval);
				// A missing value gives the complement of its insertion point; subtracting one
				// picks the next smaller entry. For 3e-3, the search returns ~11, which becomes 10
				// (2e-3).
				if (index < 0)
					index = ~index - 1;
				index = index - intervalOffset;
				if (index >= matchingIntervals.Count)
					return -1;
				return index;
			}
			set {
				// -1 comes from a picker with nothing selected and is ignored.
				if (value != -1 && value != IntervalIndex && Timing.MeasurementInterval != intervalTimes [value + intervalOffset]) {

					Timing.MeasurementInterval = intervalTimes [value + intervalOffset];

				}
			}
		}

		public int PretriggerIndex {
			get {
				if (Timing.PretriggerCount == 0)
					return 0;
				
				// The pretrigger is compared as a duration, e.g. 50 samples at 1e-3 gives 0.05,
				// which is table index 8.
				var preTrigger = Timing.PretriggerCount * Timing.MeasurementInterval;
				if (preTrigger < pretriggerValues [pretriggerOffset])
					preTrigger = pretriggerValues [pretriggerOffset];
				var index = Array.BinarySearch (pretriggerValues.ToArray (), preTrigger);
				if (index < 0)
					index = ~index - 1;
				
				// Adds one for the leading "0" item, so with offset 6, index 8 becomes position 3.
				index = index - pretriggerOffset + 1;
				return index;
			}
			set {
				if (value != -1 && value != PretriggerIndex) {
					
					if (value == 0) {
						Timing.PretriggerCount = 0;
						return;
					}
					
					// The sample count is truncated toward zero.
					if (Timing.PretriggerCount != (int)(pretriggerValues [value + pretriggerOffset - 1] / Timing.MeasurementInterval))
						Timing.PretriggerCount = (int)(pretriggerValues [value + pretriggerOffset - 1] / Timing.MeasurementInterval);
				}
			}
		}

		public int TriggerQuantityIndex {
			get {
				// Matches the quantity by its display text; when the text is not in the picker,
				// IndexOf gives -1.
				if (Timing.TriggerQuantity != null && Timing.Trigger)
					return triggerQuantityPicker.Items.IndexOf (StringFormatter.ReplaceAllGreekLetters (Timing.TriggerQuantity.ToolTipText));
				return 0;

			}
			set {
				if (value != -1 && value != TriggerQuantityIndex) {
					// Unsubscribes while changing several Timing properties so the handler does
					// not raise TriggerQuantityIndex in the middle of the update.
					Timing.PropertyChanged -= Timing_PropertyChanged;
					if (value != 0) {
						// First throws InvalidOperationException if no quantity has the selected
						// text.
						Timing.TriggerQuantity = Timing.TriggerQuantities.First (x => StringFormatter.ReplaceAllGreekLetters (x.ToolTipText) == triggerQuantityPicker.Items [value]);
						Timing.Trigger = true;
					} else {
						Timing.TriggerQuantity = null;
						Timing.Trigger = false;
						// Turning the trigger off also drops the pretrigger.
						Timing.PretriggerCount = 0;
					}

					Timing.PropertyChanged += Timing_PropertyChanged;
				}
			}
		}

		public int TriggerSlopeIndex {
			get {
				if (Timing.TriggerRising)
					return 0;
				return 1;

			}
			set {
				if (value != -1 && value != TriggerSlopeIndex) {
					Timing.TriggerRising = (value == 0) ? true : false;
				}
			}
		}


		static void OnMenuChanged (BindableObject bindable, object oldValue, object newValue)
		{
			var timeSettings = bindable as TimeSettings;
			// Shows the view only for the "time" menu; any other value, including null, hides it.
			if (newValue != null && (string)newValue == "time") {
				timeSettings.IsVisible = true;
			} else {
				timeSettings.IsVisible = false;
			}
		}

		static void OnTimingChanged (BindableObject bindable, object oldValue, object newValue)
		{
			var timeSettings = bindable as TimeSettings;
			// Detaches from the previous object so its changes no longer drive this view.
			if (oldValue != null) {
				((TimeParameters)oldValue).PropertyChanged -= timeSettings.Timing_PropertyChanged;
			}
			// A null Timing is replaced with a fresh TimeParameters.
			if (newValue == null) {
				timeSettings.Timing = new TimeParameters ();
			}
			timeSettings.AllPropertiesChanged ();
			timeSettings.Timing.PropertyChanged += timeSettings.Timing_PropertyChanged;
		}

		void Timing_PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName) {
			case "TriggerQuantity":
				OnPropertyChanged (nameof(TriggerQuantityIndex));
				break;
			case "TriggerQuantities":
				TriggerQuantitiesChanged ();
				break;
			case "TriggerRising":
				OnPropertyChanged (nameof(TriggerSlopeIndex));
				break;
			// Intervals are rebuilt before pretriggers so that the interval offset is current when
			// the pretrigger list is built.
			case "MeasurementTime":
				PopulateIntervals ();
				PopulatePretriggers ();
				OnPropertyChanged (nameof(MeasurementTimeValue));
				OnPropertyChanged (nameof(MeasurementTimeUnitIndex));
				break;
			case "MeasurementInterval":
				PopulatePretriggers ();
				OnPropertyChanged (nameof(IntervalIndex));
				break;
			case "MeasurementTimeScale":
				timeToStringConverter.TimeScale = Timing.MeasurementTimeScale;
				break;
			case "MeasurementMode":
				OnPropertyChanged (nameof(RecordingIndex));
				break;

			}
		}

		/// <summary>
		/// Picker item 0 is always Off, so quantity i sits at position i + 1; items are renamed
		/// only when their text differs, and any surplus is trimmed from the end.
		/// </summary>
		void TriggerQuantitiesChanged ()
		{
			var quantities = Timing.TriggerQuantities;
			for (int i = 0; i < quantities.Count; i++) {

				if (triggerQuantityPicker.Items.Count <= i + 1) //also accounting for first item
					triggerQuantityPicker.Items.Add (StringFormatter.ReplaceAllGreekLetters (quantities [i].ToolTipText));
				else if (triggerQuantityPicker.Items [i + 1] != StringFormatter.ReplaceAllGreekLetters (quantities [i].ToolTipText))
					triggerQuantityPicker.Items [i + 1] = StringFormatter.ReplaceAllGreekLetters (quantities [i].ToolTipText);
			}
			while (triggerQuantityPicker.Items.Count > quantities.Count + 1) {
				triggerQuantityPicker.Items.RemoveAt (triggerQuantityPicker.Items.Count - 1);
			}
			OnPropertyChanged (nameof(TriggerQuantityIndex));
		}



		void clearAll_Clicked (object sender, EventArgs e)
		{
			Timing.CASSYIOs.ClearValues ();
			// Clearing Menu hides the view through OnMenuChanged.
			Menu = null;
		}

		void clearLast_Clicked (object sender, EventArgs e)
		{
			Timing.CASSYIOs.ClearLastValue ();
			Menu = null;
		}

		/// <summary>
		/// Starting from the selected interval, steps to smaller table entries until the time
		/// yields at least MinValueCount values. For time 0.05 and interval 0.01 (5 values), it
		/// moves to 5e-3 (10 values). With no positive time or no selection, the current interval
		/// is kept.
		/// </summary>
		double FixInterval (double measurementTime)
		{
			if (measurementTime > 0 && IntervalIndex > -1) {
				int index = IntervalIndex + intervalOffset;
				//the desired interval might not be possible with the given time
				//so we keep reducing the interval until we find one
				while (measurementTime / intervalTimes [index] < MinValueCount) {
					index--;
				}

				return intervalTimes [index];
			}
			return Timing.MeasurementInterval;
		}

		void AllPropertiesChanged ()
		{
			OnPropertyChanged (nameof(RecordingIndex));
			OnPropertyChanged (nameof(MeasurementTimeUnitIndex));
			OnPropertyChanged (nameof(MeasurementTimeValue));
			OnPropertyChanged ("MeasurementTimeValueFromEntry");
			OnPropertyChanged (nameof(IntervalIndex));
			OnPropertyChanged (nameof(TriggerSlopeIndex));
			OnPropertyChanged (nameof(TriggerQuantityIndex));
			PopulateIntervals ();
			PopulatePretriggers ();
			// Selections are set directly after the lists are rebuilt, because a picker selection
			// refers to positions in its current items.
			intervalPicker.SelectedIndex = IntervalIndex;
			pretriggerPicker.SelectedIndex = PretriggerIndex;
			// A trigger without a quantity cannot stay enabled.
			if (Timing.TriggerQuantity == null)
				Timing.Trigger = false;
			TriggerQuantitiesChanged ();
		}
	}
}
