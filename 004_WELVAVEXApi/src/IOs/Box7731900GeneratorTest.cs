/*
 * Configures the machine test unit for a generator test and keeps a local copy of each setting.
 * Every public setter writes the value both to its backing field and to the matching
 * MachineTestCASSY property, while getters return the field. Those fields are what WriteAttributes
 * saves and ReadAttribute restores. Loaded values reach the device only when InitInputRange
 * replays them, which the nested speed quantity triggers from InitRange when it is selected. The
 * same quantity starts the generator measurement when the oscilloscope is initialised and stops it
 * in StopMeasurement.
 */
using System.Xml;

namespace WELVAVEX.Api.IOs
{
    internal class Box7731900GeneratorTest : Box7731900, IMtsGeneratorTest
    {
        #region Fields
        double rpm;
        double torque;
        bool switchOnSynchro;
        bool motorAllowed;
        MtsGeneratorTestExcitation excitationMode;
        double excitationStart, excitationStop;
        double excitationRampTime;
        #endregion

        #region IMtsGeneratorTest
        public double Rpm
        {
            get => rpm;
            set => MachineTestCASSY.GeneratorTestRpm = rpm = value;
        }

        /// <summary>
        /// Upper speed limit is 1.5 times the selected motor's nominal speed, so a nominal 1400
        /// gives 2100; it is 1500 when no motor is available.
        /// </summary>
        public double RpmMax
        {
            get
            {
                MtsMotorType motor = Machine.SelectedMotor;
                return motor.IsAvailable ? motor.NominalRpm * 1.5 : 1500.0;
            }
        }

        public bool SwitchOnSynchro
        {
            get => switchOnSynchro;
            set => MachineTestCASSY.GeneratorTestSwitchOnSynchro = switchOnSynchro = value;
        }

        public double Torque
        {
            get => torque;
            set => MachineTestCASSY.GeneratorTestTorque = torque = value;
        }

        /// <summary>
        /// The limit equals the selected motor's nominal torque, or 1.0 when no motor is available.
        /// </summary>
        public double TorqueMax
        {
            get
            {
                MtsMotorType motor = Machine.SelectedMotor;
                return motor.IsAvailable ? motor.NominalTorque : 1.0;
            }
        }

        public MtsGeneratorTestExcitation Excitation
        {
            get => excitationMode;
            set => MachineTestCASSY.GeneratorTestExcitationMode = excitationMode = value;
        }

        public double ExcitationStartVoltage
        {
            get => excitationStart;
            set => MachineTestCASSY.GeneratorTestExcitationStartVoltage = excitationStart = value;
        }

        public double ExcitationStopVoltage
        {
            get => excitationStop;
            set => MachineTestCASSY.GeneratorTestExcitationEndVoltage = excitationStop = value;
        }

        public double ExcitationRampTime
        {
            get => excitationRampTime;
            set => MachineTestCASSY.GeneratorTestExcitationRampTime = excitationRampTime = value;
        }

        /// <summary>
        /// The getter also requires MotorCanBeAllowed, so it reads false for a DC machine even when
        /// the stored flag is true. The setter stores the flag and sends its inverse as
        /// MachineTorqueProtection, so allowing the motor turns the protection off.
        /// </summary>
        public bool MotorAllowed
        {
            get => motorAllowed && MotorCanBeAllowed;
            set => MachineTestCASSY.MachineTorqueProtection = !(motorAllowed = value);
        }

        public bool MotorCanBeAllowed => !Machine.DCMachine;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the generator-test quantity set, using the nested speed quantity in place of the
        /// plain one, and creates the configurations. It then sets the defaults; torque stays 0 and
        /// motorAllowed stays false until they are set or loaded.
        /// </summary>
        public Box7731900GeneratorTest(CASSY cassy) : base(cassy, 12)
        {
            QuantityMotorSpeed = new NM7731900GeneratorTest(this);
            QuantityMotorTorque = new TM7731900(this, false);
            QuantityMotorVoltage = new UM7731900(this);
            QuantityMotorCurrent = new IM7731900(this);
            QuantityPhi = new PhiUI7731900(this);
            QuantityGridFrequency = new F7731900(this);
            QuantityExcitationVoltage = new UExc77312900(this);
            QuantityExcitationCurrent = new IExc77312900(this);
            QuantityPowerMech = new PMec7731900(this);
            QuantityPowerElec = new PEl7731900(this);
            QuantityPowerApparent = new PApparent7731900(this);
            QuantityPowerReactive = new PReactive7731900(this);
            QuantityExcitationPower = new PExc7731900(this);
            QuantityEfficiency = new Eta7731900(this, true);
            CreateConfigurations(QuantityMasksWithoutAlphaAndSlip);

            rpm = 1500;
            excitationMode = MtsGeneratorTestExcitation.Off;
            switchOnSynchro = false;
            excitationStart = excitationStop = 0.0;
            excitationRampTime = 25;
        }
        #endregion

