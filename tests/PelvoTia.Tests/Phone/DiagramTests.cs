using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using CassyDevice;
using Xunit;

namespace PelvoTia.Tests.Phone
{
    /// <summary>
    /// The diagram after a measurement: its curves, settings and zoom, the evaluations on it, and its picture shared.
    /// </summary>
    [Collection("UDP 9001")]
    public class DiagramTests
    {
        [Fact]
        public void CurvesFollowTheTableTheSettingsAndTheZoom()
        {
            using (var phone = new Phone())
            using (var device = new CassyStandIn(3, 1, "Plot", inputs: new Dictionary<string, string> { ["A"] = "ramp:0:0.2" }))
            {
                Measure(phone, device, 1500);
                phone.Do("tap table-off.png");
                double[] rows = Numbers(Section(phone.Screen(), "ListView #tableListView"), "Label");
                phone.Do("tap diagram-off.png");
                string screen = phone.Screen(), panel = Section(screen, "Panel #panel");
                // 0..10 s and -10..10 V span the panel less one unit (3 px): the polyline runs from the first row to the last
                double[] size = Numbers(Regex.Match(panel, @"PanelNative at \(0,0\) (\d+)x(\d+)").Value, "").Skip(2).Select(v => v - 3).ToArray();
                double[] ends = Numbers(Regex.Match(panel, @"path \d+ points from .*\)").Value, "");
                Assert.InRange(ends[1] - rows[0] * size[0] / 10, -5, 5);
                Assert.InRange(ends[2] - (0.5 - rows[1] / 20) * size[1], -1, 1);
                Assert.InRange(ends[3] - rows[rows.Length - 2] * size[0] / 10, -5, 5);
                Assert.InRange(ends[4] - (0.5 - rows[rows.Length - 1] / 20) * size[1], -1, 1);

                // a pinch on a scale zooms its channel, one on the panel all scales
                double[] x = Numbers(Section(screen, "#xScale"), "TextView"), y = Numbers(Section(screen, "#y1Scale"), "TextView");
                phone.Do("pinch xScale 2");
                double[] zoomed = Numbers(Section(phone.Screen(), "#xScale"), "TextView");
                Assert.True(zoomed.Min() > x.Min() && zoomed.Max() < x.Max());
                phone.Do("pinch panel 2");
                zoomed = Numbers(Section(phone.Screen(), "#y1Scale"), "TextView");
                Assert.True(zoomed.Min() > y.Min());

                // settings: n plotted too (the second n; the first is the x list's), U_A1 on the right scale, n as x
                phone.Do("tap diagram-off.png");
                phone.Do("tap n 2");
                Assert.Equal(2, Regex.Matches(Section(phone.Screen(), "Panel #panel"), "path").Count);
                phone.Do("tap rightArrow 2");
                Assert.Contains("<i>U</i>", Section(phone.Screen(), "#y2Scale"));
                phone.Do("tap n");
                Assert.Contains("\"<i>n</i>\"", Section(phone.Screen(), "#xScale"));
                // with no measuring time the axis of n follows its some 15 values past its default 0 .. 10 (at the next scan)
                Assert.NotNull(phone.WaitFor(s => Numbers(Section(s, "#xScale"), "TextView").Max() > 10, 3000));
            }
        }

