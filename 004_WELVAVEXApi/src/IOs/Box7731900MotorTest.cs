/*
 * Configures the machine test unit for a motor test and caches each setting in a field that is
 * saved to and loaded from XML. Setters write to both the field and the matching MachineTestCASSY
 * property. Most getters return the field, but RpmStart and RpmStop always read the device, and
 * Rpm and Torque read it when an analog input source is chosen. InitInputRange replays the cached
 * settings to the device and is triggered when the nested speed quantity is selected. During
 * measurement that quantity decodes the device's motor test state to track whether the run has
 * ended, whether a timer is pending and when to stop measuring.
 */
using System.Xml;

namespace WELVAVEX.Api.IOs
{
    internal class Box7731900MotorTest : Box7731900, IMtsMotorTest
    {
        #region Fields
        MtsMotorTestMode mode;
        MtsMotorTestRampType rampType;
        int inputSource;
        double rpm, rpmStart, rpmStop;
        double torque, torqueStart, torqueStop;
        double currentStart, currentStop;
        double rampTime, stepTime;
        MtsMotorTestCondition startCondition, stopCondition;
        MtsSwitchOutputMode switchOutput;
        double switchOutputRpm, switchOutputCurrent;
        bool generatorAllowed;
        #endregion

        #region IMtsMotorTest
        public bool Kilowatt => Machine.Kilowatt;

        public MtsStatus Status => MachineTestCASSY.MtsValues.Status;

        /// <summary>
        /// True when the reported clearance ranks above Ok in the enum's order.
        /// </summary>
        public bool Clearance => MachineTestCASSY.Clearance > MtsClearance.Ok;

        public MtsMotorTestMode Mode
        {
            get => mode;
            set => MachineTestCASSY.MotorTestMode = mode = value;
        }

        public MtsMotorTestRampType RampType
        {
            get => rampType;
            set => MachineTestCASSY.MotorTestRampType = rampType = value;
        }

        /// <summary>
        /// Any value above 0 is sent to the device as analog input on, and 0 or a negative value as
        /// off. The integer itself is kept only in the field.
        /// </summary>
        public int InputSource
        {
            get => inputSource;
            set => MachineTestCASSY.MotorTestAnalogInput = (inputSource = value) > 0;
        }

        /// <summary>
        /// With an analog input source, the speed comes from the device; otherwise it comes from
        /// the cached value. Torque below follows the same rule.
        /// </summary>
        public double Rpm
        {
            get => InputSource > 0 ? MachineTestCASSY.MotorTestRpm : rpm;
            set => MachineTestCASSY.MotorTestRpm = rpm = value;
        }

        /// <summary>
        /// Unlike most properties here, the RpmStart and RpmStop getters read back from the device
        /// rather than the field. They can therefore differ from the cached value that is saved to
        /// XML.
        /// </summary>
        public double RpmStart
        {
            get => MachineTestCASSY.MotorTestRpmStart;
            set => MachineTestCASSY.MotorTestRpmStart = rpmStart = value;
        }

        public double RpmStop
        {
            get => MachineTestCASSY.MotorTestRpmStop;
            set => MachineTestCASSY.MotorTestRpmStop = rpmStop = value;
        }

        public double Torque
        {
            get => InputSource > 0 ? MachineTestCASSY.MotorTestTorque : torque;
            set => MachineTestCASSY.MotorTestTorque = torque = value;
        }

        public double TorqueStart
        {
            get => torqueStart;
            set => MachineTestCASSY.MotorTestTorqueStart = torqueStart = value;
        }

        public double TorqueStop
        {
            get => torqueStop;
            set => MachineTestCASSY.MotorTestTorqueStop = torqueStop = value;
        }

        public double CurrentStart
        {
            get => currentStart;
            set => MachineTestCASSY.MotorTestCurrentStart = currentStart = value;
        }

        public double CurrentStop
        {
            get => currentStop;
            set => MachineTestCASSY.MotorTestCurrentStop = currentStop = value;
        }

        /// <summary>
        /// The condition itself is only stored here; setting it resends the thresholds that fit it.
        /// ConditionCurrent resends CurrentStart, and any other condition resends RpmStart and
        /// TorqueStart. StopCondition below works the same way with the stop values.
        /// </summary>
        public MtsMotorTestCondition StartCondition
        {
            get => startCondition;
            set
            {
                startCondition = value;
                if (startCondition == MtsMotorTestCondition.ConditionCurrent)
                    CurrentStart = currentStart;
                else
                {
                    RpmStart = rpmStart;
                    TorqueStart = torqueStart;
                }
            }
        }

        public MtsMotorTestCondition StopCondition
        {
            get => stopCondition;
            set
            {
                stopCondition = value;
                if (stopCondition == MtsMotorTestCondition.ConditionCurrent)
                    CurrentStop = currentStop;
                else
                {
                    RpmStop = rpmStop;
                    TorqueStop = torqueStop;
                }
            }
        }

