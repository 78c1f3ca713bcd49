/*
 * Each public property is one drive parameter. Getters go through GetInt or GetFloat to
 * GetParameter, and setters go through SetInt or SetFloat to SetParameter. Each call builds a
 * fresh command 0x3A buffer holding the parameter code, sends it, and throws CASSYException if the
 * send fails. No value is cached, so every property access is a round trip to the device.
 */
using System;
using System.ComponentModel;
using SPB = WELVAVEX.Api.Properties.Resources;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Represents a «Converter Controller» (type 0x2A), the drive of an electrical machine. It holds
    /// the data of the machine it drives; each value is a parameter read and written with command
    /// 0x3A, as on the machine test unit, and the machine parameters use the codes of that unit.
    /// </summary>
    [Browsable(false)]
    [DesignTimeVisible(false)]
    public class ConverterController : CASSY
    {
        /// <summary>
        /// Codes given without a value continue from the one before. MachineNominalFrequency is
        /// 0x010D, MachineGearFactor 0x010E and MachineMotorCommutation 0x010F. Inserting a member
        /// here shifts those codes.
        /// </summary>
        private enum CcParameter
        {
            Clearance = 0x01,

            MachineNominalRpm = 0x0101,
            MachineNominalVoltage = 0x0102,
            MachineNominalCurrent = 0x0103,
            MachineDC = 0x0106,
            MachinePolePairs = 0x0107,
            MachineNominalCosPhi = 0x010C,
            MachineNominalFrequency,
            MachineGearFactor,
            MachineMotorCommutation,
        }

        [Browsable(false)]
        public override string Text => SPB.DeviceConverterControllerCASSY;

        [Browsable(false)]
        public override CASSYTypes CASSYClassType => CASSYTypes.ConverterController;

        /// <summary>
        /// Read-only. The integer from the device is cast to CcClearance without checking that it
        /// names a member.
        /// </summary>
        public CcClearance Clearance => (CcClearance)GetInt(CcParameter.Clearance);

        public bool MachineDC
        {
            // Any nonzero value reads as true, and a write sends only 1 or 0.
            get { return GetInt(CcParameter.MachineDC) != 0; }
            set { SetInt(CcParameter.MachineDC, value ? 1 : 0); }
        }

        public double MachineNominalVoltage
        {
            get { return GetFloat(CcParameter.MachineNominalVoltage); }
            set { SetFloat(CcParameter.MachineNominalVoltage, value); }
        }

        public double MachineNominalCurrent
        {
            get { return GetFloat(CcParameter.MachineNominalCurrent); }
            set { SetFloat(CcParameter.MachineNominalCurrent, value); }
        }

        public double MachineNominalCosPhi
        {
            get { return GetFloat(CcParameter.MachineNominalCosPhi); }
            set { SetFloat(CcParameter.MachineNominalCosPhi, value); }
        }

        public int MachinePolePairs
        {
            get { return GetInt(CcParameter.MachinePolePairs); }
            set { SetInt(CcParameter.MachinePolePairs, value); }
        }

        public double MachineNominalFrequency
        {
            get { return GetFloat(CcParameter.MachineNominalFrequency); }
            set { SetFloat(CcParameter.MachineNominalFrequency, value); }
        }

        public double MachineNominalRpm
        {
            get { return GetFloat(CcParameter.MachineNominalRpm); }
            set { SetFloat(CcParameter.MachineNominalRpm, value); }
        }

        public double MachineGearFactor
        {
            get { return GetFloat(CcParameter.MachineGearFactor); }
            set { SetFloat(CcParameter.MachineGearFactor, value); }
        }

        public CcMotorCommutation MachineMotorCommutation
        {
            // The device integer is cast to the enum as it is, so unknown values pass through.
            get { return (CcMotorCommutation)GetInt(CcParameter.MachineMotorCommutation); }
            set { SetInt(CcParameter.MachineMotorCommutation, (int)value); }
        }

        public ConverterController() : base(Pids.ConverterControllerCASSY) { }

        private int GetInt(CcParameter parameter)
        {
            // Decodes a 32-bit integer at offset 1 of the answer in the buffer.
            return GetParameter(parameter, buffer => buffer.GetInt32(1));
        }

        private double GetFloat(CcParameter parameter)
        {
            // Same position as GetInt, decoded as a float and widened to double.
            return GetParameter(parameter, buffer => buffer.GetFloat(1));
        }

        private void SetInt(CcParameter parameter, int value)
        {
            SetParameter(parameter, buffer => buffer.AddInt32(value));
        }

        private void SetFloat(CcParameter parameter, double value)
        {
            // The double is handed to AddFloat, which writes it after the parameter code.
            SetParameter(parameter, buffer => buffer.AddFloat(value));
        }

        /// <summary>
        /// The read delegate runs inside the using block, so it sees the answer before the buffer
        /// is disposed.
        /// </summary>
        private T GetParameter<T>(CcParameter parameter, Func<CASSYBuffer, T> read)
        {
            // A read sends the code and -1 in place of the value; the answer holds the value after
            // the status byte.
            using (CASSYBuffer buffer = new CASSYBuffer(this, 0x3A, 1 + 4))
            {
                buffer.AddInt16((int)parameter);
                buffer.AddInt32(-1);
                // A failed read reports ErrorReadingValue, while a failed write in SetParameter
                // reports InvalidValue.
                if (!buffer.Send()) throw new CASSYException(SPB.ErrorReadingValue);
                return read(buffer);
            }
        }

        private void SetParameter(CcParameter parameter, Action<CASSYBuffer> write)
        {
            // Bit 7 of the code marks a write.
            using (CASSYBuffer buffer = new CASSYBuffer(this, 0x3A, 1))
            {
                // For example, MachinePolePairs 0x0107 is sent as 0x0107 | 0x80 = 0x0187. The
                // value must be added after the code, which is why write runs only after this
                // line.
                buffer.AddInt16((int)parameter | 0x80);
                write(buffer);
                if (!buffer.Send()) throw new CASSYException(SPB.InvalidValue);
            }
        }
    }
}
