using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CassyDevice;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using Xunit;

namespace PelvoTia.Tests.Api
{
    /// <summary>
    /// The Power Analyser (40) and the Machine Test unit (43) through ThreadedDevice against the stand-in,
    /// and the rules they rest on.
    /// </summary>
    [Collection("UDP 9001")]
    public class PowerAnalyserTests : ThreadedDeviceTestBase
    {
        /// <summary>
        /// The CASSY type numbers handed to CassyStandIn.
        /// </summary>
        private const int PowerAnalyser = 40, MachineTest = 43;

        /// <summary>
        /// Quantity{name} of an input; the Machine Test inputs are internal classes.
        /// </summary>
        private static CASSYQuantity Q(CASSYIO io, string name) => (CASSYQuantity)io.GetType().GetProperty("Quantity" + name).GetValue(io);

        /// <summary>
        /// Single throws when no input, or more than one, has this AB.
        /// </summary>
        private CASSYIO Io(int ab) => device.Inputs.Single(x => x.AB == ab);

        /// <summary>
        /// Sorted by AB, so the comparison does not depend on the order of Inputs; each entry reads
        /// like "0 Box727100".
        /// </summary>
        private string[] Classes() => device.Inputs.OrderBy(x => x.AB).Select(x => x.AB + " " + x.GetType().Name).ToArray();

        /// <summary>
        /// With a catalogue code Filter leaves the editable row out, as the last check of the
        /// Filter test shows, so Single finds that one motor.
        /// </summary>
        private static MtsMotorType Motor(string cat) => MtsMotorTypes.Filter(true, cat, 50).Single();

        [Fact]
        public async Task PowerAnalyserMeasuresVoltageCurrentPowerAndPhase()
        {
            // 10 V and 2 A peak at 50 Hz, the current 60° behind the voltage
            var inputs = new Dictionary<string, string> { ["A"] = "sine:10:50", ["AI"] = "sine:2:50:0:-60" };
            await Connect(new CassyStandIn(PowerAnalyser, 1, "Analyser", inputs: inputs));
            Assert.Equal(new[] { "0 Box727100", "1 Box727100", "2 Box727100", "3 Box727100", "4 Relay727100",
                "5 Dac727100", "6 Dac727100", "7 Dac727100", "8 Dac727100" }, Classes());
            CASSYIO a = Io(0);
            foreach (string name in new[] { "U", "I", "P", "PhiUI" })
                Q(a, name).Selected = true;
            Assert.True(await device.Scan());
            // 10 V peak gives 10/√2 ≈ 7.07 V RMS and 2 A peak gives ≈ 1.414 A.
            Assert.InRange(Q(a, "U").Value, 7.0, 7.15);
            Assert.InRange(Q(a, "I").Value, 1.40, 1.43);
            // P = 7.071 × 1.414 × cos 60° = 5 W, shown as 0.005 in kilowatts once rounded to four
            // places.
            Assert.Equal((Units.Kilo + Units.Watt, 0.005), (Q(a, "P").Range.Unit, System.Math.Round(Q(a, "P").Value, 4)));
            Assert.InRange(Q(a, "PhiUI").Value, 59.9, 60.1);
        }

        [Fact]
        public async Task RelayAndOutputModeAreSent()
        {
            await Connect(new CassyStandIn(PowerAnalyser, 1, "Outputs"));
            var relay = (Relay727100)Io(4);
            relay.QuantityR.Selected = true;
            ((IOutputFormula)relay.QuantityR).Parser.Value = 1;
            Assert.True(await device.Scan());
            Assert.Equal(new byte[] { 1 }, standIn.LastPayload(0x2B));

            CASSYQuantity output = ((Dac727100)Io(5)).QuantityU;
            output.Selected = true;
            ((IDacMode)output).SetDacMode(DacInput.U, DacOutputGain.Gain10);
            // SetDacMode takes a DacOutputGain, but the payload is checked against the byte value
            // of DacGain.Gain10, after a leading 0 and the input.
            Assert.Equal(new byte[] { 0, (byte)DacInput.U, (byte)DacGain.Gain10 }, standIn.LastPayload(0x37));
        }