        public double RampTime
        {
            get => rampTime;
            set =>  MachineTestCASSY.MotorTestRampTime = rampTime = value;
        }

        public double StepTime
        {
            get => stepTime;
            set =>  MachineTestCASSY.MotorTestStepTime = stepTime = value;
        }

        public MtsSwitchOutputMode SwitchOutputMode
        {
            get => switchOutput;
            set => MachineTestCASSY.MotorTestSwitchOutputMode = switchOutput = value;
        }

        public double SwitchOutputRpm
        {
            get =>  switchOutputRpm;
            set => MachineTestCASSY.MotorTestSwitchOutputRpm = switchOutputRpm = value;
        }

        public double SwitchOutputCurrent
        {
            get => switchOutputCurrent;
            set => MachineTestCASSY.MotorTestSwitchOutputCurrent = switchOutputCurrent = value;
        }

        /// <summary>
        /// Reads false for a DC machine whatever the stored flag. The setter sends the inverse as
        /// MachineTorqueProtection, so allowing generator operation turns the torque protection
        /// off.
        /// </summary>
        public bool GeneratorAllowed
        {
            get => generatorAllowed && GeneratorCanBeAllowed;
            set => MachineTestCASSY.MachineTorqueProtection = !(generatorAllowed = value);
        }

        public bool GeneratorCanBeAllowed => !Machine.DCMachine;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the motor-test quantity set, which, unlike the generator test, includes slip,
        /// with the nested speed quantity in place. It then sets the defaults: automatic speed
        /// mode, ramp down, torque stop 3, ramp time 25 and step time 3. All other fields stay 0,
        /// false or the enum's zero value.
        /// </summary>
        public Box7731900MotorTest(CASSY cassy) : base(cassy, 11)
        {
            QuantityMotorSpeed = new NM7731900MotorTest(this);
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
            QuantitySlip = new Slip7731900(this);
            QuantityEfficiency = new Eta7731900(this, false);
            CreateConfigurations(QuantityMaskWithoutAlpha);

            mode = MtsMotorTestMode.AutomaticRpm;
            rampType = MtsMotorTestRampType.RampDown;
            rpmStart = 0;
            rpmStop = 0;
            torqueStart = 0;
            torqueStop = 3;
            rampTime = 25;
            stepTime = 3;
        }
        #endregion

        #region Load/Save
        /// <summary>
        /// Called per XML attribute after the base class has had its turn, and unknown names are
        /// ignored. Enum values are cast from integers without a range check. Nothing is sent to
        /// the device until InitInputRange.
        /// </summary>
        internal override void ReadAttribute(XmlReader xml)
        {
            base.ReadAttribute(xml);
            switch (xml.Name)
            {
                case "mode": mode = (MtsMotorTestMode)xml.ReadContentAsInt(); break;
                case "ramptype": rampType = (MtsMotorTestRampType)xml.ReadContentAsInt(); break;
                case "inputsource": inputSource = xml.ReadContentAsInt(); break;
                case "rpm": rpm = xml.ReadContentAsDouble(); break;
                case "rpmstart": rpmStart = xml.ReadContentAsDouble(); break;
                case "rpmstop": rpmStop = xml.ReadContentAsDouble(); break;
                case "torque": torque = xml.ReadContentAsDouble(); break;
                case "torquestart": torqueStart = xml.ReadContentAsDouble(); break;
                case "torquestop": torqueStop = xml.ReadContentAsDouble(); break;
                case "startcon": startCondition = (MtsMotorTestCondition)xml.ReadContentAsInt(); break;
                case "stopcon": stopCondition = (MtsMotorTestCondition)xml.ReadContentAsInt(); break;
                case "currentstart": currentStart = xml.ReadContentAsDouble(); break;
                case "currentstop": currentStop = xml.ReadContentAsDouble(); break;
                case "ramptime": rampTime = xml.ReadContentAsDouble(); break;
                case "steptime": stepTime = xml.ReadContentAsDouble(); break;
                case "switchoutput": switchOutput = (MtsSwitchOutputMode)xml.ReadContentAsInt(); break;
                case "switchoutputrpm": switchOutputRpm = xml.ReadContentAsDouble(); break;
                case "switchoutputcurrent": switchOutputCurrent = xml.ReadContentAsDouble(); break;
                case "generatorallowed": generatorAllowed = xml.ReadContentAsBoolean(); break;
            }
        }