        [Fact]
        public void EachEvaluationGivesItsResult()
        {
            using (var phone = new Phone())
            using (var device = new CassyStandIn(3, 1, "Fit", inputs: new Dictionary<string, string> { ["A"] = "2.5" }))
            {
                // the stand-in's signals run from its making, so those that change are set about now
                var clock = Stopwatch.StartNew();
                Measure(phone, device, 2000);
                phone.Do("tap table-off.png");
                double[] rows = Numbers(Section(phone.Screen(), "ListView #tableListView"), "Label");
                phone.Do("tap diagram-off.png");
                Assert.Equal(2.5, Result(phone, "$U_A1$", "Mean value"), 3);
                Assert.InRange(Result(phone, "$A$", "Integrals", "Area under the curve") / (rows[rows.Length - 2] - rows[0]), 2.45, 2.55);
                Assert.Equal(0, Result(phone, "$A$", "Integrals", "Peak area"), 2);
                Assert.True(Result(phone, "$A$", "Integrals", "Area to the origin") > 0);

                device.SetInput("A", FormattableString.Invariant($"ramp:{-clock.Elapsed.TotalSeconds}:1"));
                Record(phone, 2000);
                Assert.InRange(Result(phone, "$A$", "Straight lines", "Best-fit straight line"), 0.98, 1.02);
                Assert.True(Result(phone, "$A$", "Straight lines", "Line through origin") > 0);

                // (t - t0)² - 1 about the middle of the recording
                double t0 = clock.Elapsed.TotalSeconds + 2;
                device.SetInput("A", FormattableString.Invariant($"ramp:{t0 * t0 - 1}:{-2 * t0}:1"));
                Record(phone, 2000);
                // a value is timed when taken, after its scan: a busy phone bends the curve a little
                Assert.InRange(Result(phone, "$A$", "Parabolas", "Parabola"), 0.75, 1.25);
                Assert.False(double.IsNaN(Result(phone, "$A$", "Parabolas", "Parabola through origin")));
                Assert.False(double.IsNaN(Result(phone, "$A$", "Tangent")));

                // 5 V decaying with 3 s, then a 1 Hz oscillation decaying with 4 s
                device.SetInput("A", FormattableString.Invariant($"sine:{5 * Math.Exp(clock.Elapsed.TotalSeconds / 3)}:0:0:90:3"));
                Record(phone, 3000);
                Assert.InRange(Result(phone, "$B$", "Exponential functions", "Exponential function"), 2.9, 3.1);
                Assert.False(double.IsNaN(Result(phone, "$B$", "Hyperbolas", "Hyperbola 1/x")));
                Assert.False(double.IsNaN(Result(phone, "$B$", "Hyperbolas", "Hyperbola 1/x²")));
                device.SetInput("A", FormattableString.Invariant($"sine:{5 * Math.Exp(clock.Elapsed.TotalSeconds / 4)}:1:0:0:4"));
                Record(phone, 4000);
                Assert.InRange(Result(phone, "$B$", "Exponential functions", "Envelope"), 3.7, 4.3);
                Assert.False(double.IsNaN(Result(phone, "$t$", "Equivalence point")));
            }
        }

        [Fact]
        public void SystoleAndDiastoleComeFromTheBloodPressureCurve()
        {
            // a file of the blood pressure box: the cuff let down from 160 to 40 mmHg in 0.1 s steps with pulses of 1.2 Hz
            // (one each 4.2 mmHg) whose size peaks at 90 mmHg, so that they pass 60 % of the largest at 90 ± 17.9 mmHg
            double[] p = Enumerable.Range(0, 241).Select(i => 160 - i / 2.0).ToArray();
            double[] u = p.Select((v, i) => 0.8 * Math.Exp(-Math.Pow((v - 90) / 25, 2)) * Math.Pow(Math.Sin(0.12 * Math.PI * i), 2)).ToArray();
            XElement Channel(string symbol, string unit, IEnumerable<double> values, bool y = false) => new XElement("channel", new XAttribute("yaxisactive", y),
                new XElement("symbol", symbol), new XElement("unit", unit), new XElement("values", new XAttribute("count", values.Count()), values.Select(v => new XElement("value", v))));
            using (var phone = new Phone())
            {
                string file = Path.Combine(phone.DataFolder, "pressure.labm");
                new XElement("mobilelab", new XAttribute("cassy", 3), new XAttribute("valuecount", p.Length),
                    XElement.Parse("<cassyios count=\"1\"><cassyio ab=\"0\" box=\"524050\"><quantity selected=\"true\" /><quantity selected=\"true\" /></cassyio></cassyios>"),
                    new XElement("channels", new XAttribute("xchannel", 2), new XAttribute("count", 4), Channel("n", "", new double[0]),
                        Channel("t", "s", p.Select((v, i) => i / 10.0)), Channel("p_A1", "mmHg", p), Channel("U_A1", "mV", u, true))).Save(file);
                phone.Do("open " + file);
                Assert.NotNull(phone.WaitFor(" points from"));
                // the pulse U (mV) over p, the third curve after n and t: systole and diastole within a pulse of the 60 % points
                double[] result = Numbers(Label(phone, "evaluation.png 3", "Systole and diastole"), "");
                Assert.InRange(result[0], 103, 113);
                Assert.InRange(result[1], 67, 77);
            }
        }

