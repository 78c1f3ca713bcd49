using System;
using PelvoTia.Tests.Api;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using Xunit;

namespace PelvoTia.Tests.App
{
    /// <summary>
    /// A channel's copy of the recorded times and of a quantity's values, which the diagram and the table read.
    /// </summary>
    // its ThreadedDevice answers DeviceManager's openings, so it runs apart from the tests that open devices
    [Collection("UDP 9001")]
    public class ChannelTests : IDisposable
    {
        private readonly ThreadedDevice device = new ThreadedDevice();

        public ChannelTests()
        {
            Xamarin.Forms.Forms.Init(new Android.Content.Context(), null);
        }

        public void Dispose()
        {
            ThreadedDeviceTestBase.Detach(device);
        }

        [Fact]
        public void TheHourScaleShiftsTheTimesAndTheirBoundsButNotTheZoom()
        {
            var time = new Channel { CASSYIOs = device.Inputs };
            for (int i = 0; i < 3; i++)
                device.AddCurrentValue();
            Assert.Equal(time[2].Value, time.Maximum);
            // the times become times of day
            time.TimeScale = TimeScale.Hour;
            Assert.Equal(time[2].Value, time.Maximum);
            Assert.Equal(time[0].Value, time.Minimum);
            var zoom = new Range(time.Range.Min, (time.Range.Min + time.Range.Max) / 2);
            time.ZoomedRange = zoom;
            Assert.Equal(zoom, time.ZoomedRange);

            // a timer's time has no start of day
            var box = (Box524070)CASSYIO.Create(new SensorCASSY((CASSY)null), 0, 524070, false);
            device.Inputs.Insert(null, box);
            device.AddCurrentValue();
            var timerTime = new Channel { ParentQuantity = box.QuantityTime };
            timerTime.TimeScale = TimeScale.Hour;
            Assert.Equal(1, timerTime.ValueCount);
        }

        [Fact]
        public void RemovingATimeBeyondTheCacheKeepsIt()
        {
            var time = new Channel { CASSYIOs = device.Inputs };
            for (int i = 0; i <= Channel.MaxValues; i++)
                device.AddCurrentValue();
            device.Inputs.ClearLastValue();
            Assert.Equal(Channel.MaxValues, time.ValueCount);
        }
    }
}
