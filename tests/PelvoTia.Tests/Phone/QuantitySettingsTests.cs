using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace PelvoTia.Tests.Phone
{
    /// <summary>
    /// A quantity button opens the quantity's settings; each setting changes what the device is asked and what
    /// is shown.
    /// </summary>
    [Collection("UDP 9001")]
    public class QuantitySettingsTests
    {
        /// <summary>A magnetic field box on A, a timer box on B; the B_A1 settings open in the 300 mT range.</summary>
        private static CassyDevice.CassyStandIn Open(Phone phone, string volts)
        {
            var device = StartJobsTests.Connect(phone, inputs: new Dictionary<string, string> { ["A"] = volts },
                boxes: new Dictionary<string, int> { ["A"] = 524038, ["B"] = 524034 });
            phone.Do("tap B_A1");
            Assert.Contains("SimplePicker #rangePicker \"-100 mT .. 100 mT\"", phone.Screen());
            phone.Do("tap rangePicker");
            phone.Do("tap \"-300 mT .. 300 mT\"");
            return device;
        }

        [Fact]
        public void SettingsChangeTheMeasurement()
        {
            using (var phone = new Phone())
            using (var device = Open(phone, "0.05"))
            {
                string screen = phone.WaitFor("FormattedLabel \" 50.0 mT\"");
                Assert.Contains("FormattedLabel \"Magnetic flux $B_A1$\"", screen);
                Assert.Contains("TextView \"300\"", screen);
                phone.Do("tap rangePicker");
                phone.Do("tap \"-1 T .. 1 T\"");
                Assert.NotNull(phone.WaitFor("FormattedLabel \" 0.050 T\""));
                phone.Do("tap rangePicker");
                phone.Do("tap \"-300 mT .. 300 mT\"");

                phone.Do("tap measurementPicker");
                Assert.Contains("[Instantaneous value]  [Mean value]  [RMS value]  [AC]", phone.Screen());
                phone.Do("tap \"RMS value\"");
                Assert.Contains("SimplePicker #rangePicker \"0 mT .. 210 mT\"", phone.Screen());

                phone.Do("tap correctionPicker");
                phone.Do("tap Offset");
                phone.Do("type 0.0 1.5");
                phone.Do("tap Correct");
                Assert.NotNull(phone.WaitFor("FormattedLabel \" 51.5 mT\""));
                // taring compensates the box and clears the offset
                phone.Do("tap \"→ 0 ←\"");
                Assert.NotNull(phone.WaitFor("FormattedLabel \" 50.0 mT\""));

                // the timer box's events: the gate time goes to the device; a range left empty is refused
                phone.Do("tap N_B1");
                phone.Do("tap measurementPicker");
                phone.Do("tap \"5 s\"");
                byte[] reset = device.LastPayload(0x79) ?? device.LastPayload(0x23);
                Assert.Equal(500, reset[1] << 24 | reset[2] << 16 | reset[3] << 8 | reset[4]);
                phone.Do("type 1000 500");
                Assert.NotNull(phone.WaitFor("TextView \"500\""));
                phone.Do("type 500");
                Thread.Sleep(1000);
                Assert.Contains("TextView \"500\"", phone.Screen());
            }
        }

        [Fact]
        public void TwoTargetValuesGiveFactorAndOffset()
        {
            // readings 18 mT and 60 mT are to be 0 and 84: factor 2, offset -36, so 39 mT shows 42
            using (var phone = new Phone())
            using (var device = Open(phone, "0.018"))
            {
                phone.Do("tap correctionPicker");
                phone.Do("tap \"Two target values\"");
                phone.Do("type 0.0 0");
                phone.Do("type 0.0 84");
                Assert.NotNull(phone.WaitFor(s => Shown(s) > 17.5 && Shown(s) < 18.5));
                phone.Do("tap 1");
                device.SetInput("A", "0.06");
                Assert.NotNull(phone.WaitFor(s => Shown(s) > 59.5));
                phone.Do("tap 2");
                device.SetInput("A", "0.039");
                Assert.NotNull(phone.WaitFor(s => Shown(s) > 41.5 && Shown(s) < 42.5));
            }
        }

        [Fact]
        public void OriginCutsTheScaleThresholdsSwitchTheRelay()
        {
            using (var phone = new Phone())
            using (var device = new CassyDevice.CassyStandIn(28, 1, "Mobile", inputs: new Dictionary<string, string> { ["BI"] = "0" },
                boxes: new Dictionary<string, int> { ["A"] = 524446 }))
            {
                device.Start();
                Assert.NotNull(phone.WaitFor("Mobile (Mobile-CASSY 2)"));
                phone.Do("tap deviceCell");
                Assert.NotNull(phone.WaitFor("FormattedLabel \"R_A1 =\""));
                phone.Do("tap I_B1");
                Assert.Contains("SimplePicker #rangePicker \"-1 A .. 1 A\"", phone.Screen());
                phone.Do("drag slider -300 0");
                Assert.Contains("SimplePicker #rangePicker \"0 A .. 1 A\"", phone.Screen());
                phone.Do("drag slider 300 0");
                Assert.Contains("SimplePicker #rangePicker \"-1 A .. 0 A\"", phone.Screen());

                // the relay goes on when I_B1 rises above 0.2 A and off when it falls to -0.2 A (the input counts
                // the current with the opposite sign)
                phone.Do("tap R_A1");
                phone.Do("tap entry01");
                phone.Do("tap I_B1");
                phone.Do("type level01 0.2");
                phone.Do("tap entry10");
                phone.Do("tap I_B1");
                phone.Do("type level10 -0.2");
                Assert.Contains("SimplePicker \"Falling\"", phone.Screen());
                // the relay's line SCL is pulled low (a reading of A in the MiniDin range with SCL 0) while it is on
                foreach (var (current, relay, value, range) in new[] { ("-0.5", " 1", "on", 0x38), ("0", " 1", "on", 0x38), ("0.5", " 0", "off", 0x30) })
                {
                    device.SetInput("BI", current);
                    Assert.NotNull(phone.WaitFor(s => s.Contains("FormattedLabel \"" + relay + "\"") && Regex.IsMatch(s, "\"Value\"\\s+Switch \\[" + value)));
                    Assert.Equal(range, device.LastPayload(0x12)[0]);
                }
            }
        }

        [Fact]
        public void APlainInputOffersTheMeasuringMode()
        {
            // 1 V + a 2 V sine: RMS √(1² + 2²/2) = 1.73 V
            using (var phone = new Phone())
            using (StartJobsTests.Connect(phone, inputs: new Dictionary<string, string> { ["A"] = "sine:2:50:1" }))
            {
                phone.Do("tap U_A1");
                phone.Do("tap measurementPicker");
                Assert.Contains("[Instantaneous value]  [Mean value]  [RMS value]  [AC]", phone.Screen());
                phone.Do("tap \"RMS value\"");
                Assert.NotNull(phone.WaitFor("FormattedLabel \" 1.73 V\""));
            }
        }

        /// <summary>The value of B_A1's display.</summary>
        private static double Shown(string screen)
            => double.Parse(Regex.Match(screen, @"FormattedLabel "" (-?\d+\.\d+) mT""").Groups[1].Value + "0", CultureInfo.InvariantCulture);
    }
}