        #region Helper
        /// <summary>
        /// Resets the target speed to the new motor's nominal speed. The speed is sent to the
        /// device only when quantities are selected, and a CASSYException is ignored. The field
        /// keeps the new value, so the next InitInputRange sends it.
        /// </summary>
        internal override void OnMotorChanged(MtsMotorType motor, bool initQuantities)
        {
            base.OnMotorChanged(motor, initQuantities);
            rpm = motor.NominalRpm;
            if (SelectedQuantities.Count > 0)
            {
                try
                {
                    Rpm = rpm;
                }
                catch (CASSYException) { }
            }
        }

        /// <summary>
        /// Selects the generator test function, then resends every cached setting through its
        /// setter. A CASSYException silently ends the sequence, so settings after the failing one
        /// are not sent on this call. The stored motorAllowed field is sent, not the result of the
        /// MotorAllowed getter.
        /// </summary>
        internal override void InitInputRange()
        {
            base.InitInputRange();
            try
            {
                MachineTestCASSY.Function = MtsFunction.GeneratorTest;
                Rpm = rpm;
                Torque = torque;
                SwitchOnSynchro = switchOnSynchro;
                Excitation = excitationMode;
                ExcitationStartVoltage = excitationStart;
                ExcitationStopVoltage = excitationStop;
                ExcitationRampTime = excitationRampTime;
                MotorAllowed = motorAllowed;
            }
            catch (CASSYException) { }
        }
        #endregion

        #region Load/Save
        /// <summary>
        /// Called once per XML attribute, after the base has handled its own names; names not
        /// listed here are ignored. Values go only to the fields, not to the device, until
        /// InitInputRange runs. The excitation mode is cast from an integer without a range check.
        /// </summary>
        internal override void ReadAttribute(XmlReader xml)
        {
            base.ReadAttribute(xml);
            switch (xml.Name)
            {
                case "rpm": rpm = xml.ReadContentAsDouble(); break;
                case "torque": torque = xml.ReadContentAsDouble(); break;
                case "switchsynchro": switchOnSynchro = xml.ReadContentAsBoolean(); break;
                case "exmode": excitationMode = (MtsGeneratorTestExcitation)xml.ReadContentAsInt(); break;
                case "exstart": excitationStart = xml.ReadContentAsDouble(); break;
                case "exstop": excitationStop = xml.ReadContentAsDouble(); break;
                case "exramp": excitationRampTime = xml.ReadContentAsDouble(); break;
                case "motorallowed": motorAllowed = xml.ReadContentAsBoolean(); break;
            }
        }

        /// <summary>
        /// Attribute names must match the cases in ReadAttribute. XmlConvert writes the values
        /// culture-independently, and the excitation mode is written as its integer value.
        /// </summary>
        internal override void WriteAttributes(XmlWriter xml)
        {
            base.WriteAttributes(xml);
            xml.WriteAttributeString("rpm", XmlConvert.ToString(rpm));
            xml.WriteAttributeString("torque", XmlConvert.ToString(torque));
            xml.WriteAttributeString("switchsynchro", XmlConvert.ToString(switchOnSynchro));
            xml.WriteAttributeString("exmode", XmlConvert.ToString((int)excitationMode));
            xml.WriteAttributeString("exstart", XmlConvert.ToString(excitationStart));
            xml.WriteAttributeString("exstop", XmlConvert.ToString(excitationStop));
            xml.WriteAttributeString("exramp", XmlConvert.ToString(excitationRampTime));
            xml.WriteAttributeString("motorallowed", XmlConvert.ToString(motorAllowed));
        }
        #endregion

        #region NM7731900GeneratorTest
        /// <summary>
        /// Speed quantity that also drives the device. Selecting it pushes the box settings, and
        /// oscilloscope start and stop switch the generator measurement on and off.
        /// </summary>
        private class NM7731900GeneratorTest : NM7731900, IStoppable
        {
            public bool Stopped { get; set; }

            public NM7731900GeneratorTest(Box7731900 input) : base(input)
            { }

            internal override void InitRange()
            {
                if (Selected)
                    Input.InitInputRange();
            }

            /// <summary>
            /// Clears Stopped for the new run before starting the generator measurement; device
            /// errors are ignored.
            /// </summary>
            internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
            {
                base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
                Stopped = false;
                try
                {
                    MachineTestCASSY.GeneratorTestStartMeasurement(true);
                }
                catch (CASSYException) { }
            }

            internal override void StopMeasurement()
            {
                base.StopMeasurement();
                try
                {
                    MachineTestCASSY.GeneratorTestStartMeasurement(false);
                }
                catch (CASSYException) { }
            }
        }
        #endregion
    }
}
