/*
 * Holds one measurement channel: up to 10000 values cached in parallel arrays, together with the
 * channel's display settings. The values come from a device's time list, from a quantity's value
 * list, or are set through the indexer when neither source is attached. Source list changes go
 * through Values_CollectionChanged into AddValues, which fills the cache and ValueCount. The
 * matching CollectionChanged notification is then posted to the UI thread with
 * Device.BeginInvokeOnMainThread. Setting changes raise Changed through OnChanged, which stays
 * silent while DisableUpdate calls outnumber EnableUpdate calls. Maximum and Minimum scan only
 * newly added values, and Write and Read store the settings and values as a "channel" XML element.
 */
extern alias ApiAssembly;
using WELVAVEX.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using Xamarin.Forms;

using WELVAVEX.Api.IOs;

namespace PelvoTia
{
    public class Channel : INotifyCollectionChanged, IDisposable, IDisposedEvent
    {
        /// <summary>
        /// Caps both cache arrays. AddValues, Read and the indexer drop or reject anything at or
        /// beyond this index.
        /// </summary>
        public static readonly int MaxValues = 10000;

        public string text;

        bool autoRange;

        bool autoUnitFactor;

        DateTime dateTime;

        int dec;

        bool logScale;

        bool fullScale;

        bool overRange;

        bool rounded;

        /// <summary>
        /// Nesting counter raised by DisableUpdate and lowered by EnableUpdate; OnChanged raises
        /// nothing while it is above zero.
        /// </summary>
        int disabled;

        /// <summary>
        /// Zoomed range captured by Zoom with reset set; each later Zoom call scales and pans
        /// relative to this snapshot, not to the current zoom, so gesture steps do not compound.
        /// </summary>
        Range panStartRange;

        /// <summary>
        /// Non-null while the channel mirrors a quantity; the ParentQuantity and CASSYIOs setters
        /// keep this and cassyios from both being set.
        /// </summary>
        CASSYQuantitiyNotifyer parentQuantity;

        string quantity;

        string symbol;

        string unit;

        Range range;

        double scale;

        /// <summary>
        /// Zero means no factor; Write omits the attribute then, and parentQuantity_RangeChanged
        /// refreshes it from the quantity.
        /// </summary>
        double rmsFactor = 0;

        double convertingFactor;
        /// <summary>
        /// Raw stored type; the TimeChannelType getter reports None instead whenever no device is
        /// attached and the parent quantity is not a time quantity.
        /// </summary>
        private TimeChannelType timeChannelType;

        /// <summary>
        /// Live instance count: each constructor chain increments it and the finalizer decrements
        /// it.
        /// </summary>
        private static int counter;

        private TimeScale timeScale;

        /// <summary>
        /// Number of leading values already folded into oldMaximum, so Maximum only has to scan
        /// values added after that point.
        /// </summary>
        private int valueCountMaximum;

        /// <summary>
        /// Same as valueCountMaximum, for oldMinimum.
        /// </summary>
        private int valueCountMinimum;

        private Range zoomedRange;

        /// <summary>
        /// Seconds added to each device time as AddValues caches it; recomputed whenever a fill
        /// starts at index 0.
        /// </summary>
        private double tOffset;

        public void Write(XmlWriter xml, object reference)
        {

        }

        /// <summary>
        /// Starting range for a new channel and for a freshly attached device.
        /// </summary>
        private Range defaultRange = new Range(0, 1);
        /// <summary>
        /// Fallback range for sample-number channels, used as the floor in UpdateAutoTimeRange.
        /// </summary>
        private Range defaultNRange = new Range(0, 10);

        /// <summary>
        /// Spans 100 sampling intervals, e.g. an interval of 0.001 s gives 0 to 0.1; with no device
        /// it collapses to 0 to 0.
        /// </summary>
        private Range defaultTRange
        {
            get
            {
                if (cassyios != null)
                    return new Range(0, 100 * cassyios.OscilloscopeInterval);
                else
                    return new Range(0, 0);
            }

        }

        /// <summary>
        /// The infinities make an empty channel report Maximum as negative and Minimum as positive
        /// infinity, which AutoRange detects through IsInfinity.
        /// </summary>
        double oldMaximum = Double.NegativeInfinity;
        double oldMinimum = Double.PositiveInfinity;

        /// <summary>
        /// Slot objects are kept and reused through ChannelValue.Reset; whether the indexer hands
        /// one out depends only on the matching flag in cachedValuesValid.
        /// </summary>
        ChannelValue[] cachedValues = new ChannelValue[MaxValues];
        bool[] cachedValuesValid = new bool[MaxValues];

        public event EventHandler<ChangedEventArgs> Changed;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event EventHandler<OutOfRangeEventArgs> OutOfRange;

        public event EventHandler Disposed;

        /// <summary>
        /// Recomputes even when the value is unchanged, so OnChanged(Complete) can reapply it by
        /// assigning AutoRange to itself.
        /// </summary>
        public bool AutoRange
        {
            get { return autoRange; }
            set
            {
                autoRange = value;

                var outOfRange = OutOfRange;
                // The work is done if either auto ranging is on or someone listens for OutOfRange;
                // otherwise only the flag is stored.
                if (autoRange || outOfRange != null)
                {
                    var r1 = new Range(Minimum, Maximum);
                    // Widens the data bounds by Extend with 0.05, on a log or linear basis
                    // matching the display conversion.
                    var r2 = r1.Extend(
                        0.05,
                        Conversion == Conversion.Log ? RangeExtend.Log : RangeExtend.Linear);
                    // An empty channel has infinite bounds, so nothing is reported or applied
                    // until values exist.
                    if (!r2.IsInfinity)
                    {
                        // Listeners hear about the widened range while the old Range is still in
                        // place.
                        if (outOfRange != null && r2.OutOfRange(Range))
                            outOfRange.Invoke(
                                this,
                                new OutOfRangeEventArgs(r1.Min, r1.Max, r2));
                        if (autoRange)
                            Range = r2;
                    }
                }
            }
        }

        private bool autoTimeRange;