        [Fact]
        public void DiagramIsSharedAsPicture()
        {
            using (var phone = new Phone())
            using (var device = new CassyStandIn(3, 1, "Picture", inputs: new Dictionary<string, string> { ["A"] = "sine:3:0.5" }))
            {
                Measure(phone, device, 1000);
                string screen = phone.Screen();
                phone.Do("tap share.png");
                phone.Do("tap fileTypePicker");
                phone.Do("tap png");
                string shared = phone.Do("tap Share") + phone.WaitFor("(the phone starts", 8000);
                string file = Regex.Match(shared, @"STREAM=content://[^ ]*/([^/ ]+\.png)").Groups[1].Value;
                byte[] png = File.ReadAllBytes(Path.Combine(phone.DataFolder, "cache", file));
                // a PNG of the diagram: as wide as the panel and its scale, and higher than both scales
                double[] panel = Numbers(Regex.Match(Section(screen, "Panel #panel"), @"\d+x\d+").Value, "");
                double[] xScale = Numbers(Regex.Match(Section(screen, "#xScale"), @"\d+x\d+").Value, "");
                double[] yScale = Numbers(Regex.Match(Section(screen, "#y1Scale"), @"\d+x\d+").Value, "");
                Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(png, 1, 3));
                Assert.Equal(panel[0] + yScale[0], png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
                Assert.True((png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]) > panel[1] + xScale[1]);
            }
        }

        /// <summary>
        /// Connects to the stand-in, switches to automatic recording (100 ms) and records for the given time; the
        /// diagram shows.
        /// </summary>
        private static void Measure(Phone phone, CassyStandIn device, int ms)
        {
            device.Start();
            Assert.NotNull(phone.WaitFor(device.Name));
            phone.Do("tap \"" + device.Name + " (Sensor-CASSY 2)\"");
            Assert.NotNull(phone.WaitFor("NumberDisplayGrid"));
            phone.Do("tap time");
            phone.Do("tap recordingPicker");
            phone.Do("tap Automatic");
            // the first tap closes the settings
            phone.Do("tap diagram-off.png");
            phone.Do("tap diagram-off.png");
            Record(phone, ms);
        }

        private static void Record(Phone phone, int ms)
        {
            phone.Do("tap Stoppuhr-stop.png");
            Thread.Sleep(ms);
            phone.Do("tap Stoppuhr-stop.png");
            Thread.Sleep(500);
        }

        /// <summary>
        /// Chooses an evaluation from the evaluation icon of the measured curve and reads the number after the
        /// symbol in its new label on the diagram.
        /// </summary>
        private static double Result(Phone phone, string symbol, params string[] choices)
        {
            Match m = Regex.Match(Label(phone, "evaluation.png 2", choices), Regex.Escape(symbol) + @" += +(-?[\d.]+)");
            return m.Success ? double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : double.NaN;
        }

        private static string Label(Phone phone, string icon, params string[] choices)
        {
            var before = Labels(phone.Screen());
            phone.Do("tap diagram-off.png");
            phone.Do("tap " + icon);
            foreach (string choice in choices)
            {
                Assert.NotNull(phone.WaitFor(s => s.Contains("[" + choice + "]"), 3000));
                phone.Do("tap \"" + choice + "\"");
            }
            string label = null;
            phone.WaitFor(s => (label = Labels(s).Except(before).FirstOrDefault()) != null, 3000);
            Assert.NotNull(label);
            return label;
        }

        private static List<string> Labels(string screen) => Regex.Matches(Section(screen, "DiagramView #diagram"), "FormattedLabel \"(.* = .*)\"").Select(m => m.Groups[1].Value).ToList();

        /// <summary>
        /// The screen's line holding start and the lines indented below it.
        /// </summary>
        private static string Section(string screen, string start)
        {
            var lines = screen.Split('\n');
            int i = Array.FindIndex(lines, l => l.Contains(start)), indent = lines[i].Length - lines[i].TrimStart().Length;
            return string.Join("\n", lines.Skip(i).TakeWhile((l, k) => k == 0 || l.Length - l.TrimStart().Length > indent));
        }

        /// <summary>
        /// The numbers in the text, or in the quoted texts of the lines of that kind (shown ones only).
        /// </summary>
        private static double[] Numbers(string text, string kind) => text.Split('\n').Where(l => l.TrimStart(' ', '~').StartsWith(kind) && !l.Contains(" gone"))
            .SelectMany(l => Regex.Matches(kind == "" ? l : Regex.Match(l, "\"[^\"]*\"").Value, @"-?\d+(\.\d+)?")).Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
    }
}
