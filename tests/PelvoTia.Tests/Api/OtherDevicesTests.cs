using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CassyDevice;
using PelvoTia.Tests.Communication;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using WELVAVEX.Communication;
using Xunit;

namespace PelvoTia.Tests.Api
{
    /// <summary>
    /// The device classes CASSYs.Create does not build (X-ray, Power, Micro), opened by a caller on a link to the
    /// CassyDevice stand-in, and the import of the old text format.
    /// </summary>
    [Collection("UDP 9001")]
    public class OtherDevicesTests : LoopbackTestBase
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets an empty CASSYs.
        /// </summary>
        private readonly CASSYs cassys = new CASSYs();
        private CassyStandIn standIn;
        private DeviceNode node;

        public override void Dispose()
        {
            if (node != null)
                DeviceManager.Instance.CloseAsync(node).Wait();
            standIn?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Discovers the stand-in, opens its node, puts the CASSY on it and adds it to a CASSYs, which builds its inputs.
        /// </summary>
        private async Task<T> Open<T>(T cassy, CassyStandIn stand) where T : CASSY
        {
            standIn = stand;
            standIn.Start();
            Assert.True(await WaitFor(() => Find(standIn.Name) != null));
            node = Find(standIn.Name);
            await DeviceManager.Instance.OpenAsync(node, 5000);
            cassy.Node = node;
            Assert.Equal((CASSYTypes)stand.Type, cassy.CASSYType);
            Assert.True(cassy.Valid);
            cassys.Insert(cassy);
            return cassy;
        }

        [Theory]
        [InlineData(48, typeof(Box554800), "A", "0.7", 0.7 / 1.024 * 50)]
        [InlineData(2, typeof(Box524011), "BI", "0.2", 0.2)]
        [InlineData(16, typeof(Box52811), "A", "2.5", 2.5)]
        public async Task OpensBuildsItsInputAndMeasures(int type, Type io, string key, string signal, double expected)
        {
            // 48 gives XRay, 2 gives PowerCASSY and any other type, here 16, gives
            // MicroCASSYVoltage.
            CASSY cassy = type == 48 ? new XRay() : type == 2 ? new PowerCASSY() : (CASSY)new MicroCASSYVoltage();
            await Open(cassy, new CassyStandIn(type, 1, "Other" + type, inputs: new Dictionary<string, string> { [key] = signal }));
            CASSYIO input = Assert.Single(cassys.CASSYIOs);
            Assert.IsType(io, input);
            double value;
            // XRay reports its mean voltage directly; the other inputs need a quantity selected
            // and a scan first.
            if (cassy is XRay xray)
            {
                value = xray.MeanVoltage;
            }
            else
            {
                // Any input other than Box524011 is cast to Box52811, which matches the theory's
                // third row.
                CASSYQuantity quantity = input is Box524011 power ? power.QuantityInputI : ((Box52811)input).QuantityU;
                quantity.Selected = true;
                Assert.True(await cassys.CASSYIOs.Scan(ScanMode.ConvertAll));
                value = quantity.Value;
            }
            // A 1% window: an expected 2.5 accepts 2.475 to 2.525.
            Assert.InRange(value, expected * 0.99, expected * 1.01);
        }

        [Fact]
        public async Task XRaySetsVoltageCurrentAndAnglesAndReportsThem()
        {
            XRay xray = await Open(new XRay(), new CassyStandIn(48, 1, "Goniometer"));
            XRayData data = xray.Data;
            (data.Voltage, data.Current, data.Beta1, data.Beta2, data.DeltaBeta, data.GateTime) = (35, 0.8, 5, 10, 0.1, 2);
            xray.Data = data;
            xray.Mode = XRayModes.Coupled;
            xray.Position = new XRayPosition(2, 4);

            data = xray.Data;
            Assert.Equal((XRayModes.Coupled, 35, 0.8, 5, 10, 0.1, 2), (data.Mode, data.Voltage, data.Current, data.Beta1, data.Beta2, data.DeltaBeta, data.GateTime));
            Assert.Equal(new XRayPosition(2, 4), xray.Position);
            // Position gives the target at once, while PhysPosition only reaches it later, so it
            // is polled.
            Assert.True(await WaitFor(() => xray.PhysPosition.Equals(new XRayPosition(2, 4))));
            Assert.Equal(2, xray.Data.Beta);
        }

        [Fact]
        public async Task PowerGeneratorRunsWithTheWaveformFrequencyAndAmplitudeSet()
        {
            PowerCASSY power = await Open(new PowerCASSY(), new CassyStandIn(2, 1, "Generator"));
            var output = (Box524011)cassys.CASSYIOs.Single();
            output.QuantityOutputU.Selected = true;
            output.FrequencyParser.Value = 20;
            output.AmplitudeParser.Value = 2;
            output.Waveform = Waveforms.TriSym;

            // With the frequency set to 20, about 20 counts are expected in the second waited
            // below, with 3 either way allowed.
            int first = power.FunctionGeneratorCounter;
            await Task.Delay(1000);
            Assert.InRange(power.FunctionGeneratorCounter - first, 17, 23);
            Assert.Equal(FunctionGeneratorStates.Run, power.FunctionGeneratorStatus);
            output.Measurement = Measurement.Rms;
            await cassys.CASSYIOs.Scan(ScanMode.ConvertAll);
            // For a symmetric triangle of amplitude 2 the RMS is 2/√3, about 1.155.
            Assert.InRange(output.QuantityOutputU.Value, 1.14, 1.17);
        }

        [Fact]
        public void OldFormatFileLoadsIntoDevicesInputsAndQuantities()
        {
            const string file =
                "2\n" +
                "524010 1 0 1\n" +
                "1 0 0 2 0 0 2\n" +
                "Spannung\nU_A1\nV\n" +
                "-10 10 0 0 2 0 0\n" +
                "5 1 R1\n" +
                "1 2\n";
            var echo = new StringWriter();
            // The 0.5 passed here comes back as the sensor's MeanTime below.
            var loaded = new CASSYs(new AnsiStreamReader(new MemoryStream(Encoding.UTF8.GetBytes(file))), echo, 3, 0.5, null, new Collection<AnsiMcaSettings>());

            CASSY sensor = Assert.Single(loaded);
            Assert.Equal(CASSYTypes.Sensor, sensor.CASSYClassType);
            Assert.Equal(0.5, sensor.MeanTime);
            var input = Assert.IsType<Box524010>(loaded.CASSYIOs[sensor, 0]);
            Assert.Equal(new[] { input.QuantityU }, input.SelectedQuantities);
            Assert.Equal((Measurement.Rms, 2, 10.0), (input.QuantityU.Measurement, input.QuantityU.RangeIndex, input.QuantityU.Range.Max));
            CASSYQuantity relay = Assert.Single(loaded.CASSYIOs[sensor, 2].SelectedQuantities);
            Assert.Equal(1, ((IOutputFormula)relay).Parser.Value);
            // The echo goes from the first line straight to the third, so the "524010 1 0 1" line
            // is not echoed; \r is removed so the check holds for either line ending.
            Assert.StartsWith("2\n1 0 0 2 0 0 2\nSpannung", echo.ToString().Replace("\r", ""));

            // the old program wrote its files in the Windows code page
            var umlauts = new StringWriter();
            // Latin1 stores ä and ° as single bytes, unlike the UTF-8 text above, so this read has
            // to decode them that way.
            new CASSYs(new AnsiStreamReader(new MemoryStream(Encoding.Latin1.GetBytes(file.Replace("Spannung", "Spannung ä °C")))), umlauts, 3, 0.5, null, new Collection<AnsiMcaSettings>());
            Assert.Contains("Spannung ä °C", umlauts.ToString());
        }
    }
}