        /// <summary>
        /// Only a real change re-runs UpdateAutoTimeRange.
        /// </summary>
        public bool AutoTimeRange
        {
            get { return autoTimeRange; }
            set
            {
                if (value == autoTimeRange)
                    return;

                autoTimeRange = value;

                UpdateAutoTimeRange();
            }
        }

        public bool AutoUnitFactor
        {
            get { return autoUnitFactor; }
            set
            {
                autoUnitFactor = value;
            }
        }

        public Boolean ConstValue
        {
            get;
            set;
        }

        public Double Value
        {
            get;
            set;
        }

        private CASSYIOs cassyios;
        /// <summary>
        /// Attaching a device makes this a time channel fed by the device's Times list.
        /// </summary>
        public CASSYIOs CASSYIOs
        {
            get
            {
                return cassyios;
            }
            set
            {
                // The old device's handlers are removed first so it can no longer write into this
                // channel's cache.
                if (cassyios != null)
                {
                    cassyios.MeasurementParameterChanged -= cassyios_MeasurementParameterChanged;
                    cassyios.Times.CollectionChanged -= Values_CollectionChanged;
                }

                cassyios = value;

                if (cassyios != null)
                {
                    // Writes the field directly, so the TimeChannelType setter's symbol and range
                    // logic is skipped; the handler call below sets range and precision instead.
                    timeChannelType = TimeChannelType.T;

                    Range = defaultRange;

                    // Detaches any quantity before the device handlers go in, since both would
                    // feed the same cache.
                    ParentQuantity = null;
                    cassyios.MeasurementParameterChanged += cassyios_MeasurementParameterChanged;
                    // Called once by hand so the device's current parameters apply without waiting
                    // for the first change event.
                    cassyios_MeasurementParameterChanged(this, EventArgs.Empty);
                    cassyios.Times.CollectionChanged += Values_CollectionChanged;
                    // Loads the times the device already has; later additions arrive through
                    // Values_CollectionChanged.
                    ResetCachedValues(cassyios.Times);
                }
                else
                {
                    ResetCachedValues(null);
                }
            }
        }

        /// <summary>
        /// Log only when LogScale is set; AutoRange uses it to pick how the bounds are widened.
        /// </summary>
        public Conversion Conversion
        {
            get
            {
                return LogScale ?
                    Conversion.Log : Conversion.None;
            }
        }

        /// <summary>
        /// Zahl der Stellen nach dem Komma in der Ausgabe
        /// </summary>
        public int Dec
        {
            // Decimal places used when values are shown.
            get
            {
                return dec;
            }
            set
            {
                // Clamped to -9 through 9, e.g. 12 becomes 9 and -15 becomes -9.
                if (value < -9) value = -9;
                if (value > 9) value = 9;
                if (dec == value)
                    return;

                dec = value;
                // The new value is pushed to the parent quantity only when that quantity
                // implements IRangeQuantity.
                WELVAVEX.Components.IRangeQuantity q = ParentQuantity as WELVAVEX.Components.IRangeQuantity;
                if (q != null)
                    q.Dec = dec;

                OnChanged(ChangedEvent.Range);
            }
        }

        /// <summary>
        /// Wie der Name schon sagt, ist ein Kanal auf der y-Achse im Log Maßstab darstellbar
        /// </summary>
        public bool LogScale
        {
            get
            {
                return logScale;
            }
            set
            {
                if (logScale == value)
                    return;
                logScale = value;
                OnChanged(ChangedEvent.Range);
            }
        }

        public bool FullScale
        {
            get
            {
                return fullScale;
            }
            // Switching full scale recomputes the range from the parent quantity at once; without
            // a parent the flag only takes effect later.
            set
            {
                if (fullScale == value)
                    return;
                fullScale = value;

                if (parentQuantity != null)
                    parentQuantity_RangeChanged(parentQuantity);
            }
        }

        #region public double Maximum

        /// <summary>
        /// gibt den maximalen Wert des Kanals
        /// </summary>
        public double Maximum
        {
            // Sample-number channels hold 1 through ValueCount, so their maximum is the count
            // itself.
            get
            {
                if (TimeChannelType == TimeChannelType.N)
                    return ValueCount;

                // With no new values since the last scan, the cached result is returned.
                if (ValueCount == valueCountMaximum)
                    return oldMaximum;

                var result = Double.NegativeInfinity;
                try
                {
                    // A shrunk channel is rescanned from index 0. Otherwise the scan starts from
                    // the old maximum and covers only new slots, e.g. 5 cached values with maximum
                    // 3.0 and a count of 8 scan indices 5 to 7 against 3.0.
                    if (ValueCount < valueCountMaximum)
                        valueCountMaximum = 0;
                    else result = oldMaximum;

                    for (int i = valueCountMaximum; i < ValueCount; i++)
                    {
                        if (this[i].Value > result)
                            result = this[i].Value;
                    }
                }
                catch (IndexOutOfRangeException)
                { }

                valueCountMaximum = ValueCount;
                oldMaximum = result;

                return result;
            }
        }

        #endregion

        #region public double Minimum

        /// <summary>
        /// gibt den minimalen Wert des Kanals
        /// </summary>
        public double Minimum
        {
            // Mirrors Maximum; a sample-number channel starts at 1.
            get
            {
                if (TimeChannelType == TimeChannelType.N)
                    return 1;

                if (ValueCount == valueCountMinimum)
                    return oldMinimum;

                var result = Double.PositiveInfinity;
                try
                {
                    if (ValueCount < valueCountMinimum)
                        valueCountMinimum = 0;
                    else result = oldMinimum;

                    for (int i = valueCountMinimum; i < ValueCount; i++)
                        if (this[i].Value < result)
                            result = this[i].Value;
                }
                catch (IndexOutOfRangeException)
                { }

                valueCountMinimum = ValueCount;
                oldMinimum = result;

                return result;
            }
        }

        #endregion

        public bool OverRange
        {
            get
            {
                return overRange;
            }
            // Raises a ChannelValue change so views can mark the over-range state.
            set
            {
                if (overRange == value)
                    return;

                overRange = value;
                OnChanged(ChangedEvent.ChannelValue);
            }
        }

