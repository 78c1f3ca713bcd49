using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using CassyDevice;
using Xunit;

namespace PelvoTia.Tests.Phone
{
    /// <summary>
    /// The start's other jobs: going to the background and back, the back button, the app's renderers on the
    /// stand-in's views, and the about view.
    /// </summary>
    [Collection("UDP 9001")]
    public class StartJobsTests
    {
        /// <summary>A device with a constant 2.5 V on input A, connected from the device list.</summary>
        internal static CassyStandIn Connect(Phone phone, string name = "Beside", IDictionary<string, string> inputs = null, IDictionary<string, int> boxes = null)
        {
            var device = new CassyStandIn(3, 1, name, inputs: inputs ?? new Dictionary<string, string> { ["A"] = "2.5" }, boxes: boxes);
            device.Start();
            Assert.NotNull(phone.WaitFor(name + " (Sensor-CASSY 2)"));
            phone.Do("tap deviceCell");
            Assert.NotNull(phone.WaitFor(s => s.Contains("NumberDisplayView") && !s.Contains("Connecting the device")));
            return device;
        }

        [Fact]
        public void SleepStopsTheSearchAndDisconnectsResumeReconnects()
        {
            using (var phone = new Phone())
            using (var late = new CassyStandIn(3, 1, "Late"))
            {
                phone.Do("sleep");
                late.Start();
                Thread.Sleep(3000);
                Assert.DoesNotContain("Late (Sensor-CASSY 2)", phone.Screen());
                phone.Do("resume");
                Assert.NotNull(phone.WaitFor("Late (Sensor-CASSY 2)"));
                // after a short sleep it stays listed, past the stopped search's 4 s
                phone.Do("sleep");
                Thread.Sleep(2000);
                phone.Do("resume");
                Thread.Sleep(6000);
                Assert.Contains("Late (Sensor-CASSY 2)", phone.Screen());

                using (Connect(phone))
                {
                    phone.Do("tap wifi-off.png");
                    phone.Do("sleep");
                    Thread.Sleep(2000);
                    Assert.Contains("Button \"Disconnect\"", phone.Screen());
                    Assert.NotNull(phone.WaitFor(s => !s.Contains("Button \"Disconnect\""), 8000));
                    phone.Do("resume");
                    Assert.Contains(" 2.50 V", phone.WaitFor(" 2.50 V"));
                }
            }
        }

        [Fact]
        public void BackClosesSettingsThenTheSaveDialogThenTheApp()
        {
            using (var phone = new Phone())
            using (Connect(phone))
            {
                // the table's column chooser
                phone.Do("tap table-off.png");
                phone.Do("tap table-off.png");
                Assert.Contains("CurvesSettings_asList", phone.Screen());
                phone.Do("back");
                Assert.DoesNotContain("CurvesSettings_asList", phone.Screen());

                // the save view's dialog, then the save view itself has nothing to close
                phone.Do("tap save-off.png");
                phone.Do("tap Save");
                Assert.Contains("Switch #descSwitch", phone.Screen());
                phone.Do("back");
                string screen = phone.Screen();
                Assert.Contains("LoadSaveView", screen);
                Assert.DoesNotContain("Switch #descSwitch", screen);
                Assert.Contains("(the app has closed)", phone.Do("back"));
            }
        }

        [Fact]
        public void RenderersDrawOnTheNativeViews()
        {
            using (var phone = new Phone())
            using (Connect(phone))
            {
                string screen = phone.Screen();
                // the quantity symbol formatted by FormatSymbol, the n of manual recording in italics
                Assert.Contains("~ FormattedLabelNative \"<i>U</i><i><sub>A</sub></i><sub>1</sub>\"", screen);
                Assert.Contains("~ FormattedLabelNative \"<i>n</i>\"", screen);
                // the scale of -10 V .. 10 V: its 0 sits in the middle of the scale
                var scale = Regex.Match(screen, @"~ ScaleViewNative at \(0,0\) (\d+)x");
                var zero = Regex.Match(screen, @"~ TextView ""0"" at \((\d+),\d+\) (\d+)x");
                Assert.True(scale.Success && zero.Success, screen);
                Assert.InRange(int.Parse(zero.Groups[1].Value) + int.Parse(zero.Groups[2].Value) / 2.0 - int.Parse(scale.Groups[1].Value) / 2.0, -2, 2);
                Assert.Matches(@"~ ScaleTicksNative at \(0,0\) \d+x\d+\n\s+line ", screen);

                // the scale arrows of the diagram's curve settings
                phone.Do("tap diagram-off.png");
                phone.Do("tap diagram-off.png");
                Assert.Matches(@"~ TriangleNative at [^\n]*\n\s+path \([^\n]* closed \(Fill[^\n]*\n\s+path [^\n]*\(Stroke", phone.Screen());
            }
        }

        [Fact]
        public void AboutShowsItsPageAndTheVersion()
        {
            using (var phone = new Phone())
            {
                phone.Do("tap help-off.png");
                string screen = phone.Screen();
                // versionName.versionCode of 002's manifest
                Assert.Contains("Label #title \"PelvoTia Version: 1.0.1", screen);
                Assert.Contains("WebView #web [page: PelvoTia is a measuring app.", screen);
                phone.Do("tap title");
                Assert.Contains("WELVAVEX.Api Version: ", phone.Screen());
            }
        }
    }
}
