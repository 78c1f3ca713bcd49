/*
 * Holds component types and measurement value types. EventCollection raises an event for each item
 * change and a change event that can be held back while the caller makes a batch of changes.
 * ThreadedTimer runs an async loop on the thread pool that raises ThreadedTick on a fixed schedule
 * measured by a stopwatch, and it stops when Enabled is set back to false. The WELVAVEX.Api
 * structs are read-only results that compare every field exactly.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WELVAVEX.Components
{
    /// <summary>
    /// Each override changes the list through the base class first, so handlers see the collection
    /// already updated. ItemAdded and ItemRemoved are never held back; only CollectionChanged is.
    /// </summary>
    public class EventCollection<TClass> : Collection<TClass> where TClass : class
    {
        /// <summary>
        /// Counts nested DisableCollectionChanged calls; collectionChangedEventsSuppressed records
        /// that a change event was held back while the count was above zero.
        /// </summary>
        private int disableCollectionChanged = 0;
        private bool collectionChangedEventsSuppressed = false;
        public event EventHandler<ListEventArgs<TClass>> ItemAdded;
        public event EventHandler<ListEventArgs<TClass>> ItemRemoved;
        public event EventHandler CollectionCleared;
        public event EventHandler CollectionChanged;

        /// <summary>
        /// Null when the collection is empty, since TClass is a reference type.
        /// </summary>
        public TClass Last
        {
            get
            {
                if (Count <= 0) return null;
                return Items[Count - 1];
            }
        }

        /// <summary>
        /// Handlers get one CollectionCleared event, not an ItemRemoved for each item.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            if (CollectionCleared != null) CollectionCleared(this, EventArgs.Empty);
            OnCollectionChanged();
        }
        protected override void InsertItem(int index, TClass item)
        {
            base.InsertItem(index, item);
            if (ItemAdded != null) ItemAdded(this, new ListEventArgs<TClass>(index, item));
            OnCollectionChanged();
        }
        protected override void RemoveItem(int index)
        {
            // The item is read before removal so that ItemRemoved can still report it.
            TClass item = Items[index];
            base.RemoveItem(index);
            if (ItemRemoved != null) ItemRemoved(this, new ListEventArgs<TClass>(index, item));
            OnCollectionChanged();
        }
        protected override void SetItem(int index, TClass item)
        {
            TClass oldItem = Items[index];
            // A reference comparison: storing the same instance again raises nothing, while a
            // different instance raises ItemRemoved for the old one and then ItemAdded for the new
            // one, both with the same index.
            if (oldItem != item)
            {
                base.SetItem(index, item);
                if (ItemRemoved != null) ItemRemoved(this, new ListEventArgs<TClass>(index, oldItem));
                if (ItemAdded != null) ItemAdded(this, new ListEventArgs<TClass>(index, item));
                OnCollectionChanged();
            }
        }
        /// <summary>
        /// Uses the base RemoveItem and InsertItem directly, so only CollectionChanged fires.
        /// index2 applies after the removal: for [A,B,C], Move(0,2) gives [B,C] and then [B,C,A].
        /// </summary>
        protected virtual void MoveItem(int index1, int index2)
        {
            if (index1 != index2)
            {
                TClass item = Items[index1];
                base.RemoveItem(index1);
                base.InsertItem(index2, item);
                OnCollectionChanged();
            }
        }
        public void Move(int index1, int index2)
        {
            MoveItem(index1, index2);
        }
        private void OnCollectionChanged()
        {
            if (disableCollectionChanged > 0)
            {
                collectionChangedEventsSuppressed = true;
            }
            else
            {
                collectionChangedEventsSuppressed = false;
                if (CollectionChanged != null) CollectionChanged(this, EventArgs.Empty);
            }
        }
        public void DisableCollectionChanged()
        {
            disableCollectionChanged++;
        }
        /// <summary>
        /// Each call must pair with one DisableCollectionChanged. Disable, Disable, Add, Enable
        /// leaves the count at 1 and the flag set, so no event fires; the second Enable brings it
        /// to 0 and raises a single CollectionChanged.
        /// </summary>
        public void EnableCollectionChanged()
        {
            disableCollectionChanged--;
            if (collectionChangedEventsSuppressed) OnCollectionChanged();
        }
    }
    public class ListEventArgs<TItem> : EventArgs
    {
        public TItem Item { get; }
        public int Index { get; }

        public ListEventArgs(int index, TItem item)
        {
            Index = index;
            Item = item;
        }
    }
    /// <summary>
    /// Enabled starts and stops the tick loop. Interval, MinInterval and PreventStandBy are read
    /// anew on every pass, so changes to them take effect from the next tick.
    /// </summary>
    public class ThreadedTimer : Component
    {
        public ThreadedTimer() : this(null) { }
        ManualResetEvent stopEvent = new ManualResetEvent(false);
        private int interval = 100;
        private int minInterval = 5;
        private bool enabled;
        private bool preventStandBy;
        private bool lastPreventStandBy;
        private volatile bool running = false;
        private CancellationTokenSource cts;

        public ThreadedTimer(System.ComponentModel.IContainer container)
        {
        }

        [DefaultValue(100)]
        [Description("Intervall zwischen zwei ThreadedTicks in Millisekunden.")]
        public int Interval
        {
            get { return interval; }
            set { interval = value; }
        }
        [DefaultValue(5)]
        [Description("Minimales Intervall, das als Pause zwischen zwei ThreadTicks eingehalten werden muss, um die Reaktionsfähigkeit des Rechners nicht zu sehr einzuschränken.")]
        public int MinInterval
        {
            get { return minInterval; }
            set { minInterval = value; }
        }
        [DefaultValue(false)]
        public bool Enabled
        {
            get { return enabled; }
            set { SetEnabled(value); }
        }
        [DefaultValue(false)]
        [Description("Gibt an oder legt fest, ob das System während des ThreadedTimers in den StandBy geschaltet werden dürfen.")]
        public bool PreventStandBy
        {
            get
            {
                return preventStandBy;
            }
            set
            {
                preventStandBy = value;
            }
        }

        public event EventHandler<TimerEventArgs> ThreadedTick;

        /// <summary>
        /// The stopwatch starts with the loop, so tick times and the schedule count from the moment
        /// the timer was enabled. ThreadedTick runs on whichever pool thread resumes the loop, not
        /// on the UI thread.
        /// </summary>
        async Task TimerTask(System.Threading.CancellationToken token)
        {
            long nextEvent = 0;

            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            running = true;
            try
            {
                while (running)
                {
                    token.ThrowIfCancellationRequested();
                    // The native call is made only when the value changes. lastPreventStandBy
                    // starts out false, so nothing is called until PreventStandBy becomes true.
                    if (lastPreventStandBy != preventStandBy)
                    {
                        WELVAVEX.Api.NativeMethods.ThreadPreventStandBy(lastPreventStandBy = preventStandBy);
                    }
                    // Copying the event to a local keeps a handler that unsubscribes after the
                    // null check from leaving a null reference.
                    EventHandler<TimerEventArgs> handler = ThreadedTick;
                    if (handler != null)
                    {
                        handler(this, new TimerEventArgs(stopwatch.ElapsedMilliseconds));
                    }

                    long now = stopwatch.ElapsedMilliseconds;
                    int wanted = interval;
                    int minimum = minInterval;
                    // If MinInterval is larger than Interval, the pause is capped at Interval.
                    if (minimum > wanted) minimum = wanted;
                    // nextEvent is an absolute target that grows by Interval each pass, so time
                    // spent in handlers does not push later ticks back. With an interval of 100
                    // and a handler that ends at 30 ms, the next wait is 70 ms.
                    nextEvent += wanted;
                    int needed = (int)(nextEvent - now);
                    if (needed < minimum)
                    {
                        // After falling more than ten intervals behind, the target is pulled up to
                        // ten intervals behind now. With interval 100, a handler that ends at 1500
                        // ms with a target of 100 resets the target to 500, so at most about ten
                        // quick catch-up ticks follow, each spaced by the minimum pause.
                        if (-needed > 10 * wanted)
                        {
                            nextEvent = now - 10 * wanted;
                        }
                        needed = minimum;
                    }
                    // Cancelling the token during the wait raises TaskCanceledException, which the
                    // catch below takes, ending the loop without an error.
                    await Task.Delay(needed, token);
                }
            }
            catch (ObjectDisposedException)
            {

            }
            catch (TaskCanceledException)
            {

            }
        }
        /// <summary>
        /// Acts only when the value changes. Enabling creates a new token source and awaits the
        /// loop, so the setter returns to its caller at that first await. Disabling cancels the
        /// current source and disposes it.
        /// </summary>
        async void SetEnabled(bool value)
        {
            if (enabled != value)
            {
                enabled = value;
                if (Enabled)
                {
                    cts = new CancellationTokenSource();
                    CancellationToken token = cts.Token;
                    await Task.Run(() =>
                    {
                        return TimerTask(token);
                    }, token);
                }
                else
                {
                    if (cts != null)
                    {
                        cts.Cancel();
                        cts.Dispose();
                    }
                }
            }
        }
    }

    public class TimerEventArgs : EventArgs
    {
        private long elapsedMilliseconds;

        public long ElapsedMilliseconds
        {
            get { return elapsedMilliseconds; }
        }

        public TimerEventArgs(long elapsedMilliseconds)
        {
            this.elapsedMilliseconds = elapsedMilliseconds;
        }
    }
    public static class MathString
    {
        public static string ConvertToToolTipText(string text)
        {
            // Removes every underscore, caret and dollar sign, so "U_{eff}^2" becomes "U{eff}2". A
            // null text throws NullReferenceException.
            return text.Replace("_", "").Replace("^", "").Replace("$", "");
        }
    }
}

namespace WELVAVEX.Api
{
    #region Stub
    #region Calculation
    public struct MinMaxMean
    {
        public double Min
        {
            get
            {
                return min;
            }
        }

        public double Max
        {
            get
            {
                return max;
            }
        }

        public double PeakToPeak
        {
            get
            {
                return max - min;
            }
        }

        public double Peak
        {
            get
            {
                // Half the span: with min −2 and max 6, PeakToPeak is 8 and Peak is 4.
                return PeakToPeak / 2.0;
            }
        }

        public double Mean
        {
            get
            {
                return mean;
            }
        }

        public double Rms
        {
            get
            {
                return rms;
            }
        }
        public double AC
        {
            get
            {
                // The AC part follows from rms² = mean² + ac², so rms 5 with mean 3 gives 4. When
                // rounding makes the difference negative, Sqrt returns NaN and the result becomes
                // 0.
                double val = Math.Sqrt(rms * rms - mean * mean);
                return double.IsNaN(val) ? 0.0 : val;
            }
        }

        public MinMaxMean(double min, double max, double mean, double rms)
        {

            this.min = min;
            this.max = max;
            this.mean = mean;
            this.rms = rms;
        }


        private double min;
        private double max;
        private double mean;
        private double rms;

        public override bool Equals(object obj)
        {
            // Every field is compared exactly as a double, so a value that holds a NaN is never
            // equal, not even to itself.
            return obj is MinMaxMean && this == (MinMaxMean)obj;
        }
        public override int GetHashCode()
        {
            return min.GetHashCode() ^ max.GetHashCode() ^ mean.GetHashCode() ^ rms.GetHashCode();
        }
        public static bool operator ==(MinMaxMean left, MinMaxMean right)
        {
            return (left.min == right.min) && (left.max == right.max) && (left.mean == right.mean) && (left.rms == right.rms);
        }
        public static bool operator !=(MinMaxMean left, MinMaxMean right)
        {
            return !(left == right);
        }
    }

    //
    // Zusammenfassung:
    //     describes a snapshot of the current rms voltage, current and power of one channel
    public struct RmsPower
    {
        public double RmsA
        {
            get
            {
                return rmsA;
            }
        }

        public double RmsB
        {
            get
            {
                return rmsB;
            }
        }

        public double PowerAB
        {
            get
            {
                return powerAB;
            }
        }

        public double CosPhi
        {
            get
            {
                // NaN when either RMS value is zero or negative, and Phi then becomes NaN too.
                if (RmsA > 0 && RmsB > 0) return PowerAB / (RmsA * RmsB);
                return double.NaN;
            }
        }
        public double Phi
        {
            get
            {
                // Acos gives 0–180 degrees, and phiSign supplies the sign: a CosPhi of 0.5 with
                // phiSign −1 yields −60.
                return phiSign * Math.Acos(CosPhi) / Math.PI * 180;
            }
        }

        public RmsPower(double rmsA, double rmsB, double powerAB, double phiSign)
        {
            this.rmsA = rmsA;
            this.rmsB = rmsB;
            // Clamps the power to ±rmsA·rmsB so that |CosPhi| never exceeds 1. For rmsA 2 and rmsB
            // 3, a rounded 6.0000001 becomes 6, giving CosPhi 1 and Phi 0 instead of NaN.
            this.powerAB = Math.Min(Math.Max(powerAB, -rmsA * rmsB), rmsA * rmsB);

            this.phiSign = phiSign;
        }

        private double rmsA;
        private double rmsB;
        private double powerAB;
        private double phiSign;

        public override bool Equals(object obj)
        {
            return obj is RmsPower && this == (RmsPower)obj;
        }
        public override int GetHashCode()
        {
            return rmsA.GetHashCode() ^ rmsB.GetHashCode() ^ powerAB.GetHashCode() ^ phiSign.GetHashCode();
        }
        public static bool operator ==(RmsPower left, RmsPower right)
        {
            return (left.rmsA == right.rmsA) && (left.rmsB == right.rmsB) && (left.powerAB == right.powerAB) && (left.phiSign == right.phiSign);
        }
        public static bool operator !=(RmsPower left, RmsPower right)
        {
            return !(left == right);
        }
    }
    public struct TripleValues
    {
        public double Value1
        {
            get
            {
                return value1;
            }
        }

        public double Value2
        {
            get
            {
                return value2;
            }
        }

        public double Value3
        {
            get
            {
                return value3;
            }
        }

        public TripleValues(double v1, double v2, double v3)
        {
            this.value1 = v1;
            this.value2 = v2;
            this.value3 = v3;
        }


        private double value1;
        private double value2;
        private double value3;

        public override bool Equals(object obj)
        {
            return obj is TripleValues && this == (TripleValues)obj;
        }
        public override int GetHashCode()
        {
            return value1.GetHashCode() ^ value2.GetHashCode() ^ value3.GetHashCode();
        }
        public static bool operator ==(TripleValues left, TripleValues right)
        {
            return (left.value1 == right.value1) && (left.value2 == right.value2) && (left.value3 == right.value3);
        }
        public static bool operator !=(TripleValues left, TripleValues right)
        {
            return !(left == right);
        }
    }
    /// <summary>
    /// The uint field makes the type non-CLS-compliant, so it is marked that way.
    /// </summary>
    [CLSCompliant(false)]
    public struct TimerCounter
    {
        public double RemainingTime
        {
            get
            {
                return remainingTime;
            }
        }

        public uint Counts
        {
            get
            {
                return counts;
            }
        }

        public TimerCounter(double remainingTime, uint counts)
        {
            this.remainingTime = remainingTime;
            this.counts = counts;
        }


        private double remainingTime;
        private uint counts;

        public override bool Equals(object obj)
        {
            return obj is TimerCounter && this == (TimerCounter)obj;
        }
        public override int GetHashCode()
        {
            return remainingTime.GetHashCode() ^ counts.GetHashCode();
        }
        public static bool operator ==(TimerCounter left, TimerCounter right)
        {
            return (left.remainingTime == right.remainingTime) && (left.counts == right.counts);
        }
        public static bool operator !=(TimerCounter left, TimerCounter right)
        {
            return !(left == right);
        }
    }
    public struct TimerRecorder
    {
        public double Time
        {
            get
            {
                return time;
            }
        }

        public int ECounts
        {
            get
            {
                return eCounts;
            }
        }

        public int FCounts
        {
            get
            {
                return fCounts;
            }
        }

        public int GetCounts(int ef)
        {
            // Only bit 0 of ef decides the result: 3 and 1 return fCounts, while 2 and 0 return
            // eCounts.
            return (ef & 1) != 0 ? fCounts : eCounts;
        }
        public TimerRecorder(double time, int eCounts, int fCounts)
        {
            this.time = time;
            this.eCounts = eCounts;
            this.fCounts = fCounts;
        }


        private double time;
        private int eCounts;
        private int fCounts;

        public override bool Equals(object obj)
        {
            return obj is TimerRecorder && this == (TimerRecorder)obj;
        }
        public override int GetHashCode()
        {
            return time.GetHashCode() ^ eCounts.GetHashCode() ^ fCounts.GetHashCode();
        }
        public static bool operator ==(TimerRecorder left, TimerRecorder right)
        {
            return (left.time == right.time) && (left.eCounts == right.eCounts) && (left.fCounts == right.fCounts);
        }
        public static bool operator !=(TimerRecorder left, TimerRecorder right)
        {
            return !(left == right);
        }
    }
    public struct TimerBmw
    {
        public double Time
        {
            get
            {
                return time;
            }
        }

        public double Position
        {
            get
            {
                return position;
            }
        }

        public TimerBmw(double time, double position)
        {
            this.time = time;
            this.position = position;
        }

        private double time;
        private double position;

        public override bool Equals(object obj)
        {
            return obj is TimerBmw && this == (TimerBmw)obj;
        }
        public override int GetHashCode()
        {
            return time.GetHashCode() ^ position.GetHashCode();
        }
        public static bool operator ==(TimerBmw left, TimerBmw right)
        {
            return (left.time == right.time) && (left.position == right.position);
        }
        public static bool operator !=(TimerBmw left, TimerBmw right)
        {
            return !(left == right);
        }
    }
    public struct TimerRecord
    {
        private TimerEdges edge;
        private double time;

        public TimerEdges Edge
        {
            get
            {
                return edge;
            }
        }

        public double Time
        {
            get
            {
                return time;
            }
        }

        public TimerRecord(TimerEdges edge, double time)
        {
            this.edge = edge;
            this.time = time;
        }

        public override bool Equals(object obj)
        {
            return obj is TimerRecord && this == (TimerRecord)obj;
        }
        public override int GetHashCode()
        {
            return time.GetHashCode() ^ edge.GetHashCode();
        }
        public static bool operator ==(TimerRecord left, TimerRecord right)
        {
            return (left.time == right.time) && (left.edge == right.edge);
        }
        public static bool operator !=(TimerRecord left, TimerRecord right)
        {
            return !(left == right);
        }
    }
    #endregion
    #endregion
}