        public WELVAVEX.Api.IOs.CASSYQuantity ParentQuantity
        {
            get
            {
                return parentQuantity != null ? parentQuantity.Quantity : null;
            }
            // Switching to a quantity makes this channel mirror that quantity's values and
            // settings.
            set
            {
                // Handlers are removed only when a different quantity (or null) is assigned.
                if (parentQuantity != null && parentQuantity.Quantity != value)
                {
                    parentQuantity.PropertyChanged -= parentQuantity_PropertyChanged;
                    ((INotifyCollectionChanged)ParentQuantity.Values).CollectionChanged -= Values_CollectionChanged;
                    parentQuantity = null;
                }

                if (value != null)
                {
                    // Wrapping comes first, because the calls below read name and symbol through
                    // the wrapper.
                    parentQuantity = new CASSYQuantitiyNotifyer(value);

                    // Drops any device source, so only one feed writes the cache.
                    CASSYIOs = null;
                    AutoRange = false;
                    Quantity = parentQuantity.Name;
                    Symbol = parentQuantity.Symbol;
                    if (value.IsTime())
                        TimeChannelType = TimeChannelType.T;

                    parentQuantity.PropertyChanged += parentQuantity_PropertyChanged;
                    // Replays Range and Value notifications by hand so unit, decimals, scale,
                    // range and over-range state are copied straight away.
                    parentQuantity_PropertyChanged(parentQuantity, new PropertyChangedEventArgs("Range"));
                    parentQuantity_PropertyChanged(parentQuantity, new PropertyChangedEventArgs("Value"));
                    ((INotifyCollectionChanged)ParentQuantity.Values).CollectionChanged += Values_CollectionChanged;
                    // Loads the quantity's existing values; later additions come through
                    // Values_CollectionChanged.
                    ResetCachedValues(ParentQuantity.Values);
                }
                else
                {
                    ResetCachedValues(null);
                }
            }
        }

        /// <summary>
        /// Gibt True wenn Kanal live Daten enthält, False falls Kanal leer ist
        /// Wird benötigt um bei ausgewählWerterem Experiment die y-Achse zu aktualisieren
        /// </summary>
        public bool HasLiveData
        {
            // A device takes precedence: when one is attached, only its Times count is checked.
            get
            {
                // Prüft ob CassyIOs oder ParentQuantity definiert sind und dessen Live-Daten enthalten
                if (CASSYIOs != null)
                {
                    if (CASSYIOs.Times.Count > 0)
                        return true;
                }
                else if (ParentQuantity != null)
                {
                    if (ParentQuantity.Values.Count > 0)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Serves both the device's Times list and a quantity's Values list. The cache is updated
        /// at once on the raising thread, and the notification is posted to the UI thread with a
        /// list of cached slot objects taken before posting.
        /// </summary>
        private void Values_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    AddValues(e.NewItems, e.NewStartingIndex, e.NewItems.Count);

                    var newItems = cachedValues.Skip(e.NewStartingIndex).Take(e.NewItems.Count).ToList();
                    Device.BeginInvokeOnMainThread(
                        () => OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Add,
                            newItems,
                            e.NewStartingIndex)));

                    break;


                case NotifyCollectionChangedAction.Replace:
                    // A replace rewrites the slots in place and reports the same objects as both
                    // old and new items.
                    AddValues(e.NewItems, e.NewStartingIndex, e.NewItems.Count);
                    var newItemsReplace = cachedValues.Skip(e.NewStartingIndex).Take(e.NewItems.Count).ToList();
                    Device.BeginInvokeOnMainThread(
                        () => OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Replace,
                            newItemsReplace,
                            newItemsReplace,
                            e.NewStartingIndex)));
                    break;

                case NotifyCollectionChangedAction.Remove:
                    var oldItems = cachedValues.Skip(e.OldStartingIndex).Take(e.OldItems.Count).ToList();
                    // Only slots inside the cache are invalidated; indices at or beyond MaxValues
                    // are skipped.
                    for (int i = 0; i < e.OldItems.Count && e.OldStartingIndex + i < MaxValues; i++)
                        cachedValuesValid[e.OldStartingIndex + i] = false;
                    // Removal is treated as cutting the series at OldStartingIndex. Everything
                    // from there on is dropped from the count; a removal beyond the cache keeps it.
                    ValueCount = Math.Min(ValueCount, e.OldStartingIndex);

