/*
 * Holds one immutable snapshot of what the device under test reports: an error status, two
 * function states, the recognized ID, and eleven measured double values. Every field is readonly
 * and set only through the constructor, so a built value cannot change afterwards. Because it is a
 * struct, a default instance has every field at its type's default, for example 0 for each
 * measurement. The properties only expose the fields; nothing is computed or converted, so units
 * are whatever the caller supplied.
 */
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api
{
    //Readonly struct to save the values from the dut
    public struct MtsValues
    {
        /*Error state of dut*/
        private readonly MtsStatus status;
        /*State of motor test function*/
        private readonly MtsFunctionState motorTestState;
        /*State of mechanic function*/
        private readonly MtsFunctionState mechanicState;
        /*Recognized dut id*/
        private readonly MtsDutID dutID;
        /*Currently rpm*/
        private readonly double rpm;
        /*Currently torque*/
        private readonly double torque;
        /*Currently angular acceleration*/
        private readonly double angularAcceleration;
        /*Currently voltage*/
        private readonly double voltage;
        /*Currently current*/
        private readonly double current;
        /*Currently power*/
        private readonly double power;
        /*Currently magnetic flow*/
        private readonly double phi;
        /*Currently frequency*/
        private readonly double frequency;
        /*Currently voltage of the excitation*/
        private readonly double excVoltage;
        /*Currently current of the excitation*/
        private readonly double excCurrent;
        /*Currently power of the excitation*/
        private readonly double excPower;

        /*Properties*/
        public MtsStatus Status
        {
            get { return status; }
        }

        public MtsFunctionState MotorTestState
        {
            get { return motorTestState; }
        }

        public MtsFunctionState MechanicState
        {
            get { return mechanicState; }
        }

        public MtsDutID DutID
        {
            get { return dutID; }
        }

        /// <summary>
        /// Like every getter here, this returns the stored field as is, with no scaling or
        /// validation.
        /// </summary>
        public double Rpm
        {
            get { return rpm; }
        }

        public double Torque
        {
            get { return torque; }
        }

        public double AngularAcceleration
        {
            get { return angularAcceleration; }
        }

        public double Voltage
        {
            get { return voltage; }
        }

        public double Current
        {
            get { return current; }
        }

        public double Power
        {
            get { return power; }
        }

        public double Phi
        {
            get { return phi; }
        }

        public double Frequency
        {
            get { return frequency; }
        }

        public double ExcVoltage
        {
            get { return excVoltage; }
        }

        public double ExcCurrent
        {
            get { return excCurrent; }
        }

        public double ExcPower
        {
            get { return excPower; }
        }

        /// <summary>
        /// Parameters follow the field declaration order. Positional callers must keep that order
        /// exactly: swapping two doubles such as voltage and current still compiles but stores each
        /// in the other's field.
        /// </summary>
        public MtsValues(MtsStatus status, MtsFunctionState motorTestState, MtsFunctionState mechanicState,
            MtsDutID dutID,
            double rpm, double torque, double angularAcceleration, double voltage, double current, double power,
            double phi, double frequency, double excVoltage, double excCurrent, double excPower)
        {
            // Each readonly field can be written only here. The struct is then fixed for its
            // lifetime, and copies carry the same values.
            this.status = status;
            this.motorTestState = motorTestState;
            this.mechanicState = mechanicState;
            this.dutID = dutID;
            this.rpm = rpm;
            this.torque = torque;
            this.angularAcceleration = angularAcceleration;
            this.voltage = voltage;
            this.current = current;
            this.current = current;
            this.power = power;
            this.phi = phi;
            this.frequency = frequency;
            this.excVoltage = excVoltage;
            this.excCurrent = excCurrent;
            this.excPower = excPower;
        }
    }
}
