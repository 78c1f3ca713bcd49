using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// The device loop: once a device is ready it initialises the inputs (ThreadedDevice.Init)
    /// and then scans them over and over, so the displays show live values. StartStop records:
    /// in manual recording (SingleMeasurement) one value per call, otherwise a value every
    /// measuring interval until the measuring time is over (0: until stopped), after a trigger if
    /// one is set, with the pretrigger values before it, and again and again when repeating.
    /// </summary>
    public class Worker : INotifyPropertyChanged
    {
        /// <summary>
        /// Longest pause between two scans, so live values stay current.
        /// </summary>
        const int ScanInterval = 100;

        readonly ThreadedDevice device;
        readonly TimeParameters timing;
        CancellationTokenSource cancel;
        /// <summary>
        /// When the next value is due, and the trigger quantity's value at the last scan.
        /// </summary>
        DateTime nextValue;
        double lastTriggerValue = double.NaN;
        /// <summary>
        /// Number of times before this recording, so appended recordings count only their own.
        /// </summary>
        int firstValue;

        public Worker(ThreadedDevice device, TimeParameters timing)
        {
            this.device = device;
            this.timing = timing;
            device.CASSYReady += (s, e) => Start();
            Inputs.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(CASSYIOs.OscilloscopeStatus))
                    DeviceExtension.BeginInvokeOnMainThreadIfRequired(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OscilloscopeStatus))));
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The key of the device was pressed; raised on the main thread.
        /// </summary>
        public event EventHandler ButtonPressed;

        public OscilloscopeStates OscilloscopeStatus
        {
            get { return Inputs.OscilloscopeStatus; }
        }

        /// <summary>
        /// True while the device loop runs; Cancel ends it after the current scan.
        /// </summary>
        public bool Running { get; private set; }

        /// <summary>
        /// The diagram's curves, whose time axes follow the values (Channel.UpdateAutoTimeRange).
        /// </summary>
        public Curves Curves { get; set; }

        CASSYIOs Inputs
        {
            get { return device.Inputs; }
        }

        /// <summary>
        /// Ends the device loop and a recording, e.g. before the device is closed.
        /// </summary>
        public void Cancel()
        {
            cancel?.Cancel();
            Inputs.OscilloscopeStatus = OscilloscopeStates.Stopped;
        }

        /// <summary>
        /// Stops a running recording, or takes one value in manual recording, or starts a
        /// recording, which replaces the values unless TimeParameters.Append is set.
        /// </summary>
        public void StartStop()
        {
            if (Inputs.OscilloscopeStatus != OscilloscopeStates.Stopped)
                Inputs.OscilloscopeStatus = OscilloscopeStates.Stopped;
            else if (timing.MeasurementMode == MeasurementMode.SingleMeasurement)
                device.AddCurrentValue();
            else
                StartRecording();
        }

        void StartRecording()
        {
            if (!timing.Append)
                Inputs.ClearValues();
            firstValue = Inputs.Times.Count;
            // The first value is due at once; the next ones an interval after it.
            nextValue = DateTime.MinValue;
            lastTriggerValue = double.NaN;
            Inputs.OscilloscopeStatus = timing.Trigger && timing.TriggerQuantity != null ? OscilloscopeStates.TriggerWaiting : OscilloscopeStates.Run;
        }

        void Start()
        {
            if (Running)
                return;
            Running = true;
            cancel = new CancellationTokenSource();
            var token = cancel.Token;
            Task.Run(async () =>
            {
                try
                {
                    if (await device.Init())
                        while (!token.IsCancellationRequested)
                        {
                            try
                            {
                                await device.Scan();
                            }
                            catch (Exception)
                            {
                                // A failed scan (e.g. a lost reply) is followed by the next one; when
                                // the device is lost, the view model cancels the loop.
                            }
                            if (device.CurrentCASSY != null && device.CurrentCASSY.ButtonPressed)
                            {
                                device.CurrentCASSY.ButtonPressed = false;
                                DeviceExtension.BeginInvokeOnMainThreadIfRequired(() => ButtonPressed?.Invoke(this, EventArgs.Empty));
                            }
                            // Values are taken on the main thread, as StartStop takes them, so the
                            // lists the views show change there only.
                            int wait = await Device.InvokeOnMainThreadAsync(() => Record());
                            await Task.Delay(wait, token);
                        }
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    Running = false;
                }
            });
        }

        /// <summary>
        /// Takes the values that are due after a scan and gives the ms until the next scan.
        /// </summary>
        int Record()
        {
            // At every scan, so values taken by a tap and cleared ones count too.
            Curves?.UpdateAutoRanges();
            var status = Inputs.OscilloscopeStatus;
            if (status == OscilloscopeStates.Stopped)
                return ScanInterval;
            var now = DateTime.Now;
            if (status == OscilloscopeStates.TriggerWaiting && Triggered())
            {
                // The values taken while waiting become the pretrigger; the trigger value is the
                // first of the recording proper.
                if (firstValue == 0 && timing.PretriggerCount > 0)
                    Inputs.KeepPretriggerValues((now - Inputs.OscilloscopeStartTime).TotalSeconds);
                Inputs.OscilloscopeStatus = status = OscilloscopeStates.Run;
                nextValue = now;
            }
            if (now >= nextValue && (status == OscilloscopeStates.Run || firstValue == 0 && timing.PretriggerCount > 0))
            {
                device.AddCurrentValue();
                // While waiting long, the values older than the pretrigger are dropped now and then.
                if (status == OscilloscopeStates.TriggerWaiting && Inputs.Times.Count > 2 * timing.PretriggerCount + 10)
                    Inputs.KeepPretriggerValues(0);
                // Values missed while a scan took longer than the interval are not caught up.
                nextValue = nextValue.AddSeconds(timing.MeasurementInterval);
                if (nextValue < now)
                    nextValue = now.AddSeconds(timing.MeasurementInterval);
                if (status == OscilloscopeStates.Run && timing.MeasurementCount > 0 && Inputs.Times.Count - firstValue >= timing.MeasurementCount)
                {
                    if (timing.AutoRepeat)
                        StartRecording();
                    else
                        Inputs.OscilloscopeStatus = OscilloscopeStates.Stopped;
                }
            }
            return Math.Max(0, Math.Min(ScanInterval, (int)(nextValue - DateTime.Now).TotalMilliseconds));
        }

        /// <summary>
        /// True when the trigger quantity has crossed the level in the set direction since the
        /// last scan. A quantity without a level (binary, edges only) switches at 0.5.
        /// </summary>
        bool Triggered()
        {
            var quantity = timing.TriggerQuantity;
            if (quantity == null)
                return true;
            double level = quantity.IsAnalogTriggerChannel ? timing.TriggerValue : 0.5;
            double last = lastTriggerValue, value = quantity.Value;
            lastTriggerValue = value;
            return timing.TriggerRising ? last < level && value >= level : last > level && value <= level;
        }
    }
}
