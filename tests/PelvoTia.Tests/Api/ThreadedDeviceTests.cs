using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using CassyDevice;
using PelvoTia.Tests.Communication;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using WELVAVEX.Communication;
using Xunit;

namespace PelvoTia.Tests.Api
{
    /// <summary>
    /// A ThreadedDevice joined to DeviceManager as the app joins them, against the CassyDevice stand-in.
    /// </summary>
    public abstract class ThreadedDeviceTestBase : LoopbackTestBase
    {
        /// <summary>
        /// Each test gets a new device, which attaches itself to the shared DeviceManager, hence
        /// Detach in Dispose.
        /// </summary>
        protected readonly ThreadedDevice device = new ThreadedDevice();
        protected CASSY ready;
        protected CassyStandIn standIn;

        protected ThreadedDeviceTestBase()
        {
            // ready stays null until a CASSY is reported, which AnotherTypeThanAnnouncedIsClosed
            // checks.
            device.CASSYReady += (s, e) => ready = e.CASSY;
        }

        public override void Dispose()
        {
            // Dispose cannot await, so closing is waited on synchronously before detaching.
            device.CloseCASSY().Wait();
            Detach(device);
            standIn?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// The app's one device lives as long as the app; a test's device leaves DeviceManager when done.
        /// </summary>
        internal static void Detach(ThreadedDevice threadedDevice)
        {
            // "DeviceOpened".Substring(6) gives "Opened", so the handler removed is the device's
            // DeviceManager_Opened method; a delegate to the same target and method equals the one
            // added, so RemoveEventHandler finds it.
            foreach (string handler in new[] { "DeviceOpened", "DeviceClosed" })
                typeof(DeviceManager).GetEvent(handler).RemoveEventHandler(DeviceManager.Instance,
                    Delegate.CreateDelegate(typeof(EventHandler<DeviceNode>), threadedDevice, "DeviceManager_" + handler.Substring(6)));
        }

        protected async Task<DeviceNode> Open(CassyStandIn stand)
        {
            standIn = stand;
            standIn.Start();
            Assert.True(await WaitFor(() => Find(standIn.Name) != null));
            DeviceNode node = Find(standIn.Name);
            await DeviceManager.Instance.OpenAsync(node, 5000);
            return node;
        }

        /// <summary>
        /// The device's setup and values saved to XML and loaded into a new ThreadedDevice, as a file does.
        /// </summary>
        protected async Task<ThreadedDevice> SaveAndLoad(int valueCount)
        {
            var text = new StringBuilder();
            using (XmlWriter xml = XmlWriter.Create(text))
                device.SaveToXml(xml, valueCount);
            var loaded = new ThreadedDevice();
            using (XmlReader xml = XmlReader.Create(new StringReader(text.ToString())))
            {
                // This moves past the XML declaration onto the root element.
                xml.MoveToContent();
                await loaded.LoadFromXml(xml);
            }
            // The loaded device attached itself too, so it is detached although it never opens a
            // node.
            Detach(loaded);
            return loaded;
        }

        protected async Task Connect(CassyStandIn stand)
        {
            await Open(stand);
            // Up to 15 seconds for the device to report its CASSY before Init.
            Assert.True(await WaitFor(() => ready != null, 15000));
            Assert.True(await device.Init());
        }
    }

    [Collection("UDP 9001")]
    public class ThreadedDeviceTests : ThreadedDeviceTestBase
    {
        [Theory]
        [InlineData(1, "Box524010", "Box524010")]
        [InlineData(3, "Box524044", "Box524013")]
        [InlineData(28, "Box524044", "Box524005")]
        public async Task ConnectBuildsInputsAndBoxes(int type, string classA, string classB)
        {
            // Only input A gets a box: 524044 when that class is expected, otherwise -1.
            var boxes = new Dictionary<string, int> { ["A"] = classA == "Box524044" ? 524044 : -1 };
            await Connect(new CassyStandIn(type, 1, "Unit" + type, boxes: boxes));
            Assert.Equal((CASSYTypes)type, ready.CASSYClassType);
            // Box recognition can take a few scans, so up to three are made before checking.
            for (int i = 0; i < 3 && !device.Inputs.All(x => x.SensorBoxValid); i++)
                await device.Scan();
            string[] classes = device.Inputs.Select(x => x.GetType().Name).ToArray();
            Assert.Contains(classA, classes);
            Assert.Contains(classB, classes);
        }

