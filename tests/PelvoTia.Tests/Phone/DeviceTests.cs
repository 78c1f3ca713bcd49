using System.Collections.Generic;
using CassyDevice;
using Xunit;

namespace PelvoTia.Tests.Phone
{
    /// <summary>
    /// Devices: found, connected by a tap or a PIN, disconnected by a tap or when the device is lost.
    /// </summary>
    [Collection("UDP 9001")]
    public class DeviceTests
    {
        [Fact]
        public void ConnectsAndDisconnectsDevices()
        {
            using (var phone = new Phone())
            using (var sensor = new CassyStandIn(3, 1, "Alpha", inputs: new Dictionary<string, string> { ["A"] = "2.5" }))
            using (var mobile = new CassyStandIn(28, 1, "Beta"))
            {
                sensor.Start();
                mobile.Start();
                Assert.NotNull(phone.WaitFor(s => s.Contains("Alpha (Sensor-CASSY 2)") && s.Contains("Beta (Mobile-CASSY 2)")));
                mobile.Dispose();
                Assert.NotNull(phone.WaitFor(s => !s.Contains("Beta (Mobile-CASSY 2)"), 30000));

                // a tap connects: the popup shows until the inputs are built, then the displays come up
                Assert.Contains("row tapped", phone.Do("tap \"Alpha (Sensor-CASSY 2)\""));
                Assert.Contains("Connecting the device", phone.Screen());
                Assert.NotNull(phone.WaitFor(s => s.Contains("NumberDisplayGrid") && !s.Contains("Connecting the device")));
                Assert.Contains(" 2.50 V", phone.WaitFor(" 2.50 V"));

                // tapping the open device disconnects it
                phone.Do("tap wifi-off.png");
                phone.Do("tap deviceCell");
                Assert.NotNull(phone.WaitFor("No device connected"));

                // connected again, the device is lost: a message, and the app disconnects
                phone.Do("tap deviceCell");
                Assert.NotNull(phone.WaitFor("NumberDisplayGrid"));
                sensor.Dispose();
                string screen = phone.WaitFor("[dialog]", 30000);
                Assert.Contains("[dialog] Error: The connection to the device failed.", screen);
                phone.Do("tap OK");
                phone.Do("tap wifi-off.png");
                Assert.Contains("No device found.", phone.Screen());
            }
        }

        [Fact]
        public void DeviceWithPinConnectsOnlyWithItsPin()
        {
            using (var phone = new Phone())
            using (var device = new CassyStandIn(3, 1, "Locked", "1234"))
            {
                device.Start();
                Assert.NotNull(phone.WaitFor("#cassysWithPinLabel \"Locked\"\n"));
                phone.Do("type pinEntry 9999");
                Assert.Contains("No device connected", phone.Screen());
                phone.Do("type pinEntry 1234");
                Assert.NotNull(phone.WaitFor("CASSYIOsDisplay #cassyios\n    QuantityMenuItem"));
            }
        }
    }
}
