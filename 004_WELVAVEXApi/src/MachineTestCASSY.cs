/*
 * Wraps a Machine Test CASSY as a PowerAnalyser and turns each device setting into a property that
 * reads or writes one numbered parameter. The private Get/Set helpers send a request with code
 * 0x3A and the parameter id, and writes add bit 0x80 to the id. Most configuration properties keep
 * a cache in a nullable or NaN field: the first get reads the device, later gets return the cache,
 * and sets send only when the value differs. InitializeNewHardware clears every cache so a newly
 * attached device is read again. Live readings, pendulum and test parameters and a few motor
 * set-points skip the cache and contact the device on every access. ReadMtsValues decodes a status
 * block fetched with code 0x3B, and the IO methods create, restore and draw the device's channels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Every uncached get and every set that is not skipped costs one request and reply through
    /// CASSYBuffer, and each helper throws CASSYException when the send fails, so property access
    /// on this class can throw.
    /// </summary>
    public class MachineTestCASSY : PowerAnalyser
    {
        /// <summary>
        /// Parameter ids, sent to the device as 16-bit values. Each group starts at a multiple of
        /// 0x100 and later members count up by one, so inserting, removing or reordering a member
        /// changes the id of every member after it in that group. Writes OR 0x80 into the id, so
        /// every id here keeps its low byte at or below 0x7F.
        /// </summary>
        private enum MtsParameter
        {
            // General
            Status = 0x00,
            Clearance = 0x01,
            TempIgbt = 0x02,
            TempPcb = 0x03,
            Function = 0x04,
            Kilowatt = 0x05,

            // Machine
            Machine = 0x0100,
            /// <summary>
            /// Counts up from Machine at 0x0100: MachineNominalRpm is 0x0101, MachinePhases 0x0105,
            /// MachinePolePairs 0x0107 and MachineExcitationDC 0x010B. MachineMotorId uses the
            /// group's base id 0x0100 itself.
            /// </summary>
            MachineNominalRpm,
            MachineNominalVoltage,
            MachineNominalCurrent,
            MachineNominalTorque,
            MachinePhases,
            MachineDC,
            MachinePolePairs,
            MachineExcitation,
            MachineSuppressRelay,
            MachineTorqueProtection,
            MachineExcitationDC,

            // Motor
            MotorTestMode = 0x0200,
            /// <summary>
            /// From MotorTestMode at 0x0200 the ids run MotorTestRampType 0x0201, MotorTestRpm
            /// 0x0202 and MotorTestInput 0x0206, up to MotorTestSwitchOutputCurrent at 0x0211.
            /// </summary>
            MotorTestRampType,
            MotorTestRpm,
            MotorTestRpmCurrent,
            MotorTestTorque,
            MotorTestTorqueCurrent,
            MotorTestInput,
            MotorTestRpmStart,
            MotorTestRpmStop,
            MotorTestTorqueStart,
            MotorTestTorqueStop,
            MotorTestCurrentStart,
            MotorTestCurrentStop,
            MotorTestRampTime,
            MotorTestStepTime,
            MotorTestSwitchOutputMode,
            MotorTestSwitchOutputRpm,
            MotorTestSwitchOutputCurrent,
            /// <summary>
            /// Pinned to low byte 0x7F so its id stays put when members are added above it. 0x7F is
            /// the highest low byte that leaves bit 0x80 free, and a write goes out as 0x027F |
            /// 0x80 = 0x02FF.
            /// </summary>
            MotorTestStartMeasurement = 0x027F,

            // Generator
            GeneratorTestRpm = 0x0300,
            /// <summary>
            /// GeneratorTestSwitchOnSynchro is 0x0301, GeneratorTestExcitationStopVoltage 0x0305
            /// and GeneratorTestToggle 0x0307.
            /// </summary>
            GeneratorTestSwitchOnSynchro,
            GeneratorTestTorque,
            GeneratorTestExcitationMode,
            GeneratorTestExcitationStartVoltage,
            GeneratorTestExcitationStopVoltage,
            GeneratorTestExcitationRampTime,
            GeneratorTestToggle,
            /// <summary>
            /// Same fixed 0x7F slot as in the motor group, so the start-measurement write goes out
            /// as 0x03FF.
            /// </summary>
            GeneratorTestStartMeasurement = 0x037F,

            // Simulation
            LoadSimulationMode = 0x0400,
            LoadSimulationType,
            LoadSimulationParam1,
            LoadSimulationParam2,
            LoadSimulationParam3,
            LoadSimulationParam4,
            LoadSimulationParam5,
            /// <summary>
            /// Fixed slot again, written as 0x04FF.
            /// </summary>
            LoadSimulationStartMeasurement = 0x047F,

            // Generator Control
            GeneratorControlFrequency = 0x0500,
            /// <summary>
            /// The setpoint properties use the bare names: GeneratorControlFrequency is 0x0500,
            /// GeneratorControlVoltage 0x0504, GeneratorControlPower 0x0508 and
            /// GeneratorControlReactivePower 0x050A.
            /// </summary>
            GeneratorControlFreqKp,
            GeneratorControlFreqTn,
            GeneratorControlFreqDroop,
            GeneratorControlVoltage,
            GeneratorControlVoltageKp,
            GeneratorControlVoltageTn,
            GeneratorControlVoltageDroop,
            GeneratorControlPower,
            GeneratorControlSwitchOnSynchro,
            GeneratorControlReactivePower,
            GeneratorControlReactivePowerKp,
            GeneratorControlReactivePowerTn,
            GeneratorControlReactivePowerDroop,

            // Mechanics
            MechanicMode = 0x0600,
            /// <summary>
            /// MechanicNumMeasurements is 0x0601, MechanicStepTime 0x0604 and MechanicRampTime
            /// 0x0607. These back the properties MechanicStaticNumMeasurements,
            /// MechanicStaticStepTime and MechanicDynamicRampTime.
            /// </summary>
            MechanicNumMeasurements,
            MechanicStaticRpmStart,
            MechanicStaticRpmStop,
            MechanicStepTime,
            MechanicDynamicRpmStart,
            MechanicDynamicRpmStop,
            MechanicRampTime,
            MechanicStartMeasurement = 0x067F,

            // Operational data
            MotorSpeed = 0x0700,
            /// <summary>
            /// From here most measured quantities take a whole 0x100 block and use only its base
            /// id, so MotorSpeed, MotorTorque and AngularAcceleration sit at 0x0700, 0x0800 and
            /// 0x0900.
            /// </summary>
            MotorTorque = 0x0800,
            AngularAcceleration = 0x0900,

            PendulumVoltage = 0x0A00,
            PendulumCurrent = 0x0B00,
            /// <summary>
            /// Counts up from PendulumCurrent at 0x0B00: PendulumCurrentNominal is 0x0B01,
            /// PendulumPolePairs 0x0B05, PendulumStatorResistance 0x0B07 and
            /// PendulumTorqueCorrectionNegative 0x0B15, the last member of the block.
            /// </summary>
            PendulumCurrentNominal,
            PendulumCurrentLimit,
            PendulumMagnetisingCurrent,
            PendulumRpmNominal,
            PendulumPolePairs,
            PendulumSlipCompensationFactor,
            PendulumStatorResistance,
            PendulumLoadCompensationFactor,
            PendulumSlipFrequencyMax,
            PendulumSlipFrequencyMin,
            PendulumRpmK_p,
            PendulumRpmT_N,
            PendulumOvercurrentK_p,
            PendulumOvercurrentT_N,
            PendulumTorqueK_p,
            PendulumTorqueT_N,
            PendulumFactorUf,
            PendulumVoltageStart,
            PendulumVoltageNominal,
            PendulumTorqueCorrectionPositive,
            PendulumTorqueCorrectionNegative,

            /// <summary>
            /// Back on a block boundary, so PendulumSlipFrequency stays at 0x0C00 however long the
            /// 0x0B00 run grows, as long as that run stays under 0x80 members.
            /// </summary>
            PendulumSlipFrequency = 0x0C00,

            Dac = 0x0D00,
            AnalogIn = 0x0E00,
            DigitalIn = 0x0F00,

            // Testing
            Test = 0x1000,
            /// <summary>
            /// Test ids count up from 0x1000: TestIZk is 0x1004, TestFanPwm 0x1009, TestTorqueMin
            /// 0x100A, TestTorqueMax 0x100B, TestChopBit 0x100C, TestDrvStopBit 0x100D and
            /// TestTachoCount 0x100F.
            /// </summary>
            TestMuxedIn,
            TestFcioStatus,
            TestTempDut,
            TestIZk,
            TestUZk,
            TestIU,
            TestIW,
            TestIIgbt,
            TestFanPwm,
            TestTorqueMin,
            TestTorqueMax,
            TestChopBit,
            TestDrvStopBit,
            TestButtonMask,
            TestTachoCount,

            /// <summary>
            /// Numbering jumps from the 0x1000 block to 0x1400. MachineVoltageInvert is 0x1401,
            /// MachineVoltageFilter 0x1402 and MachineVoltageDelta 0x1403.
            /// </summary>
            MachineVoltage = 0x1400,
            MachineVoltageInvert,
            MachineVoltageFilter,
            MachineVoltageDelta,

            /// <summary>
            /// Mirrors the voltage group, so MachineCurrentInvert is 0x1501.
            /// </summary>
            MachineCurrent = 0x1500,
            MachineCurrentInvert,
            MachineCurrentFilter,
            MachineCurrentDelta,

            /// <summary>
            /// The remaining quantities take one base id per block, up to ExcitationPower at
            /// 0x1B00. That is the largest id here, and even with 0x80 added it fits the 16-bit id
            /// the helpers send.
            /// </summary>
            MachinePower = 0x1600,
            MachinePhi = 0x1700,
            GridFrequency = 0x1800,
            ExcitationVoltage = 0x1900,
            ExcitationCurrent = 0x1A00,
            ExcitationPower = 0x1B00,
        }

        /// <summary>
        /// Holds the snapshot that each ReadMtsValues call replaces. The MtsValues property only
        /// returns this field and never contacts the device, so the value is as old as the last
        /// read.
        /// </summary>
        private MtsValues mtsValues;

        /// <summary>
        /// Caches for integer, boolean and enum parameters. Null means the value has not been read
        /// since the last InitializeNewHardware, so ReadIfNull fetches it from the device.
        /// WriteIfChanged treats null as different from any value and always sends.
        /// </summary>
        private bool? kilowatt;
        private bool? machineTorqueProtection;
        private bool? machineDC;
        private bool? machineExcitation;
        private bool? machineExcitationDC;
        private int? machineMotorId;
        private int? machinePhases;
        private int? machinePolePairs;
        /// <summary>
        /// Double caches use NaN as the unread marker in the same way. NaN compares unequal to
        /// every value, so the first set of each always reaches the device.
        /// </summary>
        private double machineNominalRpm = double.NaN;
        private double machineNominalVoltage = double.NaN;
        private double machineNominalCurrent = double.NaN;
        private double machineNominalTorque = double.NaN;
        private MtsMotorTestMode? motorTestMode;
        private MtsMotorTestRampType? motorTestRampType;
        private bool? motorTestAnalogInput;
        private double motorTestRpm = double.NaN;
        private double motorTestRpmStart = double.NaN;
        private double motorTestRpmStop = double.NaN;
        private double motorTestTorque = double.NaN;
        private double motorTestTorqueStart = double.NaN;
        private double motorTestTorqueStop = double.NaN;
        private double motorTestCurrentStart = double.NaN;
        private double motorTestCurrentStop = double.NaN;
        private double motorTestRampTime = double.NaN;
        private double motorTestStepTime = double.NaN;
        private MtsSwitchOutputMode? motorTestSwitchOutputMode;
        private double motorTestSwitchOutputRpm = double.NaN;
        private double motorTestSwitchOutputCurrent = double.NaN;
        private double generatorTestRpm = double.NaN;
        private double generatorTestTorque = double.NaN;
        private double generatorTestExcitationStartVoltage = double.NaN;
        private double generatorTestExcitationEndVoltage = double.NaN;
        private double generatorTestExcitationRampTime = double.NaN;
        private MtsGeneratorTestExcitation? generatorTestExcitation;
        private bool? generatorTestSwitchOnSynchro ;
        private bool? generatorTestToggle;
        private MtsLoadSimulationMode? loadSimulationMode;
        private MtsLoadSimulationType? loadSimulationType;
        private double loadSimulationParam1 = double.NaN;
        private double loadSimulationParam2 = double.NaN;
        private double loadSimulationParam3 = double.NaN;
        private double loadSimulationParam4 = double.NaN;
        private double loadSimulationParam5 = double.NaN;
        private double generatorControlFrequencySetpoint = double.NaN;
        private double generatorControlFrequencyKp = double.NaN;
        private double generatorControlFrequencyTn = double.NaN;
        private double generatorControlFrequencyDroop = double.NaN;
        private double generatorControlVoltageSetpoint = double.NaN;
        private double generatorControlVoltageKp = double.NaN;
        private double generatorControlVoltageTn = double.NaN;
        private double generatorControlVoltageDroop = double.NaN;
        private double generatorControlPowerSetpoint = double.NaN;
        private double generatorControlReactivePowerSetpoint = double.NaN;
        private double generatorControlReactivePowerKp = double.NaN;
        private double generatorControlReactivePowerTn = double.NaN;
        private double generatorControlReactivePowerDroop = double.NaN;
        private bool? generatorControlSwitchOnSynchro;
        private MtsMechanicMode? mechanicMode;
        private int? mechanicNumMeasurements;
        private double mechanicStaticRpmStart = double.NaN;
        private double mechanicStaticRpmStop = double.NaN;
        private double mechanicStaticStepTime = double.NaN;
        private double mechanicDynamicRpmStart = double.NaN;
        private double mechanicDynamicRpmStop = double.NaN;
        private double mechanicDynamicRampTime = double.NaN;
        private bool? machineVoltageFilter;
        private bool? machineVoltageInvert;
        private double machineVoltageDelta = double.NaN;
        private bool? machineCurrentInvert;

        /// <summary>
        /// Type of the CASSY.
        /// </summary>
        [Browsable(false)]
        public override string Text => Properties.Resources.DeviceMachineTestCASSY;

        /// <summary>
        /// Type of the CASSY
        /// </summary>
        [Browsable(false)]
        public override CASSYTypes CASSYClassType => CASSYTypes.MachineTest;

        /// <summary>
        /// Values (measurement data, test duration, timestamps, ...)
        /// </summary>
        public MtsValues MtsValues
        {
            // Returns the last snapshot from ReadMtsValues with no device traffic. Call
            // ReadMtsValues first to refresh it.
            get { return mtsValues; }
        }

        public MtsClearance Clearance
        {
            // Not cached, so every get sends a request. The raw 32-bit value is cast straight into
            // MtsClearance, and a C# enum cast accepts numbers that name no member.
            get { return (MtsClearance)GetMtsParameter(MtsParameter.Clearance); }
        }

        /// <summary>
        /// Independent simultaneous usage of the functions.
        /// </summary>
        public MtsFunction Function
        {
            // Read and written on every access with no cache. The setter sends the enum's integer
            // value as the 32-bit payload.
            get { return (MtsFunction)GetMtsParameter(MtsParameter.Function); }
            set { SetMtsParameter(MtsParameter.Function, (int)value); }
        }

        /// <summary>
        /// Power unit: Kilowatt (true) or Horsepower (false). 
        /// For creation of export files, not part of resulting test data set.
        /// </summary>
        public bool Kilowatt
        {
            // Read once and then served from the cache. With no setter, the cached value changes
            // only after InitializeNewHardware clears it. Any nonzero raw value converts to true.
            get { return ReadIfNull(MtsParameter.Kilowatt, ref kilowatt); }
        }

        public bool MachineTorqueProtection
        {
            // The getter and setter share the machineTorqueProtection cache, so a set followed by
            // a get returns the set value without reading the device. True is sent as 1 and false
            // as 0.
            get { return ReadIfNull(MtsParameter.MachineTorqueProtection, ref machineTorqueProtection); }
            set { WriteIfChanged(MtsParameter.MachineTorqueProtection, value, ref machineTorqueProtection); }
        }

        /// <summary>
        /// The type of the machine under test.
        /// </summary>
        public int MachineMotorId
        {
            // Uses the group's base id 0x0100 instead of a member of its own.
            get { return ReadIfNull(MtsParameter.Machine, ref machineMotorId); }
            set
            {
                // Same logic as WriteIfChanged for an int. The write is sent when nothing is
                // cached or the value differs, and the cache is updated afterwards. If
                // SetMtsParameter throws, the cache keeps the old value. Example: with 3 cached,
                // setting 3 sends nothing, while setting 5 sends 5 and then caches 5.
                if (!machineMotorId.HasValue || (value != machineMotorId.Value))
                {
                    SetMtsParameter(MtsParameter.Machine, value);
                    machineMotorId = value;
                }
            }
        }

        /// <summary>
        /// NN(N. DREH.) 
        /// [0 : 12000]rpm
        /// Nominal rotational speed of the machine under test. For creation of machine data record, 
        /// not part of resulting test data set.
        /// </summary>
        public double MachineNominalRpm
        {
            // The first get fetches a 32-bit float and caches it as a double. A set sends the
            // value narrowed to float but caches the full double, so after setting 1500.3 the
            // getter returns 1500.3 while the device holds the nearest float.
            get { return ReadIfNaN(MtsParameter.MachineNominalRpm, ref machineNominalRpm); }
            set { WriteIfChanged(MtsParameter.MachineNominalRpm, value, ref machineNominalRpm); }
        }

        /// <summary>
        /// NN(N. SP.) 
        /// [0 : 1000]V
        /// Nominal voltage of the machine under test. For creation of machine data record, 
        /// not part of resulting test data set.
        /// </summary>
        public double MachineNominalVoltage
        {
            get { return ReadIfNaN(MtsParameter.MachineNominalVoltage, ref machineNominalVoltage); }
            set { WriteIfChanged(MtsParameter.MachineNominalVoltage, value, ref machineNominalVoltage); }
        }

        /// <summary>
        /// NN(N. STR.) 
        /// [-30 : 120]A
        /// Nominal current of the machine under test. For creation of machine data record, 
        /// not part of resulting test data set.
        /// </summary>
        public double MachineNominalCurrent
        {
            get { return ReadIfNaN(MtsParameter.MachineNominalCurrent, ref machineNominalCurrent); }
            set { WriteIfChanged(MtsParameter.MachineNominalCurrent, value, ref machineNominalCurrent); }
        }

        /// <summary>
        /// NN(N. DREHM.) 
        /// [0 : 1000]Nm
        /// Nominal torque of the machine under test. For creation of machine data record, 
        /// not part of resulting test data set.
        /// </summary>
        public double MachineNominalTorque
        {
            get { return ReadIfNaN(MtsParameter.MachineNominalTorque, ref machineNominalTorque); }
            set { WriteIfChanged(MtsParameter.MachineNominalTorque, value, ref machineNominalTorque); }
        }

        /// <summary>
        /// MOTORPHASE 
        /// 1 = single phase machine
        /// 3 = three phase machine
        /// Phases of the machine under test. 
        /// </summary>
        public int MachinePhases
        {
            // No range check is made here, so any int reaches the device as its 32-bit payload. A
            // value equal to the cache is not sent again.
            get { return ReadIfNull(MtsParameter.MachinePhases, ref machinePhases); }
            set
            {
                // Write first, then cache, and skipped when the cached value already matches.
                if (!machinePhases.HasValue || (value != machinePhases.Value))
                {
                    SetMtsParameter(MtsParameter.MachinePhases, value);
                    machinePhases = value;
                }
            }
        }

        /// <summary>
        /// M 
        /// AC/DC = Electrical machine is operated with alternating current/Electrical machine is operated with direct current
        /// Excitation of the machine under test. 
        /// </summary>
        public bool MachineDC
        {
            // Cached like the other flags. A raw 0 reads as false and any other value as true.
            get { return ReadIfNull(MtsParameter.MachineDC, ref machineDC); }
            set { WriteIfChanged(MtsParameter.MachineDC, value, ref machineDC); }
        }

        /// <summary>
        /// PS 
        /// [16, 8]
        /// Number of pole pairs of the machine under test. 
        /// </summary>
        public int MachinePolePairs
        {
            // Cached under the machine id 0x0107. PendulumPolePairs is a separate, uncached
            // parameter at 0x0B05, so setting one does not update what the other returns.
            get { return ReadIfNull(MtsParameter.MachinePolePairs, ref machinePolePairs); }
            set
            {
                if (!machinePolePairs.HasValue || (value != machinePolePairs.Value))
                {
                    SetMtsParameter(MtsParameter.MachinePolePairs, value);
                    machinePolePairs = value;
                }
            }
        }

        /// <summary>
        /// CONNECT 
        /// true = Separate excitation
        /// false = Shunt connection
        /// </summary>
        public bool MachineExcitation
        {
            get { return ReadIfNull(MtsParameter.MachineExcitation, ref machineExcitation); }
            set { WriteIfChanged(MtsParameter.MachineExcitation, value, ref machineExcitation); }
        }

        /// <summary>
        /// PU 
        /// AC/DC = Machine under test is operated with AC excitation/DC excitation
        /// </summary>
        public bool MachineExcitationDC
        {
            get { return ReadIfNull(MtsParameter.MachineExcitationDC, ref machineExcitationDC); }
            set { WriteIfChanged(MtsParameter.MachineExcitationDC, value, ref machineExcitationDC); }
        }

        /// <summary>
        /// Source of an analog input.
        /// </summary>
        public MtsMotorTestMode MotorTestMode
        {
            // Enum-typed cache. ReadIfNull unboxes the raw int straight into MtsMotorTestMode, and
            // WriteIfChanged converts the member back to int before sending it through the integer
            // path.
            get { return ReadIfNull(MtsParameter.MotorTestMode, ref motorTestMode); }
            set { WriteIfChanged(MtsParameter.MotorTestMode, value, ref motorTestMode); }
        }

        /// <summary>
        /// Type of test run.
        /// </summary>
        public MtsMotorTestRampType MotorTestRampType
        {
            get { return ReadIfNull(MtsParameter.MotorTestRampType, ref motorTestRampType); }
            set { WriteIfChanged(MtsParameter.MotorTestRampType, value, ref motorTestRampType); }
        }

        /// <summary>
        /// Test in analog mode (at 16, 13 or 10 bits).
        /// </summary>
        public bool MotorTestAnalogInput
        {
            // Backed by the MotorTestInput id 0x0206. True is sent as 1 and false as 0.
            get { return ReadIfNull(MtsParameter.MotorTestInput, ref motorTestAnalogInput); }
            set { WriteIfChanged(MtsParameter.MotorTestInput, value, ref motorTestAnalogInput); }
        }

        /// <summary>
        /// Set-point for motor test speed (the motor's speed, not of the rotating field).
        /// </summary>
        public double MotorTestRpm
        {
            // Skips the cache: each get sends a read and each set sends a write, even when the
            // value has not changed. The value is narrowed to float before sending.
            get { return GetMtsParameterAsFloat(MtsParameter.MotorTestRpm); }
            set { SetMtsParameterAsFloat(MtsParameter.MotorTestRpm, (float)value); }
        }

        /// <summary>
        /// The motor's speed, not of the rotating field.
        /// </summary>
        public double MotorTestRpmCurrent
        {
            // Read-only live value, fetched at every access.
            get { return GetMtsParameterAsFloat(MtsParameter.MotorTestRpmCurrent); }
        }

        /// <summary>
        /// Set-point for start speed for motor test.
        /// </summary>
        public double MotorTestRpmStart
        {
            // Uncached like MotorTestRpm, so a get returns the device's current float and not the
            // last value set.
            get { return GetMtsParameterAsFloat(MtsParameter.MotorTestRpmStart); }
            set { SetMtsParameterAsFloat(MtsParameter.MotorTestRpmStart, (float)value); }
        }

        /// <summary>
        /// Set-point for stop speed for motor test.
        /// </summary>
        public double MotorTestRpmStop
        {
            get { return GetMtsParameterAsFloat(MtsParameter.MotorTestRpmStop); }
            set { SetMtsParameterAsFloat(MtsParameter.MotorTestRpmStop, (float)value); }
        }

        /// <summary>
        /// Set-point of motor test torque. Value in Nm.
        /// </summary>
        public double MotorTestTorque
        {
            get { return GetMtsParameterAsFloat(MtsParameter.MotorTestTorque); }
            set { SetMtsParameterAsFloat(MtsParameter.MotorTestTorque, (float)value); }
        }

        /// <summary>
        /// Torque in Nm of the motor.
        /// </summary>
        public double MotorTestTorqueStart
        {
            // Cached again from here on. MotorTestTorqueStart through MotorTestSwitchOutputCurrent
            // touch the device only on the first get after a reset, or on a set that changes the
            // value.
            get { return ReadIfNaN(MtsParameter.MotorTestTorqueStart, ref motorTestTorqueStart); }
            set { WriteIfChanged(MtsParameter.MotorTestTorqueStart, value, ref motorTestTorqueStart); }
        }

        /// <summary>
        /// Torque in Nm of the motor.
        /// </summary>
        public double MotorTestTorqueStop
        {
            get { return ReadIfNaN(MtsParameter.MotorTestTorqueStop, ref motorTestTorqueStop); }
            set { WriteIfChanged(MtsParameter.MotorTestTorqueStop, value, ref motorTestTorqueStop); }
        }

        /// <summary>
        /// Starting current for DC shuntwound motor.
        /// </summary>
        public double MotorTestCurrentStart
        {
            get { return ReadIfNaN(MtsParameter.MotorTestCurrentStart, ref motorTestCurrentStart); }
            set { WriteIfChanged(MtsParameter.MotorTestCurrentStart, value, ref motorTestCurrentStart); }
        }

        /// <summary>
        /// Ending current for DC shuntwound motor.
        /// </summary>
        public double MotorTestCurrentStop
        {
            get { return ReadIfNaN(MtsParameter.MotorTestCurrentStop, ref motorTestCurrentStop); }
            set { WriteIfChanged(MtsParameter.MotorTestCurrentStop, value, ref motorTestCurrentStop); }
        }

        /// <summary>
        /// Time of letting in [s].
        /// </summary>
        public double MotorTestRampTime
        {
            get { return ReadIfNaN(MtsParameter.MotorTestRampTime, ref motorTestRampTime); }
            set { WriteIfChanged(MtsParameter.MotorTestRampTime, value, ref motorTestRampTime); }
        }

        /// <summary>
        /// Time for each set-point step in [s].
        /// </summary>
        public double MotorTestStepTime
        {
            get { return ReadIfNaN(MtsParameter.MotorTestStepTime, ref motorTestStepTime); }
            set { WriteIfChanged(MtsParameter.MotorTestStepTime, value, ref motorTestStepTime); }
        }

        /// <summary>
        /// Output signal of test.
        /// </summary>
        public MtsSwitchOutputMode MotorTestSwitchOutputMode
        {
            // Enum cache as for MotorTestMode, sent as the member's integer value.
            get { return ReadIfNull(MtsParameter.MotorTestSwitchOutputMode, ref motorTestSwitchOutputMode); }
            set { WriteIfChanged(MtsParameter.MotorTestSwitchOutputMode, value, ref motorTestSwitchOutputMode); }
        }

        /// <summary>
        /// Speed, when the motor switches.
        /// </summary>
        public double MotorTestSwitchOutputRpm
        {
            get { return ReadIfNaN(MtsParameter.MotorTestSwitchOutputRpm, ref motorTestSwitchOutputRpm); }
            set { WriteIfChanged(MtsParameter.MotorTestSwitchOutputRpm, value, ref motorTestSwitchOutputRpm); }
        }

        /// <summary>
        /// Current-limit, when the motor switches.
        /// </summary>
        public double MotorTestSwitchOutputCurrent
        {
            get { return ReadIfNaN(MtsParameter.MotorTestSwitchOutputCurrent, ref motorTestSwitchOutputCurrent); }
            set { WriteIfChanged(MtsParameter.MotorTestSwitchOutputCurrent, value, ref motorTestSwitchOutputCurrent); }
        }

        /// <summary>
        /// Manual torque measurement. Because the Machine Testsystem accumulates measured values, the cassy software have 
        /// to write 0 to start the measurement.
        /// </summary>
        /// <param name="value">Start (1) / stop (0) measurement.</param>
        public void MotorTestStartMeasurement(bool value)
        {
            // Not cached and not compared: each call sends its value, so calling it twice with
            // true writes 1 twice. The write id is 0x02FF.
            SetMtsParameter(MtsParameter.MotorTestStartMeasurement, value ? 1 : 0);
        }


        /// <summary>
        /// Rated rpm of the motor.
        /// </summary>
        public double GeneratorTestRpm
        {
            // Cached double. The getter returns the last value read or set, not a fresh device
            // reading, until InitializeNewHardware runs.
            get { return ReadIfNaN(MtsParameter.GeneratorTestRpm, ref generatorTestRpm); }
            set { WriteIfChanged(MtsParameter.GeneratorTestRpm, value, ref generatorTestRpm); }
        }

        /// <summary>
        /// Switch the machine under test to the grid with synchronous grid inverter.
        /// </summary>
        public bool GeneratorTestSwitchOnSynchro
        {
            // Cached flag at 0x0301. Only a value that differs from the cache is sent.
            get { return ReadIfNull(MtsParameter.GeneratorTestSwitchOnSynchro, ref generatorTestSwitchOnSynchro); }
            set { WriteIfChanged(MtsParameter.GeneratorTestSwitchOnSynchro, value, ref generatorTestSwitchOnSynchro); }
        }

        /// <summary>
        /// Driving torque.
        /// </summary>
        public double GeneratorTestTorque
        {
            get { return ReadIfNaN(MtsParameter.GeneratorTestTorque, ref generatorTestTorque); }
            set { WriteIfChanged(MtsParameter.GeneratorTestTorque, value, ref generatorTestTorque); }
        }

        /// <summary>
        /// Mode of testing the machine.
        /// </summary>
        public MtsGeneratorTestExcitation GeneratorTestExcitationMode
        {
            // Cached in the generatorTestExcitation field under id 0x0303.
            get { return ReadIfNull(MtsParameter.GeneratorTestExcitationMode, ref generatorTestExcitation); }
            set { WriteIfChanged(MtsParameter.GeneratorTestExcitationMode, value, ref generatorTestExcitation); }
        }

        public double GeneratorTestExcitationStartVoltage
        {
            get { return ReadIfNaN(MtsParameter.GeneratorTestExcitationStartVoltage, ref generatorTestExcitationStartVoltage); }
            set { WriteIfChanged(MtsParameter.GeneratorTestExcitationStartVoltage, value, ref generatorTestExcitationStartVoltage); }
        }

        public double GeneratorTestExcitationEndVoltage
        {
            // The property and field say End while the id is GeneratorTestExcitationStopVoltage at
            // 0x0305. It is read and written as a float.
            get { return ReadIfNaN(MtsParameter.GeneratorTestExcitationStopVoltage, ref generatorTestExcitationEndVoltage); }
            set { WriteIfChanged(MtsParameter.GeneratorTestExcitationStopVoltage, value, ref generatorTestExcitationEndVoltage); }
        }

        /// <summary>
        /// Time of burden change [s].
        /// </summary>
        public double GeneratorTestExcitationRampTime
        {
            get { return ReadIfNaN(MtsParameter.GeneratorTestExcitationRampTime, ref generatorTestExcitationRampTime); }
            set { WriteIfChanged(MtsParameter.GeneratorTestExcitationRampTime, value, ref generatorTestExcitationRampTime); }
        }

        /// <summary>
        /// Toggle the excitation off and on during the test.
        /// </summary>
        public bool GeneratorTestToggle
        {
            // Cached flag at 0x0307, sent as 1 or 0 only when it differs from the cache.
            get { return ReadIfNull(MtsParameter.GeneratorTestToggle, ref generatorTestToggle); }
            set { WriteIfChanged(MtsParameter.GeneratorTestToggle, value, ref generatorTestToggle); }
        }

        /// <summary>
        /// Manual torque measurement. Because the Machine Testsystem accumulates measured values, the cassy software have 
        /// to write 0 to start the measurement.
        /// </summary>
        /// <param name="start">Start (1) / stop (0) measurement.</param>
        public void GeneratorTestStartMeasurement(bool start)
        {
            // Sends 1 or 0 to id 0x03FF on every call, like MotorTestStartMeasurement.
            SetMtsParameter(MtsParameter.GeneratorTestStartMeasurement, start ? 1 : 0);
        }


        /// <summary>
        /// Operating mode of loading the machine.
        /// </summary>
        public MtsLoadSimulationMode LoadSimulationMode
        {
            // Both load simulation enums are cached and converted to int on write, as
            // MotorTestMode is.
            get { return ReadIfNull(MtsParameter.LoadSimulationMode, ref loadSimulationMode); }
            set { WriteIfChanged(MtsParameter.LoadSimulationMode, value, ref loadSimulationMode); }
        }

        /// <summary>
        /// Sequence of letting in the set values for dynamic tests.
        /// </summary>
        public MtsLoadSimulationType LoadSimulationType
        {
            get { return ReadIfNull(MtsParameter.LoadSimulationType, ref loadSimulationType); }
            set { WriteIfChanged(MtsParameter.LoadSimulationType, value, ref loadSimulationType); }
        }

        /// <summary>
        /// Mean current for a polygon of the three phase burden relative to the nominal current.
        /// </summary>
        public double LoadSimulationParam1
        {
            // Param1 to Param5 map to the consecutive ids 0x0402 to 0x0406, and each keeps its own
            // NaN cache.
            get { return ReadIfNaN(MtsParameter.LoadSimulationParam1, ref loadSimulationParam1); }
            set { WriteIfChanged(MtsParameter.LoadSimulationParam1, value, ref loadSimulationParam1); }
        }

        /// <summary>
        /// Phase shift of the three phase burden in degree.
        /// </summary>
        public double LoadSimulationParam2
        {
            get { return ReadIfNaN(MtsParameter.LoadSimulationParam2, ref loadSimulationParam2); }
            set { WriteIfChanged(MtsParameter.LoadSimulationParam2, value, ref loadSimulationParam2); }
        }

        /// <summary>
        /// Frequency of the three phase burden in Hz.
        /// </summary>
        public double LoadSimulationParam3
        {
            get { return ReadIfNaN(MtsParameter.LoadSimulationParam3, ref loadSimulationParam3); }
            set { WriteIfChanged(MtsParameter.LoadSimulationParam3, value, ref loadSimulationParam3); }
        }

        /// <summary>
        /// Additional current in the stator of the electrical machine relative to the 
        /// nominal current.
        /// </summary>
        public double LoadSimulationParam4
        {
            get { return ReadIfNaN(MtsParameter.LoadSimulationParam4, ref loadSimulationParam4); }
            set { WriteIfChanged(MtsParameter.LoadSimulationParam4, value, ref loadSimulationParam4); }
        }

        /// <summary>
        /// Phase shift of the current in the stator of the electrical machine relative to 
        /// the rotor.
        /// </summary>
        public double LoadSimulationParam5
        {
            get { return ReadIfNaN(MtsParameter.LoadSimulationParam5, ref loadSimulationParam5); }
            set { WriteIfChanged(MtsParameter.LoadSimulationParam5, value, ref loadSimulationParam5); }
        }

        /// <summary>
        /// Manual torque measurement. Because the Machine Testsystem accumulates measured values, the cassy software have 
        /// to write 0 to start the measurement.
        /// </summary>
        /// <param name="start">Start (1) / stop (0) measurement.</param>
        public void LoadSimulationStartMeasurement(bool start)
        {
            // Sends 1 or 0 to 0x04FF on every call, with no cache.
            SetMtsParameter(MtsParameter.LoadSimulationStartMeasurement, start ? 1 : 0);
        }


        public double GeneratorControlFrequencySetpoint
        {
            // Backed by the group's base id 0x0500. The Kp, Tn and Droop properties below use
            // 0x0501 to 0x0503.
            get { return ReadIfNaN(MtsParameter.GeneratorControlFrequency, ref generatorControlFrequencySetpoint); }
            set { WriteIfChanged(MtsParameter.GeneratorControlFrequency, value, ref generatorControlFrequencySetpoint); }
        }

        /// <summary>
        /// K_p [%/Hz].
        /// </summary>
        public double GeneratorControlFrequencyKp
        {
            get { return ReadIfNaN(MtsParameter.GeneratorControlFreqKp, ref generatorControlFrequencyKp); }
            set { WriteIfChanged(MtsParameter.GeneratorControlFreqKp, value, ref generatorControlFrequencyKp); }
        }

        /// <summary>
        /// T_N [s].
        /// </summary>
        public double GeneratorControlFrequencyTn
        {
            get { return ReadIfNaN(MtsParameter.GeneratorControlFreqTn, ref generatorControlFrequencyTn); }
            set { WriteIfChanged(MtsParameter.GeneratorControlFreqTn, value, ref generatorControlFrequencyTn); }
        }

        /// <summary>
        /// Droop [%].
        /// </summary>
        public double GeneratorControlFrequencyDroop
        {
            get { return ReadIfNaN(MtsParameter.GeneratorControlFreqDroop, ref generatorControlFrequencyDroop); }
            set { WriteIfChanged(MtsParameter.GeneratorControlFreqDroop, value, ref generatorControlFrequencyDroop); }
        }


        /// <summary>
        /// Set-point of the control.
        /// </summary>
        public double GeneratorControlVoltageSetpoint
        {
            // Uses GeneratorControlVoltage at 0x0504. Its Kp, Tn and Droop follow at 0x0505 to
            // 0x0507.
            get { return ReadIfNaN(MtsParameter.GeneratorControlVoltage, ref generatorControlVoltageSetpoint); }
            set { WriteIfChanged(MtsParameter.GeneratorControlVoltage, value, ref generatorControlVoltageSetpoint); }
        }

        /// <summary>
        /// K_p [s].
        /// </summary>
        public double GeneratorControlVoltageKp
        {
            get { return ReadIfNaN(MtsParameter.GeneratorControlVoltageKp, ref generatorControlVoltageKp); }
            set { WriteIfChanged(MtsParameter.GeneratorControlVoltageKp, value, ref generatorControlVoltageKp); }
        }

        /// <summary>
        /// T_N [s].
        /// </summary>
        public double GeneratorControlVoltageTn
        {
            get { return ReadIfNaN(MtsParameter.GeneratorControlVoltageTn, ref generatorControlVoltageTn); }
            set { WriteIfChanged(MtsParameter.GeneratorControlVoltageTn, value, ref generatorControlVoltageTn); }
        }

        /// <summary>
        /// Droop [%].
        /// </summary>
        public double GeneratorControlVoltageDroop
        {
            get { return ReadIfNaN(MtsParameter.GeneratorControlVoltageDroop, ref generatorControlVoltageDroop); }
            set { WriteIfChanged(MtsParameter.GeneratorControlVoltageDroop, value, ref generatorControlVoltageDroop); }
        }

        public double GeneratorControlPowerSetpoint
        {
            // Power setpoint at 0x0508, cached as a double.
            get { return ReadIfNaN(MtsParameter.GeneratorControlPower, ref generatorControlPowerSetpoint); }
            set { WriteIfChanged(MtsParameter.GeneratorControlPower, value, ref generatorControlPowerSetpoint); }
        }

        public bool GeneratorControlSwitchOnSynchro
        {
            // A separate flag from GeneratorTestSwitchOnSynchro, with id 0x0509 and its own cache
            // field, so setting one does not change what the other returns.
            get { return ReadIfNull(MtsParameter.GeneratorControlSwitchOnSynchro, ref generatorControlSwitchOnSynchro); }
            set { WriteIfChanged(MtsParameter.GeneratorControlSwitchOnSynchro, value, ref generatorControlSwitchOnSynchro); }
        }

        public double GeneratorControlReactivePowerSetpoint
        {
            // The reactive power setpoint and its Kp, Tn and Droop use the ids 0x050A to 0x050D,
            // and each is cached on its own.
            get { return ReadIfNaN(MtsParameter.GeneratorControlReactivePower, ref generatorControlReactivePowerSetpoint); }
            set { WriteIfChanged(MtsParameter.GeneratorControlReactivePower, value, ref generatorControlReactivePowerSetpoint); }
        }

        public double GeneratorControlReactivePowerKp
        {
            get { return ReadIfNaN(MtsParameter.GeneratorControlReactivePowerKp, ref generatorControlReactivePowerKp); }
            set { WriteIfChanged(MtsParameter.GeneratorControlReactivePowerKp, value, ref generatorControlReactivePowerKp); }
        }

        public double GeneratorControlReactivePowerTn
        {
            get { return ReadIfNaN(MtsParameter.GeneratorControlReactivePowerTn, ref generatorControlReactivePowerTn); }
            set { WriteIfChanged(MtsParameter.GeneratorControlReactivePowerTn, value, ref generatorControlReactivePowerTn); }
        }

        public double GeneratorControlReactivePowerDroop
        {
            get { return ReadIfNaN(MtsParameter.GeneratorControlReactivePowerDroop, ref generatorControlReactivePowerDroop); }
            set { WriteIfChanged(MtsParameter.GeneratorControlReactivePowerDroop, value, ref generatorControlReactivePowerDroop); }
        }


        /// <summary>
        /// Static or dynamic measure.
        /// </summary>
        public MtsMechanicMode MechanicMode
        {
            // Cached enum under id 0x0600.
            get { return ReadIfNull(MtsParameter.MechanicMode, ref mechanicMode); }
            set { WriteIfChanged(MtsParameter.MechanicMode, value, ref mechanicMode); }
        }

        public int MechanicStaticNumMeasurements
        {
            // The name says Static but the id is the group-wide MechanicNumMeasurements at 0x0601.
            // The setter repeats the write-then-cache logic of WriteIfChanged for an int.
            get { return ReadIfNull(MtsParameter.MechanicNumMeasurements, ref mechanicNumMeasurements); }
            set 
            {
                if (!mechanicNumMeasurements.HasValue || (value != mechanicNumMeasurements.Value))
                {
                    SetMtsParameter(MtsParameter.MechanicNumMeasurements, value);
                    mechanicNumMeasurements = value;
                }
            }
        }

        /// <summary>
        /// The motor's speed, not of the rotating field [rpm].
        /// </summary>
        public double MechanicStaticRpmStart
        {
            get { return ReadIfNaN(MtsParameter.MechanicStaticRpmStart, ref mechanicStaticRpmStart); }
            set { WriteIfChanged(MtsParameter.MechanicStaticRpmStart, value, ref mechanicStaticRpmStart); }
        }

        /// <summary>
        /// The motor's speed, not of the rotating field [rpm].
        /// </summary>
        public double MechanicStaticRpmStop
        {
            get { return ReadIfNaN(MtsParameter.MechanicStaticRpmStop, ref mechanicStaticRpmStop); }
            set { WriteIfChanged(MtsParameter.MechanicStaticRpmStop, value, ref mechanicStaticRpmStop); }
        }

        /// <summary>
        /// Time for each step in the mechanical static measure mode [s].
        /// </summary>
        public double MechanicStaticStepTime
        {
            // Backed by MechanicStepTime at 0x0604.
            get { return ReadIfNaN(MtsParameter.MechanicStepTime, ref mechanicStaticStepTime); }
            set { WriteIfChanged(MtsParameter.MechanicStepTime, value, ref mechanicStaticStepTime); }
        }

        /// <summary>
        /// The motor's speed, not of the rotating field [rpm].
        /// </summary>
        public double MechanicDynamicRpmStart
        {
            get { return ReadIfNaN(MtsParameter.MechanicDynamicRpmStart, ref mechanicDynamicRpmStart); }
            set { WriteIfChanged(MtsParameter.MechanicDynamicRpmStart, value, ref mechanicDynamicRpmStart); }
        }

        /// <summary>
        /// The motor's speed, not of the rotating field [rpm].
        /// </summary>
        public double MechanicDynamicRpmStop
        {
            get { return ReadIfNaN(MtsParameter.MechanicDynamicRpmStop, ref mechanicDynamicRpmStop); }
            set { WriteIfChanged(MtsParameter.MechanicDynamicRpmStop, value, ref mechanicDynamicRpmStop); }
        }

        /// <summary>
        /// Time of letting in for the mechanical dynamic measure mode [s].
        /// </summary>
        public double MechanicDynamicRampTime
        {
            // Backed by MechanicRampTime at 0x0607.
            get { return ReadIfNaN(MtsParameter.MechanicRampTime, ref mechanicDynamicRampTime); }
            set { WriteIfChanged(MtsParameter.MechanicRampTime, value, ref mechanicDynamicRampTime); }
        }

        /// <summary>
        /// Start (1) / stop (0) measurement.
        /// </summary>
        public void MechanicStartMeasurement(bool value)
        {
            // Uncached like the other start methods. The write id is 0x06FF.
            SetMtsParameter(MtsParameter.MechanicStartMeasurement, value ? 1 : 0);
        }

        /// <summary>
        /// Switch for voltage signal filtering.
        /// </summary>
        public bool MachineVoltageFilter
        {
            // Cached flag at 0x1402. A change made on the device after the first read is not seen
            // until InitializeNewHardware clears the cache.
            get { return ReadIfNull(MtsParameter.MachineVoltageFilter, ref machineVoltageFilter); }
            set { WriteIfChanged(MtsParameter.MachineVoltageFilter, value, ref machineVoltageFilter); }
        }

        /// <summary>
        /// Voltage signal inversion.
        /// </summary>
        public bool MachineVoltageInvert
        {
            // Cached flag at 0x1401, handled the same way as the filter switch.
            get { return ReadIfNull(MtsParameter.MachineVoltageInvert, ref machineVoltageInvert); }
            set { WriteIfChanged(MtsParameter.MachineVoltageInvert, value, ref machineVoltageInvert); }
        }

        public double MachineVoltageDelta
        {
            // Cached double under 0x1403, read and written as a float.
            get { return ReadIfNaN(MtsParameter.MachineVoltageDelta, ref machineVoltageDelta); }
            set { WriteIfChanged(MtsParameter.MachineVoltageDelta, value, ref machineVoltageDelta); }
        }

        /// <summary>
        /// Current signal inversion.
        /// </summary>
        public bool MachineCurrentInvert
        {
            // Cached flag at 0x1501. It is independent of the voltage invert flag.
            get { return ReadIfNull(MtsParameter.MachineCurrentInvert, ref machineCurrentInvert); }
            set { WriteIfChanged(MtsParameter.MachineCurrentInvert, value, ref machineCurrentInvert); }
        }


        /// <summary>
        /// ACTVOLTAGE 
        /// [-300 : 300]V
        /// Current measurement voltage [V].
        /// </summary>
        public double PendulumVoltage
        {
            // Pendulum values are never cached. Each get is one device round trip, and the float
            // reply is widened to double.
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumVoltage); }
        }

        /// <summary>
        /// ACTCURRENT 
        /// [-50 : 50]A
        /// Current measurement current [A].
        /// </summary>
        public double PendulumCurrent
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumCurrent); }
        }

        /// <summary>
        /// I_N_MAX 
        /// [0 : 50]A
        /// Nominal current [A].
        /// </summary>
        public double PendulumCurrentNominal
        {
            // The setter hands the double straight to SetMtsParameterAsFloat, which narrows it to
            // float. A value read back can therefore differ in its low digits from the value set.
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumCurrentNominal); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumCurrentNominal, value); }
        }

        /// <summary>
        /// I_LIM_MAX 
        /// [0 : 50]A
        /// Current limit [A].
        /// </summary>
        public double PendulumCurrentLimit
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumCurrentLimit); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumCurrentLimit, value); }
        }

        /// <summary>
        /// I_MAG
        /// Magnetising current [A].
        /// </summary>
        public double PendulumMagnetisingCurrent
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumMagnetisingCurrent); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumMagnetisingCurrent, value); }
        }

        /// <summary>
        /// PS 
        /// [1 : 10]
        /// Number of pole pairs of the machine under test.
        /// </summary>
        public int PendulumPolePairs
        {
            // Reads the 32-bit reply and keeps only its low 16 bits, sign-extended in the default
            // unchecked context. A raw 0x00010004 gives 4 and a raw 0x0000FFFF gives -1. The
            // setter sends the full int.
            get { return (short)GetMtsParameter(MtsParameter.PendulumPolePairs); }
            set { SetMtsParameter(MtsParameter.PendulumPolePairs, value); }
        }

        /// <summary>
        /// R_STATOR 
        /// Identified ohmic stator resistance [Ohm].
        /// </summary>
        public double PendulumStatorResistance
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumStatorResistance); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumStatorResistance, value); }
        }

        /// <summary>
        /// FAKT_1RM1 
        /// [0 : 200]%
        /// Load compensation factor; default: 100%.
        /// </summary>
        public double PendulumLoadCompensationFactor
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumLoadCompensationFactor); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumLoadCompensationFactor, value); }
        }

        /// <summary>
        /// FS_MAX 
        /// [0 : 150]Hz
        /// Maximum working frequency [Hz].
        /// </summary>
        public double PendulumSlipFrequencyMax
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumSlipFrequencyMax); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumSlipFrequencyMax, value); }
        }

        /// <summary>
        /// FS_MIN 
        /// [0 : 150]Hz
        /// Minimum working frequency [Hz].
        /// </summary>
        public double PendulumSlipFrequencyMin
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumSlipFrequencyMin); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumSlipFrequencyMin, value); }
        }

        /// <summary>
        /// RPMKP
        /// [0 : 32]
        /// Rpm-controller: Proportional amplification.
        /// </summary>
        public double PendulumRpmK_p
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumRpmK_p); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumRpmK_p, value); }
        }

        /// <summary>
        /// RPMTN 
        /// [0.1 : 16]s
        /// Rpm-controller: Integration time.
        /// </summary>
        public double PendulumRpmT_N
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumRpmT_N); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumRpmT_N, value); }
        }

        /// <summary>
        /// CURRKP 
        /// [0 : 8]
        /// Current controller: Proportional amplification.
        /// </summary>
        public double PendulumOvercurrentK_p
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumOvercurrentK_p); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumOvercurrentK_p, value); }
        }

        /// <summary>
        /// CURRTN 
        /// [0.1 : 16]s
        /// Current controller: Integration time.
        /// </summary>
        public double PendulumOvercurrentT_N
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumOvercurrentT_N); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumOvercurrentT_N, value); }
        }

        /// <summary>
        /// FLUXKP
        /// [0 : 8]
        /// Flux controller: Proportional amplification.
        /// </summary>
        public double PendulumTorqueK_p
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumTorqueK_p); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumTorqueK_p, value); }
        }

        /// <summary>
        /// FLUXTN 
        /// [0.1s : 16]s
        /// Flux controller: Integration time.
        /// </summary>
        public double PendulumTorqueT_N
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumTorqueT_N); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumTorqueT_N, value); }
        }

        /// <summary>
        /// FACT_UF 
        /// [0 : 200]%
        /// U/f Faktor.
        /// </summary>
        public double PendulumFactorUf
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumFactorUf); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumFactorUf, value); }
        }

        /// <summary>
        /// U_START 
        /// [0 : 250]V
        /// Starting voltage [V].
        /// </summary>
        public double PendulumVoltageStart
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumVoltageStart); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumVoltageStart, value); }
        }

        /// <summary>
        /// U_N_MAX 
        /// [0 : 400]V
        /// Nominal voltage [V].
        /// </summary>
        public double PendulumVoltageNominal
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumVoltageNominal); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumVoltageNominal, value); }
        }

        /// <summary>
        /// M_N_POS_KORR 
        /// [0 : 2 ]
        /// Torque measuring correction positive
        /// </summary>
        public double PendulumTorqueCorrectionPositive
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumTorqueCorrectionPositive); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumTorqueCorrectionPositive, value); }
        }

        /// <summary>
        /// M_N_NEG_KORR 
        /// [-2 : 0]
        /// Torque measuring correction negative
        /// </summary>
        public double PendulumTorqueCorrectionNegative
        {
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumTorqueCorrectionNegative); }
            set { SetMtsParameterAsFloat(MtsParameter.PendulumTorqueCorrectionNegative, value); }
        }

        /// <summary>
        /// Output frequency ([Hz]).
        /// </summary>
        public double PendulumSlipFrequency
        {
            // Read-only live float at 0x0C00.
            get { return GetMtsParameterAsFloat(MtsParameter.PendulumSlipFrequency); }
        }

        /// <summary>
        /// Temperature of the IGBTs <degrees celsius>*100.
        /// </summary>
        public int TempIgbt
        {
            // Raw integer in hundredths of a degree, returned unscaled: a reply of 4250 means
            // 42.50 degrees Celsius.
            get { return GetMtsParameter(MtsParameter.TempIgbt); }
        }

        /// <summary>
        /// Temperature on the main board (PCB = Printed Circuit Board) <degrees celsius>*100.
        /// </summary>
        public int TempPcb
        {
            get { return GetMtsParameter(MtsParameter.TempPcb); }
        }


        /// <summary>
        /// Analogue input [V].
        /// </summary>
        public double AnalogIn
        {
            get { return GetMtsParameterAsFloat(MtsParameter.AnalogIn); }
        }

        /// <summary>
        /// Digital input.
        /// </summary>
        public bool DigitalIn
        {
            // The whole 32-bit reply is tested for nonzero, so any set bit reads as true.
            get { return GetMtsParameter(MtsParameter.DigitalIn) != 0; }
        }


        /// <summary>
        /// Test phase (0 = Off, 1 = TEST_TACHO, 2 = TEST_FPGAIF).
        /// </summary>
        public int TestPhase
        {
            // Read and written without caching. The setter passes the int through, so values other
            // than the listed phases are not rejected here.
            get { return GetMtsParameter(MtsParameter.Test); }
            set { SetMtsParameter(MtsParameter.Test, value); }
        }

        public int TestMuxedIn
        {
            get { return GetMtsParameter(MtsParameter.TestMuxedIn); }
        }

        public int TestFcioStatus
        {
            get { return GetMtsParameter(MtsParameter.TestFcioStatus); }
        }

        /// <summary>
        /// PWM value for motor fan.
        /// </summary>
        public int TestFanPwm
        {
            get { return GetMtsParameter(MtsParameter.TestFanPwm); }
        }

        public int TestTempDut
        {
            get { return GetMtsParameter(MtsParameter.TestTempDut); }
        }

        /// <summary>
        /// Measured d-current [A].
        /// </summary>
        public double TestIZk
        {
            // Test quantities are read-only and fetched as floats on each access.
            get { return GetMtsParameterAsFloat(MtsParameter.TestIZk); }
        }

        /// <summary>
        /// Measured d-voltage [V].
        /// </summary>
        public double TestUZk
        {
            get { return GetMtsParameterAsFloat(MtsParameter.TestUZk); }
        }

        /// <summary>
        /// Measured U-component of stator current [A].
        /// </summary>
        public double TestIU
        {
            get { return GetMtsParameterAsFloat(MtsParameter.TestIU); }
        }

        /// <summary>
        /// Measured W-component of stator current [A].
        /// </summary>
        public double TestIW
        {
            get { return GetMtsParameterAsFloat(MtsParameter.TestIW); }
        }

        /// <summary>
        /// Pendulum machine current [A].
        /// </summary>
        public double TestIIgbt
        {
            get { return GetMtsParameterAsFloat(MtsParameter.TestIIgbt); }
        }

        /// <summary>
        /// Minimum and maximum torque (drive/generator).
        /// </summary>
        public MinMaxMean TestTorque
        {
            // Min and max come from two separate device reads at 0x100A and 0x100B, so they can
            // belong to slightly different moments. The last two constructor arguments are fixed
            // at 0.
            get { return new MinMaxMean(GetMtsParameterAsFloat(MtsParameter.TestTorqueMin), GetMtsParameterAsFloat(MtsParameter.TestTorqueMax), 0, 0); }
        }

        /// <summary>
        /// Monoflop. Set it to 1 to end the time-limited arming of the inverter.
        /// </summary>
        public bool TestChopBit
        {
            // Reads nonzero as true and writes 1 or 0 at 0x100C. There is no cache, so every set
            // is sent.
            get { return GetMtsParameter(MtsParameter.TestChopBit) != 0; }
            set { SetMtsParameter(MtsParameter.TestChopBit, value ? 1 : 0); }
        }

        /// <summary>
        /// Switch the drive off, is resetted with TestMonoflopBit.
        /// </summary>
        public bool TestDrvStopBit
        {
            // Same pattern at 0x100D: every set is sent, and any nonzero reply reads as true.
            get { return GetMtsParameter(MtsParameter.TestDrvStopBit) != 0; }
            set { SetMtsParameter(MtsParameter.TestDrvStopBit, value ? 1 : 0); }
        }

        public int TestButtonMask
        {
            get { return GetMtsParameter(MtsParameter.TestButtonMask); }
        }

        public int TestTachoCount
        {
            get { return GetMtsParameter(MtsParameter.TestTachoCount); }
        }


        /// <summary>
        /// DAC test value for each output.
        /// </summary>
        public int Dac
        {
            // Plain pass-through of a 32-bit value at 0x0D00 in both directions.
            get { return GetMtsParameter(MtsParameter.Dac); }
            set { SetMtsParameter(MtsParameter.Dac, value); }
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        public MachineTestCASSY() : base(Pids.MachineTestCASSY) { }

        /// <summary>
        /// Is called within constructor after attaching a new device (real or virtual) to this instance.
        /// </summary>
        protected override void InitializeNewHardware()
        {
            // Runs the base initialisation first, then clears every cache so the next get of each
            // cached property reads the newly attached device.
            base.InitializeNewHardware();

            // Clearing matters for writes as well. Without it, WriteIfChanged would skip a set
            // equal to a value cached from the previous device, and that value would never reach
            // the new one. Nullable caches go back to null and double caches to NaN.
            kilowatt = machineTorqueProtection = machineDC = machineExcitation = machineExcitationDC = null;
            machineMotorId = machinePhases = machinePolePairs = null;
            machineNominalRpm = machineNominalVoltage = machineNominalCurrent = machineNominalTorque = double.NaN;
            motorTestMode = null;
            motorTestRampType = null;
            motorTestAnalogInput = null;
            motorTestRpm = motorTestRpmStart = motorTestRpmStop = motorTestTorque = motorTestTorqueStart = motorTestTorqueStop = motorTestCurrentStart = motorTestCurrentStop
                = motorTestRampTime = motorTestStepTime = double.NaN;
            motorTestSwitchOutputMode = null;
            motorTestSwitchOutputRpm = motorTestSwitchOutputCurrent = double.NaN;
            generatorTestRpm = generatorTestTorque = generatorTestExcitationStartVoltage = generatorTestExcitationEndVoltage = generatorTestExcitationRampTime = double.NaN;
            generatorTestExcitation = null;
            generatorTestToggle = generatorTestSwitchOnSynchro = null;
            loadSimulationMode = null;
            loadSimulationType = null;
            loadSimulationParam1 = loadSimulationParam2 = loadSimulationParam3 = loadSimulationParam4 = loadSimulationParam5 = double.NaN;
            generatorControlFrequencySetpoint = generatorControlFrequencyKp = generatorControlFrequencyTn = generatorControlFrequencyDroop
                = generatorControlVoltageSetpoint = generatorControlVoltageKp = generatorControlVoltageTn = generatorControlVoltageDroop = generatorControlPowerSetpoint
                    = generatorControlReactivePowerSetpoint = generatorControlReactivePowerKp = generatorControlReactivePowerTn = generatorControlReactivePowerDroop = double.NaN;
            generatorControlSwitchOnSynchro = null;
            mechanicMode = null;
            mechanicNumMeasurements = null;
            mechanicStaticRpmStart = mechanicStaticRpmStop = mechanicStaticStepTime = mechanicDynamicRpmStart = mechanicDynamicRpmStop = mechanicDynamicRampTime = double.NaN;
            // A field added for a new cached property must be reset here too, or its value carries
            // over from one device to the next.
            machineVoltageFilter = machineVoltageInvert = null;
            machineVoltageDelta = double.NaN;
            machineCurrentInvert = null;
        }

        /// <summary>
        /// Integer read. Sends the id without bit 0x80, followed by a 32-bit -1 in the value slot,
        /// then returns the 32-bit integer read from offset 1 of the reply. A failed send raises
        /// CASSYException.
        /// </summary>
        private int GetMtsParameter(MtsParameter parameter)
        {
            // The using block disposes the buffer on every exit path, including when the exception
            // is thrown.
            using (CASSYBuffer buffer = new CASSYBuffer(this, 0x3A, 1 + 4))
            {
                buffer.AddInt16((short)parameter);
                // Filling the value slot keeps a read request the same length as a write: 2 bytes
                // of id plus 4 bytes of value.
                buffer.AddInt32(-1);
                if (!buffer.Send())
                    throw new CASSYException("Error getting Machine Test CASSY parameter");
                // The buffer size 1 + 4 covers the byte before offset 1 and the 4-byte value read
                // from there.
                return buffer.GetInt32(1);
            }
        }

        /// <summary>
        /// Sends exactly the same request as GetMtsParameter and differs only in decoding, reading
        /// the 4 bytes at offset 1 as a float. The getter a property calls therefore decides how
        /// the device's bytes are read.
        /// </summary>
        private double GetMtsParameterAsFloat(MtsParameter parameter)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 0x3A, 1 + 4))
            {
                buffer.AddInt16((short)parameter);
                buffer.AddInt32(-1);
                if (!buffer.Send())
                    throw new CASSYException("Error getting Machine Test CASSY parameter");
                return buffer.GetFloat(1);
            }
        }

        /// <summary>
        /// Writes tag the id with bit 0x80, so MotorTestRpm at 0x0202 becomes 0x0282. The buffer
        /// size of 1 means no value is read back, and a failed send throws before any caller
        /// updates its cache.
        /// </summary>
        private void SetMtsParameter(MtsParameter parameter, int value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 0x3A, 1))
            {
                // The OR of a short and an int gives an int, which is cast back to short. The
                // largest id, 0x1B00, becomes 0x1B80, well clear of the sign bit.
                buffer.AddInt16((short)((short)parameter | 0x80));
                buffer.AddInt32(value);
                if (!buffer.Send())
                    throw new CASSYException("Error setting Machine Test CASSY parameter");
            }
        }

        /// <summary>
        /// Float counterpart of SetMtsParameter, using the same tagged id. The double is narrowed
        /// to float, so 0.1 goes out as 0.1f.
        /// </summary>
        private void SetMtsParameterAsFloat(MtsParameter parameter, double value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 0x3A, 1))
            {
                buffer.AddInt16((short)((short)parameter | 0x80));
                buffer.AddFloat((float)value);
                if (!buffer.Send())
                    throw new CASSYException("Error setting Machine Test CASSY parameter");
            }
        }

        /// <summary>
        /// Lazy read for settings that are not doubles. Only an empty cache triggers a device read;
        /// otherwise the cached value is returned with no traffic.
        /// </summary>
        private T ReadIfNull<T>(MtsParameter parameter, ref T? currVal) where T : struct
        {
            if (!currVal.HasValue)
            {
                int rawValue = GetMtsParameter(parameter);
                // Enums are unboxed from the boxed int, which works only when T's underlying type
                // is int and otherwise throws InvalidCastException. Other types go through
                // Convert.ChangeType, which turns 0 into false and any other int into true for
                // bool, and leaves an int unchanged.
                currVal = typeof(T).GetTypeInfo().IsEnum ? (T)(object)rawValue : (T)Convert.ChangeType(rawValue, typeof(T));
            }
            return currVal.Value;
        }

        private double ReadIfNaN(MtsParameter parameter, ref double currVal)
        {
            // NaN is the only unread marker, so a device that itself reports NaN is read again on
            // every get.
            if (double.IsNaN(currVal))
                currVal = GetMtsParameterAsFloat(parameter);
            return currVal;
        }

        /// <summary>
        /// The comparison runs on T?, so a null cache never equals newVal and the first write
        /// always goes out.
        /// </summary>
        private void WriteIfChanged<T>(MtsParameter parameter, T newVal, ref T? currVal) where T : struct
        {
            if (!EqualityComparer<T?>.Default.Equals(newVal, currVal))
            {
                // Convert.ChangeType maps true to 1, false to 0 and enum members to their integer
                // values. The result goes through the integer path, not as a float.
                SetMtsParameter(parameter, (int)Convert.ChangeType(newVal, typeof(int)));
                // The cache is updated only after a successful send, so a CASSYException leaves it
                // unchanged.
                currVal = newVal;
            }
        }

        private void WriteIfChanged(MtsParameter parameter, double newVal, ref double currVal)
        {
            // Plain double comparison. A NaN cache compares unequal, so the write happens, and
            // setting NaN itself always writes because NaN never equals NaN. The full double is
            // compared, so setting 1.00000001 after 1.0 is sent even though both narrow to the
            // same float.
            if (currVal != newVal)
            {
                // Narrowed to float here and again inside SetMtsParameterAsFloat, while the cache
                // keeps the double before narrowing.
                SetMtsParameterAsFloat(parameter, (float)newVal);
                currVal = newVal;
            }
        }


        /// <summary>
        /// Read measuring device values (status informations) from random access buffer 
        /// and converts it into a MtsValues instance. 
        /// It can be read by get property MtsValues.
        /// </summary>
        public void ReadMtsValues()
        {
            // Requests the status block with code 0x3B and no payload. The 7 * 8 = 56-byte buffer
            // holds everything decoded below.
            using (CASSYBuffer buffer = new CASSYBuffer(this, 0x3B, 7 * 8))
            {
                if (!buffer.Send())
                    throw new CASSYException("Error getting Machine Test CASSY values");
                // Layout: byte 1 is the status, bytes 2 and 3 are two function states, and bytes 4
                // to 11 hold a 64-bit value for MtsDutID. Eleven floats follow at offsets 12, 16,
                // and so on up to 52, and the last ends at 12 + 11 * 4 = 56. The old snapshot is
                // replaced only after a successful send.
                mtsValues = new MtsValues((MtsStatus)buffer.GetByte(1), (MtsFunctionState)buffer.GetByte(2), (MtsFunctionState)buffer.GetByte(3), 
                    new MtsDutID(buffer.GetInt64(4)), buffer.GetFloat(12), buffer.GetFloat(16), buffer.GetFloat(20), buffer.GetFloat(24), 
                    buffer.GetFloat(28), buffer.GetFloat(32), buffer.GetFloat(36), buffer.GetFloat(40), buffer.GetFloat(44), buffer.GetFloat(48), buffer.GetFloat(52));
            }
        }

        /// <summary>
        /// Creates channels 11 to 15, then 0 to 4, then 9, in that call order. DrawGraphic later
        /// looks up 0 to 3 and 11 to 15 from the same collection.
        /// </summary>
        internal override void InsertAllCASSYIO(IOs.CASSYIOs cassyios, CASSY indexCASSY)
        {
            cassyios.Insert(indexCASSY, IOs.CASSYIO.Create(this, 11));
            cassyios.Insert(indexCASSY, IOs.CASSYIO.Create(this, 12));
            cassyios.Insert(indexCASSY, IOs.CASSYIO.Create(this, 13));
            cassyios.Insert(indexCASSY, IOs.CASSYIO.Create(this, 14));
            cassyios.Insert(indexCASSY, IOs.CASSYIO.Create(this, 15));
            cassyios.Insert(indexCASSY, IOs.CASSYIO.Create(this, 0));
            cassyios.Insert(indexCASSY, IOs.CASSYIO.Create(this, 1));
            cassyios.Insert(indexCASSY, IOs.CASSYIO.Create(this, 2));
            cassyios.Insert(indexCASSY, IOs.CASSYIO.Create(this, 3));
            cassyios.Insert(indexCASSY, IOs.CASSYIO.Create(this, 4));
            cassyios.Insert(indexCASSY, IOs.CASSYIO.Create(this, 9));
        }

        /// <summary>
        /// Rebuilds this device's channels around an existing first entry. When cassyios starts
        /// with one of this device's channels, that entry is taken out, the full set is inserted,
        /// and the first new entry of this device with the same AB is replaced by the saved object.
        /// </summary>
        public void AddMissingCASSYIOs(IOs.CASSYIOs cassyios)
        {
            // Nothing changes when the first entry belongs to another device.
            if (cassyios[0].CASSY == this)
            {
                IOs.CASSYIO cassyioAB = cassyios[0];
                // Removed before InsertAllCASSYIO so the collection never holds both the old entry
                // and its newly created twin.
                cassyios.RemoveAt(0);
                InsertAllCASSYIO(cassyios, null);

                // The break means only the first match is replaced. If no new entry has the same
                // AB, the saved entry is not put back.
                for (int i = 0; i < cassyios.Count; ++i)
                {
                    if (cassyios[i].CASSY == this && cassyios[i].AB == cassyioAB.AB)
                    {
                        cassyios[i] = cassyioAB;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the device picture: the base analyser frame, up to four inputs, at most one
        /// output, the base line and an invalid overlay when needed.
        /// </summary>
        internal override void DrawGraphic(CASSYGraphics g, IOs.CASSYIOs cassyios)
        {
            g.DrawPowerAnalyser(false);
            g.DrawBackgroundRectangle(g.MachineTestOutput);

            // Channels 0 to 3 fill inputs A to D in order. The ?. calls below skip any channel the
            // indexer does not return.
            IOs.CASSYIO cassyioVoltage = cassyios[this, 0];
            IOs.CASSYIO cassyioCurrent = cassyios[this, 1];
            IOs.CASSYIO cassyioExcit = cassyios[this, 2];
            IOs.CASSYIO cassyioTorque = cassyios[this, 3];

            cassyioVoltage?.DrawGraphic(g, g.PowerAnalyserInputA);
            cassyioCurrent?.DrawGraphic(g, g.PowerAnalyserInputB);
            cassyioExcit?.DrawGraphic(g, g.PowerAnalyserInputC);
            cassyioTorque?.DrawGraphic(g, g.PowerAnalyserInputD);

            // Output candidates 11 to 15 all share the single PowerAnalyserOutputY slot, so only
            // one of them is drawn.
            IOs.CASSYIO[] cassyioOut = new IOs.CASSYIO[5];
            cassyioOut[0] = cassyios[this, 11];
            cassyioOut[1] = cassyios[this, 12];
            cassyioOut[2] = cassyios[this, 13];
            cassyioOut[3] = cassyios[this, 14];
            cassyioOut[4] = cassyios[this, 15];

            // The first pass picks the lowest-numbered output with at least one selected quantity.
            // Only if none has any does the second pass fall back to the lowest-numbered output
            // that exists. Example: with 11 present and no quantities, and 13 holding one, 13 is
            // drawn; if neither has quantities, 11 is drawn.
            if ((cassyioOut[0] != null) && (cassyioOut[0].SelectedQuantities.Count > 0))
                cassyioOut[0].DrawGraphic(g, g.PowerAnalyserOutputY);
            else if ((cassyioOut[1] != null) && (cassyioOut[1].SelectedQuantities.Count > 0))
                cassyioOut[1].DrawGraphic(g, g.PowerAnalyserOutputY);
            else if ((cassyioOut[2] != null) && (cassyioOut[2].SelectedQuantities.Count > 0))
                cassyioOut[2].DrawGraphic(g, g.PowerAnalyserOutputY);
            else if ((cassyioOut[3] != null) && (cassyioOut[3].SelectedQuantities.Count > 0))
                cassyioOut[3].DrawGraphic(g, g.PowerAnalyserOutputY);
            else if ((cassyioOut[4] != null) && (cassyioOut[4].SelectedQuantities.Count > 0))
                cassyioOut[4].DrawGraphic(g, g.PowerAnalyserOutputY);
            else if (cassyioOut[0] != null)
                cassyioOut[0].DrawGraphic(g, g.PowerAnalyserOutputY);
            else if (cassyioOut[1] != null)
                cassyioOut[1].DrawGraphic(g, g.PowerAnalyserOutputY);
            else if (cassyioOut[2] != null)
                cassyioOut[2].DrawGraphic(g, g.PowerAnalyserOutputY);
            else if (cassyioOut[3] != null)
                cassyioOut[3].DrawGraphic(g, g.PowerAnalyserOutputY);
            else if (cassyioOut[4] != null)
                cassyioOut[4].DrawGraphic(g, g.PowerAnalyserOutputY);

            g.DrawBaseLine("773 1900");
            // The overlay covers FullRect and is drawn last, so it sits on top of everything drawn
            // above when Valid is false.
            if (!Valid)
                g.DrawInvalid(g.FullRect);
        }
    }
}