        [Fact]
        public async Task MachineTestMeasuresTheChosenMotor()
        {
            // Speed and torque come back as 1450 and 2.5 below; 325 V peak gives 325/√2 ≈ 229.8 V
            // and 1.41 A gives ≈ 0.997 A, with the current 30° behind.
            var inputs = new Dictionary<string, string> { ["N"] = "1450", ["D"] = "2.5", ["A"] = "sine:325:50", ["AI"] = "sine:1.41:50:0:-30" };
            MtsMotorType motor = Motor("7100002");
            await Connect(new CassyStandIn(MachineTest, 1, "Bench", inputs: inputs) { Dut = motor.Cat });
            Assert.Equal(new[] { "0 Box727100Mts", "1 Box727100Mts", "2 Box727100Mts", "3 Box727100Mts", "4 Relay7731900", "9 Dac7731900",
                "11 Box7731900MotorTest", "12 Box7731900GeneratorTest", "13 Box7731900LoadSimulation", "14 Box7731900GeneratorControl",
                "15 Box7731900Mechanic" }, Classes());
            CASSYIO motorTest = Io(11);
            IMtsMachine machine = ((IMtsIO)motorTest).Machine;
            // the machine the unit reports is recognised (as CASSYs.ScanDutIDs does after a scan) and its ranges set
            Assert.True(await device.Scan());
            // ScanDutID runs after a scan has read the code the unit reports.
            machine.ScanDutID(true);
            Assert.True(machine.AutoID);
            Assert.Equal((motor.XmlID, motor.RangeVoltage, motor.RangePowerElec, motor.RangePowerApparent), (machine.SelectedMotor.XmlID,
                Q(motorTest, "MotorVoltage").RangeIndex, Q(motorTest, "PowerElec").RangeIndex, Q(motorTest, "PowerApparent").RangeIndex));
            Assert.Equal((motor.NominalPower, motor.NominalRpm, motor.PolePairs), (machine.NominalPower, machine.NominalRpm, machine.PolePairs));
            foreach (string name in new[] { "MotorSpeed", "MotorTorque", "MotorVoltage", "MotorCurrent", "Phi", "PowerElec", "PowerApparent", "PowerReactive" })
                Q(motorTest, name).Selected = true;
            // With motor test quantities of input 11 selected, the CASSY reported ready is
            // expected to run the MotorTest function.
            Assert.Equal(MtsFunction.MotorTest, ((MachineTestCASSY)ready).Function);
            Assert.True(await device.Scan());
            Assert.Equal(1450, Q(motorTest, "MotorSpeed").Value, 1);
            Assert.Equal(2.5, Q(motorTest, "MotorTorque").Value, 2);
            Assert.InRange(Q(motorTest, "MotorVoltage").Value, 229, 231);
            Assert.InRange(Q(motorTest, "MotorCurrent").Value, 0.99, 1.01);
            Assert.InRange(Q(motorTest, "Phi").Value, 29.9, 30.1);
            // P, S and Q of the three-phase machine agree with its line values U, I and φ
            double apparent = System.Math.Sqrt(3) * Q(motorTest, "MotorVoltage").Value * Q(motorTest, "MotorCurrent").Value;
            double phi = Q(motorTest, "Phi").Value * System.Math.PI / 180;
            Assert.Equal(apparent * System.Math.Cos(phi), Q(motorTest, "PowerElec").Value, 1.0);
            Assert.Equal(apparent, Q(motorTest, "PowerApparent").Value, 1.0);
            Assert.Equal(apparent * System.Math.Sin(phi), Q(motorTest, "PowerReactive").Value, 1.0);
        }

        [Fact]
        public async Task MachineTestSetupIsSavedAndLoaded()
        {
            await Connect(new CassyStandIn(MachineTest, 1, "Saved"));
            CASSYIO motorTest = Io(11);
            IMtsMachine machine = ((IMtsIO)motorTest).Machine;
            machine.SelectedMotor = MtsMotorTypes.Filter(true, "", 50).Single();
            machine.NominalPower = 1234;
            ((IMtsMotorTest)motorTest).TorqueStop = 4.5;
            Q(motorTest, "MotorSpeed").Selected = true;
            Q(motorTest, "MotorSpeed").RangeIndex = 2;
            // The unit is closed before saving, so the setup is written from the closed device.
            await device.CloseCASSY();

            ThreadedDevice loaded = await SaveAndLoad(0);
            CASSYIO loadedTest = loaded.Inputs.Single(x => x.AB == 11);
            IMtsMachine loadedMachine = ((IMtsIO)loadedTest).Machine;
            Assert.Equal((machine.SelectedMotor.XmlID, 1234.0), (loadedMachine.SelectedMotor.XmlID, loadedMachine.NominalPower));
            Assert.Equal(4.5, ((IMtsMotorTest)loadedTest).TorqueStop);
            // a restored motor keeps the saved ranges
            Assert.True(Q(loadedTest, "MotorSpeed").Selected && Q(loadedTest, "MotorSpeed").RangeIndex == 2);
        }