        private static CASSYQuantity Voltage(CASSYIO input) => input.First(q => q.Range.Unit == Units.Volt);

        [Fact]
        public async Task ScansMeasureTheInputsWithTimes()
        {
            var inputs = new Dictionary<string, string> { ["A"] = "2.5", ["B"] = "-1.2" };
            await Connect(new CassyStandIn(1, 1, "Measure", inputs: inputs));
            CASSYQuantity ua = Voltage(device.Inputs[0]), ub = Voltage(device.Inputs[1]);
            ua.Selected = ub.Selected = true;
            // The range with a maximum of 10 makes 15, set later, over-range.
            ua.RangeIndex = ub.RangeIndex = ua.Ranges.IndexOf(ua.Ranges.First(r => r.Max == 10));
            for (int i = 0; i < 3; i++)
            {
                Assert.True(await device.Scan());
                device.AddCurrentValue();
                await Task.Delay(200);
            }
            Assert.Equal(3, ua.Values.Count);
            Assert.All(ua.Values, v => Assert.InRange(v, 2.49, 2.51));
            Assert.All(ub.Values, v => Assert.InRange(v, -1.21, -1.19));
            Assert.False(ua.OverRange);
            var times = device.Inputs.Times;
            Assert.InRange(times[0], -0.01, 0.01);
            // The 200 ms delay between scans puts the times at least about 0.15 apart.
            Assert.InRange(times[2] - times[1], 0.15, 1);

            standIn.SetInput("A", "15");
            await device.Scan();
            Assert.True(ua.OverRange);
        }

        [Fact]
        public async Task AnotherBoxTranslatesTheInput()
        {
            await Connect(new CassyStandIn(3, 1, "Translate"));
            Assert.DoesNotContain(device.Inputs, x => x is Box524044);
            standIn.SetBox("A", 524044);
            // Up to five scans for the box change to build the new input.
            for (int i = 0; i < 5 && !device.Inputs.Any(x => x is Box524044); i++)
                await device.Scan();
            var box = (Box524044)device.Inputs.Single(x => x is Box524044);
            // AB 0 is input A, where the box was set.
            Assert.Equal(0, box.AB);
            // about 25 °C on the NTC
            standIn.SetInput("A", "0.775");
            box.QuantityTC.Selected = true;
            Assert.True(await device.Scan());
            double celsius = box.QuantityTC.Value;
            Assert.InRange(celsius, 20, 30);
            box.QuantityTK.Selected = true;
            Assert.True(await device.Scan());
            // Kelvin is the Celsius value plus 273.15, to six decimal places.
            Assert.Equal(celsius + 273.15, box.QuantityTK.Value, 6);
        }

        [Fact]
        public async Task AnotherTypeThanAnnouncedIsClosed()
        {
            DeviceNode node = await Open(new CassyStandIn(3, 1, "Pretender") { AnnouncedType = 1 });
            Assert.True(node.IsOpen);
            Assert.True(await WaitFor(() => !node.IsOpen, 15000));
            Assert.Null(ready);
        }

        [Fact]
        public async Task ClosedSetupIsKeptAndSaved()
        {
            await Connect(new CassyStandIn(1, 1, "Keep", inputs: new Dictionary<string, string> { ["A"] = "2.5" }));
            CASSYQuantity ua = Voltage(device.Inputs[0]);
            ua.Selected = true;
            for (int i = 0; i < 2; i++)
            {
                await device.Scan();
                device.AddCurrentValue();
            }
            // After closing, the device keeps its inputs and the two values added, which
            // SaveAndLoad writes out.
            await device.CloseCASSY();
            Assert.False(device.IsConnected);

            ThreadedDevice loaded = await SaveAndLoad(2);
            Assert.Equal(CASSYTypes.Sensor, loaded.CurrentCASSY.CASSYClassType);
            Assert.Equal(device.Inputs.Select(x => x.GetType()), loaded.Inputs.Select(x => x.GetType()));
            CASSYQuantity loadedUa = Voltage(loaded.Inputs[0]);
            Assert.True(loadedUa.Selected);
            Assert.Equal(ua.Value, loadedUa.Value);
        }
    }
}
