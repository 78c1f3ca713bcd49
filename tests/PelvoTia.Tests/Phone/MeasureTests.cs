using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace PelvoTia.Tests.Phone
{
    /// <summary>
    /// Measuring from the stopwatch: manual and automatic recording, repeating, a trigger, clearing values; the
    /// values in the displays and the table, and the table's column chooser.
    /// </summary>
    [Collection("UDP 9001")]
    public class MeasureTests
    {
        /// <summary>The table's cells, row by row, as the screen shows them.</summary>
        private static List<string[]> Table(Phone phone, int columns = 2) => Table(phone.Screen(), columns);

        private static List<string[]> Table(string screen, int columns = 2)
        {
            int list = screen.IndexOf("ListView #tableListView");
            Assert.True(list >= 0, screen);
            var cells = Regex.Matches(screen.Substring(list), @"\n\s+Label ""([^""]*)""").Select(m => m.Groups[1].Value).ToList();
            return Enumerable.Range(0, cells.Count / columns).Select(i => cells.Skip(i * columns).Take(columns).ToArray()).ToList();
        }

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>Recording and measuring time (the entry shows its time, or "Manual" for none).</summary>
        private static void Recording(Phone phone, string recording, string time, string seconds)
        {
            phone.Do("tap time");
            phone.Do("tap recordingPicker");
            phone.Do("tap " + recording);
            phone.Do("type " + time + " " + seconds);
            phone.Do("tap time");
        }

        [Fact]
        public void ManualRecordingTakesOneValueATapAndClears()
        {
            using (var phone = new Phone())
            using (StartJobsTests.Connect(phone))
            {
                Assert.NotNull(phone.WaitFor("FormattedLabel \" 2.50 V\""));
                for (int i = 0; i < 3; i++)
                    phone.Do("tap Stoppuhr-stop.png");
                Assert.Contains("Label \" 3 \"", phone.Screen());
                phone.Do("tap table-off.png");
                Assert.Equal(new[] { "2.50", "2.50", "2.50" }, Table(phone).Select(r => r[1]));

                phone.Do("tap time");
                phone.Do("tap \"Clear last value\"");
                Assert.Equal(2, Table(phone).Count);
                phone.Do("tap time");
                phone.Do("tap \"Clear all values\"");
                Assert.Empty(Table(phone));
                Assert.Contains("Label \" 0 \"", phone.Screen());
            }
        }

        [Fact]
        public void AutomaticRecordingTakesAValueAnIntervalAndStopsAfterTheMeasuringTime()
        {
            using (var phone = new Phone())
            using (StartJobsTests.Connect(phone))
            {
                // 1 s: the intervals offered give 10 values at least; 50 ms chosen gives 21
                Recording(phone, "Automatic", "Manual", "1");
                phone.Do("tap time");
                phone.Do("tap intervalPicker");
                Assert.Contains("[dialog] Interval  [200 µs (5001 values)]  [500 µs (2001 values)]  [1 ms (1001 values)]", phone.Screen());
                Assert.EndsWith("[50 ms (21 values)]  [100 ms (11 values)]\n", phone.Screen());
                phone.Do("tap \"50 ms (21 values)\"");
                phone.Do("tap time");
                phone.Do("tap Stoppuhr-stop.png");
                Thread.Sleep(2500);
                phone.Do("tap table-off.png");
                var rows = Table(phone);
                Assert.Equal(21, rows.Count);
                // the second value an interval after the first, not after the tap
                Assert.InRange(Number(rows[1][0]), 0.04, 0.1);
                for (int i = 0; i < rows.Count; i++)
                {
                    // a value taken late by a busy phone is not caught up: within a few intervals
                    Assert.Equal(0.05 * i, Number(rows[i][0]), 0.15);
                    Assert.Equal("2.50", rows[i][1]);
                }

                // without a measuring time it runs until the stopwatch stops it
                Recording(phone, "Automatic", "1", "");
                phone.Do("tap Stoppuhr-stop.png");
                Thread.Sleep(1500);
                phone.Do("tap Stoppuhr-stop.png");
                phone.Do("tap table-off.png");
                int count = Table(phone).Count;
                Assert.InRange(count, 10, 40);
                Thread.Sleep(500);
                Assert.Equal(count, Table(phone).Count);
            }
        }

        [Fact]
        public void RepeatingStartsAgainAndATriggerWaitsForTheRisingSlope()
        {
            // 1 V at 0.5 Hz: it rises through 0.5 V once every 2 s
            using (var phone = new Phone())
            using (StartJobsTests.Connect(phone, inputs: new Dictionary<string, string> { ["A"] = "sine:1:0.5" }))
            {
                Recording(phone, "Repeating", "1", "1");
                phone.Do("tap Stoppuhr-stop.png");
                phone.Do("tap table-off.png");
                // a new recording replaces the values
                Assert.NotNull(phone.WaitFor(s => Table(s).Count >= 8, 5000));
                Assert.NotNull(phone.WaitFor(s => Table(s).Count <= 3, 5000));
                Assert.NotNull(phone.WaitFor(s => Table(s).Count >= 8, 5000));
                phone.Do("tap Stoppuhr-stop.png");

                Recording(phone, "Automatic", "1", "1");
                phone.Do("tap time");
                phone.Do("tap triggerQuantityPicker");
                phone.Do("tap \"Voltage UA1\"");
                phone.Do("type 0 0.5");
                phone.Do("tap time");
                phone.Do("tap Stoppuhr-stop.png");
                Thread.Sleep(4000);
                var rows = Table(phone);
                Assert.Equal(11, rows.Count);
                Assert.InRange(Number(rows[0][1]), 0.5, 0.85);
                Assert.True(Number(rows[1][1]) > Number(rows[0][1]));
            }
        }

        [Fact]
        public void BigValueDisplayAndColumnChooser()
        {
            using (var phone = new Phone())
            using (StartJobsTests.Connect(phone, boxes: new Dictionary<string, int> { ["A"] = 524038 }, inputs: new Dictionary<string, string> { ["A"] = "0.5" }))
            {
                // a second quantity selected: two displays; a tap shows one alone, a second tap both again
                phone.Do("tap B_A1");
                phone.Do("tap B_A1");
                Assert.Equal(2, Regex.Matches(phone.Screen(), "NumberDisplayView").Count);
                phone.Do("tap \"Magnetic flux\"");
                string screen = phone.WaitFor("FormattedLabel \" 50.0 mT\"");
                Assert.Single(Regex.Matches(screen, "NumberDisplayView"));
                phone.Do("tap \"Magnetic flux\"");
                Assert.Equal(2, Regex.Matches(phone.Screen(), "NumberDisplayView").Count);

                // the table's columns: t, U_A1, B_A1; the chooser takes B_A1 out and puts it back
                phone.Do("tap Stoppuhr-stop.png");
                phone.Do("tap table-off.png");
                Assert.Contains("FormattedLabel \"$B_A1$ / mT\"", phone.Screen());
                Assert.Equal(new[] { "0.0", "0.50", "50.0" }, Table(phone, 3).Single());
                phone.Do("tap table-off.png");
                phone.Do("tap B_A1 3");
                phone.Do("back");
                screen = phone.Screen();
                Assert.DoesNotContain("$B_A1$ / mT", screen);
                Assert.Contains("FormattedLabel \"$U_A1$ / V\"", screen);
                phone.Do("tap table-off.png");
                phone.Do("tap B_A1 3");
                phone.Do("back");
                Assert.Contains("FormattedLabel \"$B_A1$ / mT\"", phone.Screen());
            }
        }
    }
}
