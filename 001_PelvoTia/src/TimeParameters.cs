/*
 * Wraps a CASSYIOs object and offers its oscilloscope settings (mode, time, interval, count,
 * pretrigger, trigger) as bindable properties, together with options held only here: append,
 * auto-repeat, signal and comment. It subscribes to the wrapped object's events, forwards its
 * property changes and turns parameter changes into ParameterChanged. Measurement time is never
 * written directly: setting it computes a sample count from the interval, and reading it returns
 * CASSYIOs.OscilloscopeTime. The display time scale lives only here, and
 * MeasurementTimeScaleChanging is raised before it changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PelvoTia
{
    public class TimeParameters : INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned only through SetCASSYIOs, so that event subscriptions move with the instance.
        /// </summary>
        WELVAVEX.Api.IOs.CASSYIOs cassyios;
        /// <summary>
        /// The CASSYIOs object does not hold this display scale.
        /// </summary>
        TimeScale measurementTimeScale = default(TimeScale);
        /// <summary>
        /// Last seen interval and count, which CASSYIOs_MeasurementParameterChanged compares
        /// against to detect a real change.
        /// </summary>
        double oscilloscopeInterval = default(double);
        int oscilloscopeCount = default(int);

        bool append = default(bool);
        bool autoRepeat = default(bool);
        bool signal = default(bool);
        bool commentAvailable = default(bool);
        string comment = "";
        /// <summary>
        /// True while SetMeasurementInterval runs, so the count and interval changes it causes
        /// raise no MeasurementTime or MeasurementInterval notifications halfway through.
        /// </summary>
        bool suppress = default(bool);

        public WELVAVEX.Api.IOs.CASSYIOs CASSYIOs
        {
            get
            {
                return cassyios;
            }
            set { SetCASSYIOs(value); }
        }
        public WELVAVEX.Api.IOs.MeasurementMode MeasurementMode
        {
            get
            {
                return CASSYIOs.MeasurementMode;
            }
            set { SetMeasurementMode(value); }
        }
        public bool Append
        {
            get
            {
                return append;
            }
            set { SetAppend(value); }
        }
        public WELVAVEX.Api.IOs.OscilloscopeError OscilloscopeError
        {
            get
            {
                return CASSYIOs.OscilloscopeError;
            }
        }
        public bool SlowOscilloscopeAllowed
        {
            get
            {
                return CASSYIOs.SlowOscilloscopeAllowed;
            }
        }
        public bool FastOscilloscopeAllowed
        {
            get
            {
                return CASSYIOs.FastOscilloscopeAllowed;
            }
        }
        public double MeasurementTime
        {
            get
            {
                return CASSYIOs.OscilloscopeTime;
            }
            // Keeps the current scale and sets the time by recomputing the sample count.
            set { SetMeasurementTimeAndScale(value, MeasurementTimeScale); }
        }
        public TimeScale MeasurementTimeScale
        {
            get
            {
                return measurementTimeScale;
            }
            // Keeps the current time and only changes the scale, which still writes the count
            // again.
            set { SetMeasurementTimeAndScale(CASSYIOs.OscilloscopeTime, value); }
        }
        public double MeasurementTimeOffset
        {
            get
            {
                return GetMeasurementTimeOffset();
            }
        }
        public double MeasurementInterval
        {
            get
            {
                return CASSYIOs.OscilloscopeInterval;
            }
            set { SetMeasurementInterval(value); }
        }
        public int MeasurementCount
        {
            // Read-only here. It changes through MeasurementTime or MeasurementInterval.
            get
            {
                return CASSYIOs.OscilloscopeCount;
            }
        }
        public int PretriggerCount
        {
            get
            {
                return CASSYIOs.PretriggerCount;
            }
            set { SetPretriggerCount(value); }
        }
        public bool Trigger
        {
            get
            {
                return CASSYIOs.Trigger;
            }
            // Trigger settings go straight to CASSYIOs, and their notifications come back through
            // cassyios_PropertyChanged.
            set { CASSYIOs.Trigger = value; }
        }
        public ReadOnlyCollection<WELVAVEX.Api.IOs.CASSYQuantity> TriggerQuantities
        {
            get
            {
                return CASSYIOs.TriggerQuantities;
            }
        }
        public WELVAVEX.Api.IOs.CASSYQuantity TriggerQuantity
        {
            get
            {
                return CASSYIOs.TriggerQuantity;
            }
            set { CASSYIOs.TriggerQuantity = value; }
        }
        public double TriggerValue
        {
            get
            {
                return CASSYIOs.TriggerValue;
            }
            set { CASSYIOs.TriggerValue = value; }
        }
        public bool TriggerRising
        {
            get
            {
                return CASSYIOs.TriggerRising;
            }
            set { CASSYIOs.TriggerRising = value; }
        }
        public bool AutoRepeat
        {
            get
            {
                // Reports false while the time is zero, but the stored flag is kept, so it comes
                // back once a positive time is set.
                return MeasurementTime > 0 && autoRepeat;
            }
            set { SetAutoRepeat(value); }
        }
        public bool Signal
        {
            get
            {
                return signal;
            }
            set { SetSignal(value); }
        }
        public bool CommentAvailable
        {
            get
            {
                return commentAvailable;
            }
            set { SetCommentAvailable(value); }
        }
        public string Comment
        {
            get
            {
                return comment;
            }
            set { SetComment(value); }
        }

        public event EventHandler ParameterChanged;
        public event EventHandler<TimeScaleChangingEventArgs> MeasurementTimeScaleChanging;
        public event EventHandler ValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public TimeParameters()
        {
            // Goes through the setter so the event subscriptions are attached.
            CASSYIOs = new WELVAVEX.Api.IOs.CASSYIOs();
            comment = "";
        }

        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Detaches from the old instance first, so it no longer calls back. CollectionChanged
        /// shares the QuantitySelected handler because both refresh TriggerQuantities. Setting null
        /// detaches and raises nothing.
        /// </summary>
        void SetCASSYIOs(WELVAVEX.Api.IOs.CASSYIOs value)
        {
            if (cassyios != value)
            {
                if (cassyios != null)
                {
                    cassyios.MeasurementParameterChanged -= CASSYIOs_MeasurementParameterChanged;
                    cassyios.QuantitySelected -= cassyios_QuantitySelected;
                    cassyios.CollectionChanged -= cassyios_QuantitySelected;
                    cassyios.PropertyChanged -= cassyios_PropertyChanged;
                }
                cassyios = value;
                if (cassyios != null)
                {
                    cassyios.MeasurementParameterChanged += CASSYIOs_MeasurementParameterChanged;
                    cassyios.QuantitySelected += cassyios_QuantitySelected;
                    cassyios.CollectionChanged += cassyios_QuantitySelected;
                    cassyios.PropertyChanged += cassyios_PropertyChanged;

                    OnParameterChanged();
                }
            }
        }

        void cassyios_QuantitySelected(object sender, EventArgs e)
        {
            // Events from the wrapped object may come on another thread, so notifications are
            // moved onto the main thread before bindings see them.
            DeviceExtension.BeginInvokeOnMainThreadIfRequired(() =>
            {
                OnPropertyChanged(nameof(TriggerQuantities));
                OnParameterChanged();
            });
        }

        void CASSYIOs_MeasurementParameterChanged(object sender, EventArgs e)
        {
            // The scale is reset only when count or interval actually changed. Times above zero up
            // to 0.1 s switch to milliseconds: 0.05 s gives MilliSec, 2 s gives the default scale.
            // Assigning the scale also recomputes the count from the current time.
            if (oscilloscopeCount != CASSYIOs.OscilloscopeCount || oscilloscopeInterval != CASSYIOs.OscilloscopeInterval)
            {
                oscilloscopeCount = CASSYIOs.OscilloscopeCount;
                oscilloscopeInterval = CASSYIOs.OscilloscopeInterval;
                MeasurementTimeScale = MeasurementTime > 0 && MeasurementTime <= 0.1 ? TimeScale.MilliSec : default(TimeScale);
            }
            // Raised whether or not the scale was reset.
            OnParameterChanged();
        }

        void cassyios_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards each CASSYIOs property name as it is, which covers names both classes
            // share. The branches below add notifications for MeasurementTime, which is derived,
            // and for names this class re-exposes, unless suppress is set.
            OnPropertyChanged(e.PropertyName);
            if (e.PropertyName == nameof(WELVAVEX.Api.IOs.CASSYIOs.OscilloscopeCount) && !suppress)
            {
                OnPropertyChanged(nameof(MeasurementTime));
            }
            else if (e.PropertyName == nameof(WELVAVEX.Api.IOs.CASSYIOs.OscilloscopeInterval) && !suppress)
            {
                OnPropertyChanged(nameof(MeasurementTime));
                OnPropertyChanged(nameof(MeasurementInterval));
            }
            else if (e.PropertyName == nameof(WELVAVEX.Api.IOs.CASSYIOs.MeasurementMode))
            {
                OnPropertyChanged(nameof(MeasurementMode));
            }
            else if (e.PropertyName == nameof(WELVAVEX.Api.IOs.CASSYIOs.TriggerQuantity))
            {
                OnPropertyChanged(nameof(TriggerQuantity));
            }
        }

        void SetMeasurementMode(WELVAVEX.Api.IOs.MeasurementMode value)
        {
            // Notification comes back from CASSYIOs as a MeasurementMode property change.
            if (CASSYIOs.MeasurementMode != value)
            {
                CASSYIOs.MeasurementMode = value;
            }
        }
        /// <summary>
        /// Options held only here raise ParameterChanged on a real change, but no PropertyChanged.
        /// </summary>
        void SetAppend(bool value)
        {
            if (append != value)
            {
                append = value;
                OnParameterChanged();
            }
        }
        void SetMeasurementTimeAndScale(double value, TimeScale scale, double? oldValue = null)
        {
            if (CASSYIOs.OscilloscopeTime != value || measurementTimeScale != scale)
            {
                // Count is round(time / interval + 1), and zero time gives zero samples. For
                // example, 1 s at 0.01 s gives round(101) = 101. Negative results are clamped to
                // 0.
                oscilloscopeCount = value == 0 ? 0 : (int)Math.Round(value / CASSYIOs.OscilloscopeInterval + 1);
                if (oscilloscopeCount < 0) oscilloscopeCount = 0;
                // The time itself is never assigned. MeasurementTime later reads
                // CASSYIOs.OscilloscopeTime, which follows this count.
                CASSYIOs.OscilloscopeCount = oscilloscopeCount;
                if (measurementTimeScale != scale)
                {
                    // Raised before the field changes, so handlers still read the old
                    // MeasurementTimeScale and get the new one in the arguments.
                    OnMeasurementTimeScaleChanging(scale);
                    measurementTimeScale = scale;
                    OnParameterChanged();
                }
                SetIndexTimeFftScales();
                // A null oldValue (the direct setters) always compares unequal, so they always
                // notify. SetMeasurementInterval passes the earlier time, so it notifies only if
                // the time actually moved.
                if (CASSYIOs.OscilloscopeTime != oldValue)
                    OnPropertyChanged(nameof(MeasurementTime));
                OnPropertyChanged(nameof(MeasurementTimeScale));
            }
        }
        double GetMeasurementTimeOffset()
        {
            if (MeasurementTimeScale == TimeScale.Hour)
            {
                var doubleDate = DateTimeExtension.ToOADate(CASSYIOs.OscilloscopeStartTime);
                // The OADate fraction is the part of the day, so 06:00 gives 0.25 × 24 × 3600 =
                // 21600 s since midnight.
                return (doubleDate - Math.Floor(doubleDate)) * 24 * 3600;
            }
            return 0;
        }
        void SetMeasurementInterval(double value)
        {
            if (CASSYIOs.OscilloscopeInterval != value)
            {
                suppress = true;
                double time = MeasurementTime;
                var oldValue = time;
                // A positive time is raised to at least ten new intervals: 0.5 s with a new
                // interval of 0.1 s becomes 1 s. A time of zero stays zero.
                if (time > 0 && time < 10 * value) time = 10 * value;
                // The pretrigger span is taken with the old interval before it is replaced, then
                // turned into a count for the new one: 50 samples at 0.01 s is 0.5 s, which at
                // 0.02 s gives 25.
                double pretriggerTimeSpan = PretriggerCount * MeasurementInterval;
                oscilloscopeInterval = value;
                CASSYIOs.OscilloscopeInterval = oscilloscopeInterval;
                PretriggerCount = (int)Math.Round(pretriggerTimeSpan / MeasurementInterval);

                // Recomputes the count for the new interval and passes the earlier time, so
                // MeasurementTime is raised only if it changed.
                SetMeasurementTimeAndScale(time, MeasurementTimeScale, oldValue);
                SetIndexTimeFftScales();
                // Notifications are back on, and the interval is announced once here.
                suppress = false;
                OnPropertyChanged(nameof(MeasurementInterval));
            }
        }
        void SetPretriggerCount(int value)
        {
            // Negative counts are clamped to zero before the comparison, so -5 and 0 count as the
            // same value.
            if (value < 0) value = 0;
            if (CASSYIOs.PretriggerCount != value)
            {
                CASSYIOs.PretriggerCount = value;
                SetIndexTimeFftScales();
            }
        }
        void OnValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
        void SetAutoRepeat(bool value)
        {
            if (autoRepeat != value)
            {
                autoRepeat = value;
                OnParameterChanged();
            }
        }
        void SetSignal(bool value)
        {
            if (signal != value)
            {
                signal = value;
                OnParameterChanged();
            }
        }
        void SetCommentAvailable(bool value)
        {
            if (commentAvailable != value)
            {
                commentAvailable = value;
                OnParameterChanged();
            }
        }
        void SetComment(string value)
        {
            if (comment != value)
            {
                comment = value;
                OnParameterChanged();
            }
        }
        void OnParameterChanged()
        {
            ParameterChanged?.Invoke(this, EventArgs.Empty);
        }
        void OnMeasurementTimeScaleChanging(TimeScale value)
        {
            // The event is read again between the check and the call.
            if (MeasurementTimeScaleChanging != null)
                MeasurementTimeScaleChanging(this, new TimeScaleChangingEventArgs(value));
        }
        public void SetIndexTimeFftScales()
        {
        }
    }
    /// <summary>
    /// Carries the scale that is about to take effect, sent before TimeParameters stores it.
    /// </summary>
    public class TimeScaleChangingEventArgs : EventArgs
    {
        private TimeScale timeScale;
        public TimeScale TimeScale { get { return timeScale; } }
        public TimeScaleChangingEventArgs(TimeScale timeScale)
        {
            this.timeScale = timeScale;
        }
    }
}
