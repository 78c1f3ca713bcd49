using System;
using System.Xml;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// The electrical and mechanical key parameters of the machine to be tested.
    /// </summary>
    public class CcMachine : ICcMachine
    {
        // Declares a flag that tells whether DC (true) or AC (false) is the selected grid type.
        private bool isGridDc;
        
        // Declares a flag that determines if the RPM value will be used as volts.
        private bool useVoltPerRpm;

        // Declares the value associated to nominal voltage.
        private Double nominalVoltage;

        // Declares the value associated to the nominal current.
        private Double nominalCurrent;

        // Declares the variable associated to the nominal amounts for the Cos Phi.
        private Double nominalCosPhi;

        // Defines each pair of interchangeably poles that are required to maintain a electomagnetic field.
        private int polePairs;

        // Declares a variable that is used for the nominal frequency.
        private Double nominalFrequency;

        // Declares teh variable that is used for the nominal RPM. 
        private Double nominalRpm;

        // A mechanical gear is a rotating circular machine part having cut teeth or which mesh with another toothed part in order to transmit torque.
        private Double gearFactor;

        private CcMotorCommutation motorCommutation;

        private ConverterController converterController;

        private bool forceSending;

        /// <summary>
        /// Notifies that the machine parameters has been changed. 
        /// </summary>
        public event EventHandler MachineChanged;

        public Double MaxAllowedFrequency
        {
            get
            {
                // A commutated machine is limited to 200; otherwise the limit depends only on
                // whether there is more than one pole pair, e.g. 2 pole pairs give 130 and 1 gives
                // 65.
                if (HasCommutation) return 200;
                else return (PolePairs > 1 ? 130 : 65);
            }
        }

        public Double MaxAllowedVoltage
        {
            get
            {
                // Allows 20 % over nominal, e.g. the default 230 V gives 276 V.
                return 1.2 * NominalVoltage;
            }
        }

        public Double MaxAllowedRpm
        {
            get
            {
                // Allows 50 % over nominal, e.g. the default 1350 rpm gives 2025 rpm.
                return 1.5 * NominalRpm;
            }
        }

        public bool Clearance
        {
            get
            {
                // Goes straight to the converter, so it needs Init to have run first.
                return (converterController.Clearance != CcClearance.NONE);
            }
        }

        /// <summary>
        /// Checks if the MotorCommutatory indicates that the current device has a motor commutatator. 
        /// </summary>
        public bool HasCommutation
        {
            get
            {
                return (MotorCommutation != CcMotorCommutation.None);
            }
        }

        /// <summary>
        /// Get or set if the voltage type of power grid is DC (true) or AC (false).
        /// </summary>
        public bool IsGridDC
        {
            get
            {
                return isGridDc;
            }
            set
            {
                SetParameter(value, ref isGridDc, () => { converterController.MachineDC = value; });
            }
        }

        /// <summary>
        /// Get or set if the RPM value should be used as Volts.
        /// </summary>
        public bool UseVoltPerRpm
        {
            get
            {
                return useVoltPerRpm;
            }
            set
            {
                SetParameter(value, ref useVoltPerRpm, null);
            }
        }

        /// <summary>
        /// Get or set the nominal voltage of the test machine.
        /// </summary>
        public Double NominalVoltage
        {
            get
            {
                return nominalVoltage;
            }
            set
            {
                SetParameter(value, ref nominalVoltage, () => { converterController.MachineNominalVoltage = value; });
            }
        }

        /// <summary>
        /// Get or set the nominal current of the test machine.
        /// </summary>
        public Double NominalCurrent
        {
            get
            {
                return nominalCurrent;
            }
            set
            {
                SetParameter(value, ref nominalCurrent, () => { converterController.MachineNominalCurrent = value; });
            }
        }

        /// <summary>
        /// Get or set the nominal cos phi of the test machine.
        /// </summary>
        public Double NominalCosPhi
        {
            get
            {
                return nominalCosPhi;
            }
            set
            {
                SetParameter(value, ref nominalCosPhi, () => { converterController.MachineNominalCosPhi = value; });
            }
        }

        /// <summary>
        /// Get or set the number of pole pair.
        /// </summary>
        public int PolePairs
        {
            get
            {
                return polePairs;
            }
            set
            {
                SetParameter(value, ref polePairs, () => { converterController.MachinePolePairs = value; });
            }
        }

        /// <summary>
        /// Get or set the nominal frequency of the test machine.
        /// </summary>
        public Double NominalFrequency
        {
            get
            {
                return nominalFrequency;
            }
            set
            {
                SetParameter(value, ref nominalFrequency, () => { converterController.MachineNominalFrequency = value; });
            }
        }

        /// <summary>
        /// Get or set the nominal rpm of the test machine.
        /// </summary>
        public Double NominalRpm
        {
            get
            {
                return nominalRpm;
            }
            set
            {
                SetParameter(value, ref nominalRpm, () => { converterController.MachineNominalRpm = value; });
            }
        }

        /// <summary>
        /// Get or set the gear factor transmitting from speed shaft to load shaft.
        /// </summary>
        public Double GearFactor
        {
            get
            {
                return gearFactor;
            }
            set
            {
                SetParameter(value, ref gearFactor, () => { converterController.MachineGearFactor = value; });
            }
        }

        /// <summary>
        /// Indicates if the device has a commutation and brushes.
        /// </summary>
        public CcMotorCommutation MotorCommutation
        {
            get
            {
                return motorCommutation;
            }
            set
            {
                SetParameter(value, ref motorCommutation, () => { converterController.MachineMotorCommutation = value; });
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CcMachine"/>.
        /// </summary>
        public CcMachine()
        {
            // Defaults used until ReadAttribute or a setter replaces them; they reach the
            // converter only when Init runs.
            forceSending = false;
            isGridDc = false;
            useVoltPerRpm = false;
            nominalVoltage = 230;
            nominalCurrent = 1.32;
            nominalCosPhi = 0.79;
            polePairs = 2;
            nominalFrequency = 50.0;
            nominalRpm = 1350;
            gearFactor = 1.0;
            motorCommutation = CcMotorCommutation.None;
        }

        /// <see cref="ICcMachine.Init"/>
        public bool Init(ConverterController converterController)
        {
            // Stored before the setters run, because their converter actions dereference this
            // field; any setter that sends, or reading Clearance, before Init throws a
            // NullReferenceException.
            this.converterController = converterController;

            try
            {
                // Forcing makes every setter below push its current field value to the newly
                // attached converter, even though nothing changed, so the converter matches the
                // values loaded from XML or the constructor defaults.
                forceSending = true;
                IsGridDC = isGridDc;
                // UseVoltPerRpm has no converter action, so this line only goes through
                // SetParameter without sending anything.
                UseVoltPerRpm = useVoltPerRpm;
                NominalVoltage = nominalVoltage;
                NominalCurrent = nominalCurrent;
                NominalCosPhi = nominalCosPhi;
                PolePairs = polePairs;
                NominalFrequency = nominalFrequency;
                NominalRpm = nominalRpm;
                GearFactor = gearFactor;
                MotorCommutation = motorCommutation;
                // Only reached when no setter threw; on a CASSYException forceSending stays true,
                // so later assignments keep resending unchanged values until Init succeeds.
                forceSending = false;
                return true;
            }
            catch (CASSYException)
            {
            }
            return false;
        }

        /// <see cref="IConfigurationItem.ReadAttribute"/>
        public void ReadAttribute(XmlReader xml)
        {
            // Called once per attribute with the reader positioned on it; unknown names are
            // ignored. Fields are written directly, so nothing is sent and no event fires until
            // Init or a property setter runs. A malformed value throws from ReadContentAs*.
            switch (xml.Name)
            {
                case "isgriddc": isGridDc = xml.ReadContentAsBoolean(); break;
                case "voltperrpm": useVoltPerRpm = xml.ReadContentAsBoolean(); break;
                case "nomvoltage": nominalVoltage = xml.ReadContentAsDouble(); break;
                case "nomcurrent": nominalCurrent = xml.ReadContentAsDouble(); break;
                case "nomcosphi": nominalCosPhi = xml.ReadContentAsDouble(); break;
                case "polepairs": polePairs = xml.ReadContentAsInt(); break;
                case "nomfreq": nominalFrequency = xml.ReadContentAsDouble(); break;
                case "nomrpm": nominalRpm = xml.ReadContentAsDouble(); break;
                case "gearfactor": gearFactor = xml.ReadContentAsDouble(); break;
                // Stored as the integer value of the enum; any int is accepted, including ones
                // with no named member.
                case "motorcomm": motorCommutation = (CcMotorCommutation)xml.ReadContentAsInt(); break;
            }
        }

        /// <see cref="IConfigurationItem.WriteAttributes"/>
        public void WriteAttributes(XmlWriter xml)
        {
            // XmlConvert gives culture-invariant text, so files round-trip regardless of locale
            // and match the ReadContentAs* calls above.
            xml.WriteAttributeString("isgriddc", XmlConvert.ToString(isGridDc));
            xml.WriteAttributeString("voltperrpm", XmlConvert.ToString(useVoltPerRpm));
            xml.WriteAttributeString("nomvoltage", XmlConvert.ToString(nominalVoltage));
            xml.WriteAttributeString("nomcurrent", XmlConvert.ToString(nominalCurrent));
            xml.WriteAttributeString("nomcosphi", XmlConvert.ToString(nominalCosPhi));
            xml.WriteAttributeString("polepairs", XmlConvert.ToString(polePairs));
            xml.WriteAttributeString("nomfreq", XmlConvert.ToString(nominalFrequency));
            xml.WriteAttributeString("nomrpm", XmlConvert.ToString(nominalRpm));
            xml.WriteAttributeString("gearfactor", XmlConvert.ToString(gearFactor));
            xml.WriteAttributeString("motorcomm", XmlConvert.ToString((int)motorCommutation));
        }

        /// <summary>
        /// Central setter for every parameter: the converter is updated before the field, so if
        /// setProperty throws, the field keeps its old value and no event fires. Runs when the
        /// value differs or while Init forces sending; the event is raised only for a real change,
        /// so a forced resend of an unchanged value stays silent.
        /// </summary>
        private void SetParameter<T>(T value, ref T variable, ActionWithoutParameters setProperty)
        {
            // Uses Equals rather than ==, so this works for bool, int, double and the enum alike;
            // for a double, a stored NaN never equals a new NaN, so NaN always counts as a change.
            bool changed = (!variable.Equals(value));
            if ((changed) || (forceSending))
            {
                if (setProperty != null) setProperty();
                variable = value;
                if (changed) OnMachineChanged();
            }
        }

        /// <summary>
        /// Raised synchronously on the caller's thread after the field has been updated, so
        /// handlers see the new value.
        /// </summary>
        private void OnMachineChanged() => MachineChanged?.Invoke(this, EventArgs.Empty);
    }
}