        /// <summary>
        /// Attribute names must match ReadAttribute. Enums are written as their integer values and
        /// numbers via XmlConvert, so saved values do not depend on culture.
        /// </summary>
        internal override void WriteAttributes(XmlWriter xml)
        {
            base.WriteAttributes(xml);
            xml.WriteAttributeString("mode", XmlConvert.ToString((int)mode));
            xml.WriteAttributeString("ramptype", XmlConvert.ToString((int)rampType));
            xml.WriteAttributeString("inputsource", XmlConvert.ToString(inputSource));
            xml.WriteAttributeString("rpm", XmlConvert.ToString(rpm));
            xml.WriteAttributeString("rpmstart", XmlConvert.ToString(rpmStart));
            xml.WriteAttributeString("rpmstop", XmlConvert.ToString(rpmStop));
            xml.WriteAttributeString("torque", XmlConvert.ToString(torque));
            xml.WriteAttributeString("torquestart", XmlConvert.ToString(torqueStart));
            xml.WriteAttributeString("torquestop", XmlConvert.ToString(torqueStop));
            xml.WriteAttributeString("startcon", XmlConvert.ToString((int)startCondition));
            xml.WriteAttributeString("stopcon", XmlConvert.ToString((int)stopCondition));
            xml.WriteAttributeString("currentstart", XmlConvert.ToString(currentStart));
            xml.WriteAttributeString("currentstop", XmlConvert.ToString(currentStop));
            xml.WriteAttributeString("ramptime", XmlConvert.ToString(rampTime));
            xml.WriteAttributeString("steptime", XmlConvert.ToString(stepTime));
            xml.WriteAttributeString("switchoutput", XmlConvert.ToString((int)switchOutput));
            xml.WriteAttributeString("switchoutputrpm", XmlConvert.ToString(switchOutputRpm));
            xml.WriteAttributeString("switchoutputcurrent", XmlConvert.ToString(switchOutputCurrent));
            xml.WriteAttributeString("generatorallowed", XmlConvert.ToString(generatorAllowed));
        }
        #endregion

        #region Helper
        /// <summary>
        /// Selects the motor test function, then replays the cached settings through their setters.
        /// StartCondition and StopCondition also resend the start and stop thresholds, which is why
        /// those are not set separately here. A CASSYException silently skips every setting after
        /// the failing one.
        /// </summary>
        internal override void InitInputRange()
        {
            base.InitInputRange();
            try
            {
                MachineTestCASSY.Function = MtsFunction.MotorTest;
                Mode = mode;
                InputSource = inputSource;
                Rpm = rpm;
                Torque = torque;
                StartCondition = startCondition;
                StopCondition = stopCondition;
                RampType = rampType;
                RampTime = rampTime;
                StepTime = stepTime;
                SwitchOutputMode = switchOutput;
                SwitchOutputRpm = switchOutputRpm;
                SwitchOutputCurrent = switchOutputCurrent;
                GeneratorAllowed = generatorAllowed;
            }
            catch (CASSYException) { }
        }
        #endregion

        #region NM7731900MotorTest
        /// <summary>
        /// Speed quantity that pushes the box settings when selected and follows the device's test
        /// state while measuring, exposing that state through Stopped and TimerPending.
        /// </summary>
        private class NM7731900MotorTest : NM7731900<Box7731900MotorTest>, IStoppable, ITimerPending
        {
            /// <summary>
            /// Becomes true when the device flags the last value, and stays true until the next
            /// InitOscilloscope.
            /// </summary>
            public bool Stopped { get; set; }

            /// <summary>
            /// True while the masked state is anything other than Manual, RampToStop or
            /// WaitReadout.
            /// </summary>
            public bool TimerPending { get; set; }

            public NM7731900MotorTest(Box7731900MotorTest input) : base(input)
            { }

            internal override void InitRange()
            {
                if (Selected)
                    Input.InitInputRange();
            }

            /// <summary>
            /// Clears Stopped for the new run, then starts the motor test measurement; device
            /// errors are ignored.
            /// </summary>
            internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
            {
                base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
                Stopped = false;
                try
                {
                    MachineTestCASSY.MotorTestStartMeasurement(true);
                }
                catch (CASSYException) { }
            }

            /// <summary>
            /// On each call, splits the device's motor test state into its flag bits and the state
            /// selected by Mask.
            /// </summary>
            internal override void SetMeasuredValue()
            {
                base.SetMeasuredValue();
                MtsFunctionState mtsState = MachineTestCASSY.MtsValues.MotorTestState;
                MtsFunctionState state = mtsState & MtsFunctionState.Mask;

                // The LastValue flag is checked before the switch, so the WaitReadout case below
                // sees it in the same call.
                if ((mtsState & MtsFunctionState.LastValue) != 0) Stopped = true;

                switch (state)
                {
                    case MtsFunctionState.Manual:
                    case MtsFunctionState.RampToStop:
                        TimerPending = false;
                        break;
                    // In the two automatic modes, the measurement stops only once the last value
                    // has been flagged; in any other mode it stops at the first WaitReadout. These
                    // calls are not inside a try block, so a CASSYException reaches the caller.
                    case MtsFunctionState.WaitReadout:
                        TimerPending = false;
                        if (Input.Mode == MtsMotorTestMode.AutomaticRpm || Input.Mode == MtsMotorTestMode.AutomaticTorque)
                        {
                            if (Stopped)
                                MachineTestCASSY.MotorTestStartMeasurement(false);
                        }
                        else
                            MachineTestCASSY.MotorTestStartMeasurement(false);
                        break;
                    default:
                        TimerPending = true;
                        break;
                }
            }
        }
        #endregion
    }
}
