using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CassyDevice;
using WELVAVEX.Communication;
using Xunit;

namespace PelvoTia.Tests.Communication
{
    /// <summary>
    /// The WiFi SubIO registered as App.OnStart registers it, with the discovery query sent to loopback.
    /// </summary>
    public abstract class LoopbackTestBase : IDisposable
    {
        private readonly NetworkIO io = new NetworkIO();

        protected LoopbackTestBase()
        {
            // The variable is set before StartDeviceSearch so that the search already sends to
            // loopback; the SubIO is added only after the search runs.
            Environment.SetEnvironmentVariable("CASSY_DISCOVER_ADDRESS", "127.0.0.1");
            Xamarin.Forms.Forms.Init(new Android.Content.Context(), null);
            io.StartDeviceSearch();
            DeviceManager.Instance.AddSubIO(io);
        }

        public virtual void Dispose()
        {
            io.StopDeviceSearch();
            // Removes the SubIO by its ConnectionType, WiFi, so that the next test's constructor
            // can add a fresh one to the same DeviceManager.
            DeviceManager.Instance.RemoveSubIO(ConnectionType.WiFi);
        }

        /// <summary>
        /// Polls every 50 ms and tests the condition before the clock, so a condition that is
        /// already true returns true at once; false comes only after timeoutMs has passed.
        /// </summary>
        internal static async Task<bool> WaitFor(Func<bool> condition, int timeoutMs = 8000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                await Task.Delay(50);
            }
            return true;
        }

        /// <summary>
        /// Gives the first WiFi network node whose name begins with the given text, or null when
        /// there is none.
        /// </summary>
        protected static DeviceNode Find(string name) => DeviceManager.Instance.Tree.Iter()
            .FirstOrDefault(n => n.IsNetworkDev && n.Name.StartsWith(name) && n.Parent.ConnectionType == ConnectionType.WiFi);
    }

    /// <summary>
    /// Discovery and links through NetworkIO and DeviceManager against the CassyDevice stand-in on loopback.
    /// </summary>
    [Collection("UDP 9001")]
    public class DiscoveryTests : LoopbackTestBase
    {
        [Fact]
        public async Task DevicesAppearAndDisappear()
        {
            var added = new List<DeviceNode>();
            var removed = new List<DeviceNode>();
            // Both the handlers and the assertions lock the lists, since the events may arrive
            // while the test thread reads them.
            EventHandler<DeviceNode> onAdded = (s, n) => { lock (added) added.Add(n); };
            EventHandler<DeviceNode> onRemoved = (s, n) => { lock (removed) removed.Add(n); };
            DeviceManager.Instance.DeviceAdded += onAdded;
            DeviceManager.Instance.DeviceRemoved += onRemoved;
            try
            {
                using (var sensor = new CassyStandIn(3, 1, "Sensor2Unit"))
                using (var analyser = new CassyStandIn(40, 2, "AnalyserUnit", "1234"))
                {
                    sensor.Start();
                    analyser.Start();
                    Assert.True(await WaitFor(() => Find("Sensor2Unit") != null && Find("AnalyserUnit") != null));

                    DeviceNode first = Find("Sensor2Unit"), second = Find("AnalyserUnit");
                    // The sensor has type 3, its name, the loopback address with its port as Desc,
                    // and an empty Pin; the analyser's Pin is the "1234" it was made with.
                    Assert.Equal((3, "Sensor2Unit", "127.0.0.1:" + sensor.Port, ""), (first.CASSYType, first.Name, (string)first.Desc, first.Pin));
                    Assert.Equal((40, "127.0.0.1:" + analyser.Port, "1234"), (second.CASSYType, (string)second.Desc, second.Pin));

                    // After 2.5 s more of discovery, each device must still have been added only
                    // once.
                    await Task.Delay(2500);
                    lock (added)
                    {
                        Assert.Single(added, n => n.Name == first.Name);
                        Assert.Single(added, n => n.Name == second.Name);
                    }

                    analyser.Dispose();
                    var watch = Stopwatch.StartNew();
                    Assert.True(await WaitFor(() => Find("AnalyserUnit") == null));
                    // Removal is timed from the analyser's disposal and must take between 2.5 and
                    // 6.5 s, while the sensor stays listed.
                    Assert.InRange(watch.ElapsedMilliseconds, 2500, 6500);
                    lock (removed)
                        Assert.Single(removed, n => n.Name == second.Name);
                    Assert.NotNull(Find("Sensor2Unit"));
                }
            }
            finally
            {
                // Unsubscribing in finally keeps the handlers off the shared DeviceManager even
                // when an assertion fails.
                DeviceManager.Instance.DeviceAdded -= onAdded;
                DeviceManager.Instance.DeviceRemoved -= onRemoved;
            }
        }

        [Fact]
        public async Task LinkOpensAnswersAndCloses()
        {
            var events = new List<string>();
            EventHandler<DeviceNode> onOpened = (s, n) => events.Add("opened " + n.Name);
            EventHandler<DeviceNode> onClosed = (s, n) => events.Add("closed " + n.Name);
            DeviceManager.Instance.DeviceOpened += onOpened;
            DeviceManager.Instance.DeviceClosed += onClosed;
            try
            {
                DeviceNode node;
                using (var device = new CassyStandIn(1, 5, "LinkUnit"))
                {
                    device.Start();
                    Assert.True(await WaitFor(() => Find("LinkUnit") != null));
                    node = Find("LinkUnit");

                    await DeviceManager.Instance.OpenAsync(node, 5000);
                    Assert.True(node.IsOpen);
                    Assert.True(await WaitFor(() => events.Contains("opened LinkUnit")));

                    // Type query in the LAN frame: 1B FF, sequence 1B 20, then 1B address FF command 01.
                    byte[] query = { 0x1B, 0xFF, 0x1B, 0x20, 0x1B, 0xFF, 0x01 };
                    node.Stream.Write(query, 0, query.Length);
                    var reply = new byte[4];
                    int count = 0;
                    // Read may return fewer bytes than asked for, so each poll reads into the rest
                    // of reply and adds to count until all 4 are in.
                    Assert.True(await WaitFor(() => (count += node.Stream.Read(reply, count, reply.Length - count)) == 4, 3000));
                    Assert.Equal(new byte[] { 0x20, 0x01, 1, 5 }, reply);

                    await DeviceManager.Instance.CloseAsync(node);
                    // Closing drops the node's Stream, and the closed event is polled for rather
                    // than expected at once.
                    Assert.Null(node.Stream);
                    Assert.True(await WaitFor(() => events.Contains("closed LinkUnit")));
                }

                // The stand-in is gone, its node not yet: nothing listens on its port now.
                var error = await Assert.ThrowsAsync<CommunicationException>(() => DeviceManager.Instance.OpenAsync(node, 5000));
                Assert.Equal(CommunicationError.CANNOT_OPEN, error.Error);
            }
            finally
            {
                DeviceManager.Instance.DeviceOpened -= onOpened;
                DeviceManager.Instance.DeviceClosed -= onClosed;
            }
        }
    }
}