        [Fact]
        public void FilterKeepsTheEditableRowAndMatchesTheRest()
        {
            string Cats(IEnumerable<MtsMotorType> motors) => string.Join(",", motors.Select(m => m.Cat));
            // The leading comma is the first item's empty Cat, the editable row, followed by the
            // three Alu motors; with false the list is empty.
            Assert.Equal(",7100001,7100002,7100003", Cats(MtsMotorTypes.Filter(true, MtsMachineType.Alu, 50)));
            Assert.Equal("", Cats(MtsMotorTypes.Filter(false, MtsMachineType.Alu, 50)));
            Assert.Equal("", Cats(MtsMotorTypes.Filter(true, MtsMachineType.Steel, 50)));
            // a DC machine takes either grid frequency
            MtsMotorType dc = MtsMotorTypes.Filter(true, MtsMachineType.Alu, 60)[1];
            Assert.Equal(("7100001", 60, 0x10002), (dc.Cat, dc.Frequency, dc.XmlID));
            Assert.Equal(",7100003", Cats(MtsMotorTypes.Filter(true, MtsMachineType.Any, true, true, false, 50, 400, 3)));
            // a catalogue code leaves the editable row out
            Assert.Equal("7100002", Cats(MtsMotorTypes.Filter(true, "7100002", false, false, false, 50, 400, 3)));
        }

        [Fact]
        public void RelayAndDacNameTheMachineInputsInUse()
        {
            using (var cassys = new CASSYs())
            {
                // The unit is built without a node and disposed with the CASSYs, so nothing is
                // sent.
                cassys.Insert(CASSYs.Create(CASSYTypes.MachineTest, null));
                CASSYIO Unit(int ab) => cassys.CASSYIOs.Single(x => x.AB == ab);
                foreach (int ab in new[] { 11, 13, 15 })
                    Q(Unit(ab), "MotorSpeed").Selected = true;
                string InUse(CASSYIO io) => string.Join(",", ((IConcurrentIOs)io).ConcurrentIOs.Select(x => x.AB).OrderBy(x => x));
                // The relay and input 0 both list every unit whose speed is selected, here 11, 13
                // and 15.
                Assert.Equal("11,13,15", InUse(Unit(4)));
                Assert.Equal("11,13,15", InUse(Unit(0)));
                // load simulation and mechanic keep their own function beside the DAC
                Assert.Equal("11", InUse(Unit(9)));
            }
        }

        [Fact]
        public async Task MotorChangeRerangesAndHidesQuantities()
        {
            await Connect(new CassyStandIn(MachineTest, 1, "Rerange"));
            CASSYIO motorTest = Io(11);
            IMtsMachine machine = ((IMtsIO)motorTest).Machine;
            Q(motorTest, "Phi").Selected = true;
            // Taken before any motor change so it can be compared afterwards.
            int mechanicTorque = Q(Io(15), "MotorTorque").RangeIndex;
            // The loop ends on 7100001, the DC machine, which the checks after it rely on.
            foreach (string cat in new[] { "7100002", "7100001" })
            {
                MtsMotorType motor = Motor(cat);
                machine.SelectedMotor = motor;
                Assert.Equal((motor.RangeTorque, motor.RangeVoltage, motor.RangeExcitationCurrent),
                    (Q(motorTest, "MotorTorque").RangeIndex, Q(motorTest, "MotorVoltage").RangeIndex, Q(Io(12), "ExcitationCurrent").RangeIndex));
            }
            // the mechanic's torque keeps its range
            Assert.Equal(mechanicTorque, Q(Io(15), "MotorTorque").RangeIndex);
            // the DC machine has no phase and no slip
            Assert.False(Q(motorTest, "Phi").Visible || Q(motorTest, "Phi").Selected || Q(motorTest, "Slip").Visible);
        }
    }
}