                    Device.BeginInvokeOnMainThread(
                        () => OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Remove,
                            oldItems,
                            e.OldStartingIndex)));
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // The raising list itself is reloaded, so sender must be an IList.
                    ResetCachedValues((IList)sender);
                    Device.BeginInvokeOnMainThread(
                        () => OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Reset)));
                    break;

                default:
                    // Move and any other action are rejected.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Rebuilds sample numbers 1 through the source's ValueCount. The list argument is null, so
        /// this channel's stored type must be N; the other branch of AddValues reads from the list.
        /// </summary>
        public void UpdateNChannelFromChannel(Channel channel)
        {
            ResetCachedValues();
            AddValues(null, 0, channel.ValueCount);
        }

        /// <summary>
        /// Writes count values into the cache from startIndex, reusing slot objects, and sets
        /// ValueCount to the end of the written block.
        /// </summary>
        void AddValues(IList list, int startIndex, int count)
        {
            // Clamps the block to the cache, e.g. start 9990 with 20 values keeps 10.
            if (startIndex + count > MaxValues)
                count = MaxValues - startIndex;

            // A fill from index 0 is a full reload; views get a zoom change and a Reset on the UI
            // thread.
            if (startIndex == 0)
            {
                // On the hour scale, the device's times are shifted by the seconds between midnight
                // and the oscilloscope start time, so values read as time of day. A quantity's times
                // have no start time and stay unshifted.
                if (TimeScale == TimeScale.Hour && count > 0 && CASSYIOs != null)
                {
                    tOffset = CASSYIOs.OscilloscopeStartTime.Subtract(DateTime.Today).TotalSeconds;
                }
                else
                {
                    tOffset = 0;
                }                
                Device.BeginInvokeOnMainThread(() => OnChanged(ChangedEvent.Zoom));
                Device.BeginInvokeOnMainThread(() => OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)));
            }

            // Slots rewritten below the scanned count make the cached bounds stale.
            if (startIndex < valueCountMaximum)
            {
                valueCountMaximum = 0;
                oldMaximum = Double.NegativeInfinity;
            }
            if (startIndex < valueCountMinimum)
            {
                valueCountMinimum = 0;
                oldMinimum = Double.PositiveInfinity;
            }

            for (int i = 0; i < count; i++)
            {
                // A sample-number slot holds its 1-based index. Other slots unbox list[i] as a
                // double, so list elements must be boxed doubles; the time offset is added to
                // each.
                if (cachedValues[startIndex + i] == null)
                    if (timeChannelType == TimeChannelType.N)
                        cachedValues[startIndex + i] = new ChannelValue(startIndex + i + 1, this);
                    else
                        cachedValues[startIndex + i] = new ChannelValue((double)list[i] + tOffset, this);
                else
                    if (timeChannelType == TimeChannelType.N)
                        cachedValues[startIndex + i].Reset(startIndex + i + 1, this);
                    else
                        cachedValues[startIndex + i].Reset((double)list[i] + tOffset, this);

                cachedValuesValid[startIndex + i] = true;
            }

            // E.g. start 4 with 3 values gives a count of 7.
            ValueCount = startIndex + count;
        }

        public void DeleteLastValue()
        {
            // An empty channel has i = -1 and returns unchanged.
            var i = ValueCount - 1;

            if (i < 0)
                return;

            // The removed object is captured before its value is reset to 0, and is reported with
            // its index on the UI thread.
            var oldItems = cachedValues.Skip(i).Take(1).ToList<ChannelValue>();
            cachedValues[i].Reset(0, this);
            cachedValuesValid[i] = false;
            ValueCount--;

            Device.BeginInvokeOnMainThread(
                () => OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Remove,
                    oldItems,
                    i)));
        }

        /// <summary>
        /// gibt die eingestellte Stellenzahl zum Kanal
        /// </summary>
        public double Precision
        {
            get
            {
                // E.g. Dec 2 gives 0.01, and Dec -1 gives 10.
                return Math.Pow(10, -Dec);
            }
            set
            {
                // Zero is ignored; other values set Dec through ChannelValue.Precision.
                if (value != 0)
                    Dec = ChannelValue.Precision(value);
            }
        }

        /// <summary>
        /// gibt den Messgrößentext zurück bzw. setzt diesen
        /// </summary>
        /// <value>
        /// Contains the quantity text.
        /// </value>
        public string Quantity
        {
            get
            {
                return quantity;
            }
            set
            {
                if (quantity != value)
                {
                    quantity = value;
                    OnChanged(ChangedEvent.Text);
                }
            }
        }

        /// <summary>
        /// gibt den Wertebereich des Kanals zurück bzw. setzt diesen
        /// </summary>
        public Range Range
        {
            get
            {
                return range;
            }
            set
            {
                if (range == value)
                    return;

                range = value;
                // When the parent quantity implements IRangeQuantity, the new bounds are pushed
                // back to it.
                WELVAVEX.Components.IRangeQuantity q = ParentQuantity as WELVAVEX.Components.IRangeQuantity;
                if (q != null)
                {
                    q.Min = range.Min;
                    q.Max = range.Max;
                }
                // Any new range drops the current zoom and shows the full range.
                ZoomedRange = value;
                OnChanged(ChangedEvent.Range);
            }
        }

        public double RmsFactor
        {
            get { return rmsFactor; }
        }

        public bool Rounded
        {
            get
            {
                return rounded;
            }
            set
            {
                rounded = value;
            }
        }

        public double Scale
        {
            get
            {
                return scale;
            }
            set
            {
                // Negative scales are flipped, e.g. -10 becomes 10; zero is ignored.
                if (value < 0)
                    value = -value;
                if (value == 0 || scale == value)
                    return;
                scale = value;
                OnChanged(ChangedEvent.Range);
            }
        }

        /// <summary>
        /// gibt den Formelzeichen-Text des Kanals zurück bzw. setzt diesen
        /// </summary>
        public string Symbol
        {
            get
            {
                return symbol;
            }
            set
            {
                if (symbol == value)
                    return;

                symbol = value;
                OnChanged(ChangedEvent.Text);
            }
        }

        ///// <summary>
        ///// gibt den Text bestehend aus Formelzeichen und Einheit als String zurück bzw. setzt ihn
        ///// </summary>
        public string SymbolUnit
        {
            get
            {
                return ConcatSymbolUnit(Symbol, Unit);
            }
        }

        ///// <summary>
        ///// gibt den Text des Kanals zurück bzw. setzt diesen
        ///// </summary>
        ///// <value>
        ///// Contains the text.
        ///// </value>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        public TimeChannelType TimeChannelType
        {
            // Without a device, only a time quantity keeps its stored type; every other quantity
            // reports None.
            get
            {
                if (cassyios == null && !ParentQuantity.IsTime())
                    return TimeChannelType.None;
                else
                    return timeChannelType;
            }
            set
            {
                // The field is assigned only after this check passes, and before the None check
                // further down.
                if (cassyios == null && value != TimeChannelType.None && !ParentQuantity.IsTime())
                    throw new ArgumentException("Cannot set TimeChannelType != None when cassyios == null");

                timeChannelType = value;
                if (cassyios != null)
                {
                    if (timeChannelType == TimeChannelType.T)
                    {
                        // Symbol and unit fields are set directly here, so no Text change is
                        // raised for them.
                        symbol = "t";
                        // Sets the unit for the current time scale and reloads the times.
                        SetAutoTimeScale();

                        Precision = cassyios.OscilloscopeInterval;
                        Range = defaultTRange;
                    }
                    else if (timeChannelType == TimeChannelType.N)
                    {
                        // Sample numbers have no unit and no decimals.
                        symbol = "n";
                        unit = String.Empty;
                        dec = 0;
                        Range = defaultNRange;
                    }
                    else
                        throw new ArgumentException("Cannot set TimeChannelType == None when cassyioList != null");
                }
            }
        }

        /// <summary>
        /// Unlisted scales return an empty string.
        /// </summary>
        public static string TimeScaleToUnit(TimeScale scale)
        {
            string result = String.Empty;
            switch (scale)
            {
                case TimeScale.Hour:
                    result = Units.Hour;
                    break;
                case TimeScale.MilliSec:
                    result = Units.Milli + Units.Second;
                    break;
                case TimeScale.Min:
                    result = Units.Minute;
                    break;
                case TimeScale.None:
                    result = Units.Second;
                    break;
            }

            return result;
        }
        /// <summary>
        /// Reloading matters because AddValues recomputes the hour-scale offset on a fill from
        /// index 0.
        /// </summary>
        void SetAutoTimeScale()
        {
            if (TimeChannelType == TimeChannelType.T)
            {
                Unit = TimeScaleToUnit(TimeScale);

                if (cassyios != null)
                    ResetCachedValues(cassyios.Times);
                else if (parentQuantity != null)
                    ResetCachedValues(ParentQuantity.Values);
            }
            else
                TimeScale = TimeScale.None;
        }

        /// <summary>
        /// gibt den Zeitfaktor bzw. den Faktor zur Zeitskala zurück
        /// </summary>
        public double TimeFactor
        {
            get
            {
                return ChannelValue.GetTimeFactor(TimeScale);
            }
        }

        /// <summary>
        /// gibt den aktuell ausgewählten Zeitmaßstab zurück bzw. setzt diesen
        /// </summary>
        public TimeScale TimeScale
        {
            get
            {
                return timeScale;
            }
            set
            {
                if (timeScale == value)
                    return;
                // Changed is raised before the unit and values are refreshed by SetAutoTimeScale.
                timeScale = value;
                OnChanged(ChangedEvent.Range);

                SetAutoTimeScale();
            }
        }

        /// <summary>
        /// gibt einen String mit der Einheit eines Kanals wieder bzw. setzt diesen
        /// </summary>
        public string Unit
        {
            get
            {
                return unit;
            }
            set
            {
                if (unit == value)
                    return;
                unit = value;
                OnChanged(ChangedEvent.Text);
            }
        }

        /// <summary>
        /// Gibt die maximale Anzahl der Kanalwerte zurück
        /// </summary>
        public int ValueCount
        {
            // Number of leading slots treated as filled; GetEnumerator and Write walk this many.
            get;
            private set;
        }

        /// <summary>
        /// Gibt den Bereichdes Kanals zurück, der derzeit in der y-Achse angezeigt wird bzw. setzt diesen
        /// </summary>
        public Range ZoomedRange
        {
            // The stored zoom is in the same values as Range, so on the hour scale in time of day.
            get
            {
                return zoomedRange;
            }
            set
            {
                // Compared before clamping, so assigning the same unclamped range again changes
                // nothing.
                if (zoomedRange == value)
                    return;

                zoomedRange = value;

                // Clamped inside Range, e.g. range 0 to 10 with zoom -2 to 5 stores 0 to 5.
                if (zoomedRange.Min < range.Min)
                    zoomedRange.Min = range.Min;

                if (zoomedRange.Max > range.Max)
                    zoomedRange.Max = range.Max;

                OnChanged(ChangedEvent.Zoom);
            }
        }

        internal double ConvertingFactor
        {
            get
            {
                return convertingFactor;
            }
            set
            {
                convertingFactor = value;
            }
        }

        public ChannelValue this[int index]
        {
            get
            {
                // Out-of-bounds or invalid slots return null rather than throw.
                if (index < 0 || index >= MaxValues || !cachedValuesValid[index])
                {
                    ChannelValue result;
                    result = null;
                    return result;
                }
                else
                    return cachedValues[index];
            }
            set
            {
                // Direct writes are allowed only on a channel with no device or quantity feeding
                // it.
                if ((cassyios != null) || (ParentQuantity != null))
                    throw new InvalidOperationException();

                cachedValues[index] = value;
                cachedValuesValid[index] = value != null;
                // ValueCount becomes the length of the leading run of valid slots. E.g. with 0 to
                // 2 valid, setting slot 4 keeps the count at 3; then setting slot 3 makes it 5.
                var i = 0;
                while (i < MaxValues && cachedValuesValid[i])
                    i++;
                ValueCount = i;
            }
        }

        public ChannelValue this[double index]
        {
            get
            {
                return GetInterpolatedValue(index);
            }
        }

        /// <summary>
        /// With AutoTimeRange on, the range is rebuilt from the data when data leaves it, or when
        /// it has grown beyond the defaults while data shrank. The rebuilt span is Minimum plus the
        /// data width times the square root of 2, floored to the default range. E.g. an N channel
        /// with 20 samples: 1 to 27.87, then min lowered to 0.
        /// </summary>
        public void UpdateAutoTimeRange()
        {
            if (AutoTimeRange)
            {
                var range = Range;

                var defaultRange = TimeChannelType == TimeChannelType.N ? defaultNRange : defaultTRange;

                var d_value = Maximum - Minimum;

                if (Maximum > range.Max || //max outside
                    Minimum < Range.Min || //min outside
                    (Minimum > range.Min && range.Min < defaultRange.Min) || //overgrowth min
                    (Maximum < range.Max - d_value * (Math.Sqrt(2) - 1) && range.Max > defaultRange.Max)) //overgrowth max
                {
                    range = new Range(Minimum, Minimum + d_value * (Math.Sqrt(2)));
                }

                // NaN can arise from an empty channel's infinite bounds, and falls back to the
                // default end.
                if (range.Max < defaultRange.Max || double.IsNaN(range.Max))
                {
                    range.Max = defaultRange.Max;
                }

                if (range.Min > defaultRange.Min || double.IsNaN(range.Min))
                {
                    range.Min = defaultRange.Min;
                }

                Range = range;
            }
        }

        /// <summary>
        /// Copies auto-time behaviour from a source channel. source.cassyios must be set, and so
        /// must this channel's device when it is a time channel.
        /// </summary>
        public void CopyAutoTimeFromChannel(Channel source)
        {
            if (source.cassyios.OscilloscopeTime > 0 && source.cassyios.MeasurementMode != MeasurementMode.SingleMeasurement)
            {
                // With a fixed oscilloscope time, the source's flag and range are taken as they
                // are; otherwise the range follows this channel's own data.
                AutoTimeRange = source.AutoTimeRange;
                Range = source.Range;
            }
            else
            {
                AutoTimeRange = true;
                UpdateAutoTimeRange();
            }

            if (timeChannelType == TimeChannelType.T)
                Precision = cassyios.OscilloscopeInterval;
            else
                dec = 0;
        }

        /// <summary>
        /// A fixed oscilloscope time, outside manual recording, gives a fixed range shifted left by
        /// the pretrigger time. Example: 1 s total with 100 pretrigger samples at 1 ms
        /// gives -0.1 to 0.9 s. Otherwise the range follows the data.
        /// </summary>
        private void cassyios_MeasurementParameterChanged(object sender, EventArgs e)
        {

            // Also called directly by the CASSYIOs setter, so cassyios is non-null here.
            if (cassyios.OscilloscopeTime > 0 && cassyios.MeasurementMode != MeasurementMode.SingleMeasurement)
            {
                AutoTimeRange = false;
                // Subtracting the number shifts both ends of the range left by the pretrigger
                // time.
                Range = new Range(0, cassyios.OscilloscopeTime) - (cassyios.Trigger ? cassyios.PretriggerCount * cassyios.OscilloscopeInterval : 0);
            }
            else
            {
                AutoTimeRange = true;
                UpdateAutoTimeRange();
            }

            // A time channel shows as many decimals as the sampling interval needs; other types
            // get 0 through the field, with no change event.
            if (timeChannelType == TimeChannelType.T)
                Precision = cassyios.OscilloscopeInterval;
            else
                dec = 0;
        }

        public Channel()
            : this((ApiAssembly::System.ComponentModel.IContainer)null)
        { }

        /// <summary>
        /// The container argument is not stored. Defaults: range 0 to 1, scale 25, one decimal,
        /// rounding on, factor 1.
        /// </summary>
        public Channel(ApiAssembly::System.ComponentModel.IContainer container)
        {
            quantity = "";
            symbol = "";
            unit = "";
            text = "";

            range = defaultRange;
            zoomedRange = defaultRange;

            scale = 25;
            dec = 1;
            timeScale = TimeScale.None;
            rounded = true;
            convertingFactor = 1;

            Interlocked.Increment(ref counter);
        }

        /// <summary>
        /// Copies display settings only. Values, sources, time type and zoom are not copied, so the
        /// zoom stays at the default 0 to 1. Fields are written directly, so no events fire.
        /// </summary>
        public Channel(Channel channel): this()
        {
            if (channel != null)
            {
                quantity = channel.quantity;
                symbol = channel.symbol;
                unit = channel.unit;
                text = channel.text;

                dateTime = channel.dateTime;
                range = channel.range;
                scale = channel.scale;
                dec = channel.dec;
                timeScale = channel.timeScale;
                logScale = channel.logScale;
                rounded = channel.rounded;
                overRange = channel.overRange;

                autoRange = channel.autoRange;
                autoUnitFactor = channel.autoUnitFactor;
                rmsFactor = channel.rmsFactor;
                convertingFactor = channel.convertingFactor;
            }
        }

        public bool YAxisActive
        {
            get;
            set;
        }

        /// <summary>
        /// Writes the range, scale and decimals as attributes. Zoom bounds, rms factor, time scale
        /// and log scale are written only when they differ from their defaults, and symbol and unit
        /// follow as elements.
        /// </summary>
        public void Write(XmlWriter xml)
        {
            xml.WriteStartElement("channel");

            xml.WriteAttributeString("min", XmlConvert.ToString(range.Min));
            xml.WriteAttributeString("max", XmlConvert.ToString(range.Max));
            xml.WriteAttributeString("scale", XmlConvert.ToString(scale));
            xml.WriteAttributeString("dec", XmlConvert.ToString(dec));

            if (zoomedRange.Min != range.Min)
                xml.WriteAttributeString("zoomedmin", XmlConvert.ToString(range.Normalize(zoomedRange.Min)));
            if (zoomedRange.Max != range.Max)
                xml.WriteAttributeString("zoomedmax", XmlConvert.ToString(range.Normalize(zoomedRange.Max)));

            if (rmsFactor != 0)
                xml.WriteAttributeString("rmsfactor", XmlConvert.ToString(rmsFactor));

            if (timeScale != TimeScale.None)
                xml.WriteAttributeString("timescale", XmlConvert.ToString((int)timeScale));

            if (logScale)
                xml.WriteAttributeString("logscale", XmlConvert.ToString(logScale));

            xml.WriteAttributeString("yaxisactive", XmlConvert.ToString(YAxisActive));

            xml.WriteElementString("symbol", symbol);
            xml.WriteElementString("unit", unit);
                        
            xml.WriteStartElement("values");
            // Sample numbers are regenerated from their index, so N channels store count -1 and no
            // values.
            if (TimeChannelType == TimeChannelType.N)
                xml.WriteAttributeString("count", XmlConvert.ToString(-1));
            else
            {
                xml.WriteAttributeString("count", XmlConvert.ToString(ValueCount));
                // Slots inside the count that are invalid come back as null and are written with
                // WriteNull.
                foreach (ChannelValue value in this)
                {
                    if (value == null)
                        ChannelValue.WriteNull(xml);
                    else
                        value.Write(xml, this);
                }
            }
            xml.WriteEndElement();

            xml.WriteEndElement();
        }

        /// <summary>
        /// Restores what Write stores. With settingsOnly the values element is skipped and nothing
        /// is loaded into the cache.
        /// </summary>
        public void Read(XmlReader xml, bool settingsOnly = false)
        {
            ResetCachedValues();
            TimeScale = TimeScale.None;
            YAxisActive = false;

            // If the reader is not on a channel element, it moves to the next sibling named
            // channel.
            if (xml.Name != "channel") xml.ReadToNextSibling("channel");

            for (int i = 0; i < xml.AttributeCount; i++)
            {
                xml.MoveToAttribute(i);
                // Attributes without a case are ignored. Min and max go through the Range setter,
                // which resets the zoom each time; the other cases write fields with no events.
                switch (xml.Name)
                {
                    case "rmsfactor":
                        rmsFactor = xml.ReadContentAsDouble();
                        break;
                    case "min":
                        Range = new Range(xml.ReadContentAsDouble(), Range.Max);
                        break;
                    case "max":
                        Range = new Range(Range.Min, xml.ReadContentAsDouble());
                        break;
                    case "scale":
                        scale = xml.ReadContentAsDouble();
                        break;
                    case "dec":
                        dec = xml.ReadContentAsInt();
                        break;
                    case "timescale":
                        TimeScale = (TimeScale)xml.ReadContentAsInt();
                        break;
                    case "logscale":
                        logScale = xml.ReadContentAsBoolean();
                        break;
                    case "autorange":
                        autoRange = xml.ReadContentAsBoolean();
                        break;
                    case "autounitfactor":
                        autoUnitFactor = xml.ReadContentAsBoolean();
                        break;
                    case "rounded":
                        rounded = xml.ReadContentAsBoolean();
                        break;
                    case "yaxisactive":
                        YAxisActive = xml.ReadContentAsBoolean();
                        break;
                }
            }

            xml.ReadStartElement();
            xml.MoveToContent();

            var qSymbol = xml.ReadElementContentAsString("symbol", "");
            symbol = qSymbol;
            
            // The time type follows the symbol and bypasses the TimeChannelType setter, so no
            // exceptions or range resets happen here.
            switch(qSymbol)
            {
                case "t":
                    timeChannelType = TimeChannelType.T;
                    break;
                case "n":
                    timeChannelType = TimeChannelType.N;
                    break;
                default:
                    timeChannelType = TimeChannelType.None;
                    break;
            }

            xml.MoveToContent();
            // The unit text is passed through ExampleStrings.TranslateUnit along with the
            // element's xml:lang.
            unit = ExampleStrings.TranslateUnit(xml.ReadElementContentAsString("unit", ""), xml.XmlLang);
            xml.MoveToContent();

            if (xml.Name == "range")
                range = new Range(xml, "range");

            if (xml.Name != "values")
                xml.ReadToNextSibling("values");

            if (xml.IsEmptyElement || settingsOnly)
                xml.Skip();
            else
            {
                var count = XmlConvert.ToInt32(xml.GetAttribute("count"));
                xml.ReadStartElement();
                // Every stored value is read, so the reader ends after the values element, but
                // only the first MaxValues are kept.
                for (int i = 0; i < count; i++)
                {
                    var value = ChannelValue.Create(xml, this);
                    if (i < MaxValues)
                    {
                        cachedValues[i] = value;
                        cachedValuesValid[i] = true;
                    }
                }
                xml.ReadEndElement();
                ValueCount = Math.Min(count, MaxValues);
            }
            xml.ReadEndElement();

            // Unlike live updates, these events are raised synchronously on the reading thread;
            // Complete also reapplies AutoRange.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            OnChanged(ChangedEvent.Complete);
        }

        ~Channel()
        {
            Interlocked.Decrement(ref counter);
        }

        /// <summary>
        /// Concatenate the specified symbol and unit.
        /// </summary>
        /// <param name='symbol'>
        /// Symbol.
        /// </param>
        /// <param name='unit'>
        /// Unit.
        /// </param>
        public static string ConcatSymbolUnit(string symbol, string unit)
        {
            string txt = "";
            if (!string.IsNullOrEmpty(symbol))
                txt = "$" + symbol + "$";
            if (!string.IsNullOrEmpty(symbol) && !string.IsNullOrEmpty(unit))
                txt += " ";
            if (!string.IsNullOrEmpty(unit))
            {
                if (unit[0] == '*')
                    txt = txt + "/ " + unit.Substring(1);
                else
                    txt = txt + "/ " + unit;
            }
            return txt;
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>
        /// The enumerator.
        /// </returns>
        public IEnumerator<ChannelValue> GetEnumerator()
        {
            for (int i = 0; i < ValueCount; i++)
                yield return this[i];
        }

        public string GetSymbolValueUnitString(double value, bool showRun)
        {
            // Formats through a temporary ChannelValue bound to this channel, using its symbol and
            // unit.
            ChannelValue cv = new ChannelValue(value, this);
            return cv.ToString(Symbol, Unit);
        }

        public void OnChanged(ChangedEvent changed)
        {
            if (disabled == 0)
            {
                // A Complete change first reapplies auto ranging, so bounds and OutOfRange are
                // refreshed before listeners hear of it.
                if (changed == ChangedEvent.Complete) AutoRange = AutoRange;
                Changed?.Invoke(this, new ChangedEventArgs(changed));
            }
        }

        public override string ToString()
        {
            // E.g. symbol "U" with 250 values gives "U[250]".
            return String.Format(
                CultureInfo.CurrentCulture, 
                "{0}[{1}]", 
                Symbol, ValueCount);
        }

        /// <summary>
        /// Function zum skalieren und verschieben des Diagramms
        /// </summary>
        /// <param name='scale'>
        /// Scale.
        /// </param>
        /// <param name='position'>
        /// Position.
        /// </param>
        /// <param name='translation'>
        /// Translation.
        /// </param>
        /// <param name='reset'>
        /// If set to <c>true</c> reset.
        /// </param>
        public void Zoom(double scale, double position, double translation, bool reset)
        {
            // A gesture starts with reset set to capture the start range; later calls in the
            // gesture work from that snapshot.
            if (reset)
            {
                panStartRange = ZoomedRange;
                return;
            }

            // Scales around the point at fraction position of the start range and pans by
            // translation times the new width. E.g. start 0 to 10, position 0.5, scale 0.5 gives
            // 2.5 to 7.5; translation 0.2 shifts it by 1 to 3.5 to 8.5.
            var center = panStartRange.Min + panStartRange.Width * position;
            Range r = new Range(
                center * (1 - scale) + panStartRange.Min * scale,
                center * (1 - scale) + panStartRange.Max * scale);

            var mov = r.Width * translation;
            r = r + mov; 

            // FALLS zu weit reingezoomt wurde
            if (r.Width < 0.01 * Range.Width)
            {
                // The width is held at 1% of Range, centred where the zoom was.
                double a = (r.Max + r.Min) / 2;
                r.Min = a - (0.005 * Range.Width);
                r.Max = a + (0.005 * Range.Width); 
            }

            // Overshoot is moved back inside Range by shifting, which keeps the width.
            if (r.Max > Range.Max)
                r -= r.Max - Range.Max;
            else if (r.Min < Range.Min)
                r -= r.Min - Range.Min;

            // Ends within 0.01% of the range width snap to the exact bounds, so Write does not
            // store near-equal zoom ends.
            if (Math.Abs(r.Min - Range.Min) / Range.Width < 0.0001)
                r.Min = Range.Min;
            if (Math.Abs(r.Max - Range.Max) / Range.Width < 0.0001)
                r.Max = Range.Max;

            ZoomedRange = r;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Listeners hear Disposed before the sources are detached and Changed subscribers are
        /// dropped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Disposed != null)
                    Disposed(this, EventArgs.Empty);
                DisposeDelegates();
            }
        }

        private void DisposeDelegates()
        {
            // Clearing both sources removes their handlers and the cached values.
            ParentQuantity = null;
            CASSYIOs = null;

            Changed = null;
        }

        void evaluation_Changed(object sender, ChangedEventArgs e)
        {

        }

        /// <summary>
        /// A whole index returns its slot. A fractional one interpolates linearly between the two
        /// neighbouring converted values, e.g. 2.25 between 10 and 14 gives 11. The result is null
        /// if ChannelValue.Valid rejects either neighbour.
        /// </summary>
        ChannelValue GetInterpolatedValue(double d)
        {
            int di = (int)Math.Floor(d);
            int si = (int)Math.Ceiling(d);
            if (di == si)
                return this[di];

            var result = this[di];
            var last = this[si];

            if (ChannelValue.Valid(result) && ChannelValue.Valid(last))
                return new ChannelValue(
                    result.ConvertedValue + (last.ConvertedValue - result.ConvertedValue) * (d - di),
                    this);

            return null;
        }

        void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The handler is copied to a local before the null check and the call.
            NotifyCollectionChangedEventHandler h = CollectionChanged;
            if (h != null)
                h(this, e);
        }

        void parentQuantity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var q = sender as CASSYQuantitiyNotifyer;

            // Property names without a case are ignored.
            switch (e.PropertyName)
            {
                case "Name":
                    Quantity = q.Name;
                    break;
                case "Symbol":
                    Symbol = q.Symbol;
                    break;
                case "Value":
                    OverRange = q.Quantity.OverRange;
                    break;

                case "Range":
                    parentQuantity_RangeChanged(q);
                    break;
            }
        }

        /// <summary>
        /// Copies unit, decimals, scale and rms factor from the quantity, then decides whether the
        /// range changes.
        /// </summary>
        void parentQuantity_RangeChanged(CASSYQuantitiyNotifyer q)
        {
            OnChanged(ChangedEvent.Range);

            Unit = q.Quantity.Unit;
            Dec = q.Quantity.Dec;
            Scale = q.Quantity.Scale;

            rmsFactor = 0;
            var r = q.Quantity;
            if (r != null)
                rmsFactor = r.RmsFactor;

            double min = Range.Min,
                max = Range.Max;
            bool changed = false;

            // A manually ranged quantity imposes its bounds outright.
            if (!q.Quantity.AutoRange)
            {
                min = q.Quantity.Min;
                max = q.Quantity.Max;
                changed = true;
            }
            else if (q.Quantity.Input.SensorBoxValid || !q.Quantity.Selected)
            {
                // Under auto ranging, each end widens to the quantity's bound when that bound lies
                // outside the current range or the data, or when the channel is empty. This
                // happens only when the sensor box is valid or the quantity is not selected.
                if (q.Quantity.Min < Range.Min || q.Quantity.Min < Minimum || ValueCount == 0)
                {
                    min = q.Quantity.Min;
                    changed = true;
                }
                if (q.Quantity.Max > Range.Max || q.Quantity.Max > Maximum || ValueCount == 0)
                {
                    max = q.Quantity.Max;
                    changed = true;
                }
            }

            // Full scale centres the range on zero, e.g. max 10 with rms factor 0.707 gives -14.14
            // to 14.14. Factors up to 0.1 leave max undivided.
            if (FullScale)
            {
                if (rmsFactor > 0.1)
                    max = max / rmsFactor;
                min = -max;
                changed = true;
            }

            if (changed)
                Range = new Range(min, max);
        }

        public void DisableUpdate()
        {
            disabled++;
        }

        /// <summary>
        /// The given change is raised on each call unless it is None, but OnChanged still
        /// suppresses it while outer DisableUpdate calls remain.
        /// </summary>
        public void EnableUpdate(ChangedEvent changed)
        {
            if (disabled > 0)
                disabled--;
            if (changed != ChangedEvent.None)
                OnChanged(changed);
        }

        /// <summary>
        /// Replaces only the validity flags; the slot objects stay for reuse, and ValueCount is
        /// left unchanged.
        /// </summary>
        private void ResetCachedValues()
        {
            cachedValuesValid = new bool[MaxValues];
        }

        private void ResetCachedValues(IList list)
        {
            ResetCachedValues();
            // An empty list still goes through AddValues, which sets ValueCount to 0 and raises
            // the reload events.
            if (list != null)
                AddValues(list, 0, list.Count);
        }
    }
}
