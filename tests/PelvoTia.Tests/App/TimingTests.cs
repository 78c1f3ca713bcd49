using System.Collections.Generic;
using System.Threading.Tasks;
using CassyDevice;
using PelvoTia.Tests.Api;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using Xunit;

namespace PelvoTia.Tests.App
{
    /// <summary>
    /// The rules of the measuring time: values a recording takes, and when the Worker stops or starts again.
    /// </summary>
    [Collection("UDP 9001")]
    public class TimingTests : ThreadedDeviceTestBase
    {
        private readonly TimeParameters timing = new TimeParameters();
        private readonly Worker worker;

        public TimingTests()
        {
            timing.CASSYIOs = device.Inputs;
            worker = new Worker(device, timing);
        }

        public override void Dispose()
        {
            worker.Cancel();
            base.Dispose();
        }

        [Fact]
        public void TheIntervalKeepsTenValuesAndThePretriggerItsDuration()
        {
            var parameters = new TimeParameters { MeasurementInterval = 0.1, MeasurementTime = 1 };
            // both ends count
            Assert.Equal(11, parameters.MeasurementCount);
            parameters.PretriggerCount = 10;
            // 1 s is less than ten intervals of 0.2 s: the time grows to 2 s; the pretrigger stays 1 s
            parameters.MeasurementInterval = 0.2;
            Assert.Equal(2, parameters.MeasurementTime, 6);
            Assert.Equal(11, parameters.MeasurementCount);
            Assert.Equal(5, parameters.PretriggerCount);
            // no measuring time: no count, and no repeating
            parameters.AutoRepeat = true;
            parameters.MeasurementTime = 0;
            Assert.Equal(0, parameters.MeasurementCount);
            Assert.False(parameters.AutoRepeat);
        }

        [Fact]
        public async Task RecordingStopsAfterTheMeasuringTimeOrTheStopwatchAndRepeats()
        {
            await Connect(new CassyStandIn(3, 1, "Timing", inputs: new Dictionary<string, string> { ["A"] = "1" }));
            CASSYIOs inputs = device.Inputs;

            // manual: one value a press
            timing.MeasurementMode = MeasurementMode.SingleMeasurement;
            worker.StartStop();
            worker.StartStop();
            Assert.Equal(2, inputs.Times.Count);

            // automatic: 0.5 s at 0.1 s are 6 values, then it stops
            timing.MeasurementMode = MeasurementMode.Regulated;
            timing.MeasurementInterval = 0.1;
            timing.MeasurementTime = 0.5;
            worker.StartStop();
            Assert.Equal(OscilloscopeStates.Run, worker.OscilloscopeStatus);
            Assert.True(await WaitFor(() => inputs.OscilloscopeStatus == OscilloscopeStates.Stopped, 5000));
            Assert.Equal(6, inputs.Times.Count);

            // repeating: it starts again with new values until the stopwatch stops it
            timing.AutoRepeat = true;
            worker.StartStop();
            await Task.Delay(1500);
            Assert.Equal(OscilloscopeStates.Run, inputs.OscilloscopeStatus);
            Assert.InRange(inputs.Times.Count, 0, 5);
            worker.StartStop();
            Assert.Equal(OscilloscopeStates.Stopped, inputs.OscilloscopeStatus);
            int count = inputs.Times.Count;
            await Task.Delay(300);
            Assert.Equal(count, inputs.Times.Count);
        }
    }
}
