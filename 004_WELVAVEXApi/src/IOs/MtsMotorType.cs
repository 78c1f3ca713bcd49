/*
 * A small handle onto one entry of the MtsMotorTypes catalogue: nearly every property reads a
 * parallel array at the stored index. It also keeps a frequency that DC entries report in place of
 * the catalogue frequency. That frequency is folded into XmlID as a flag bit so FindFromXmlID can
 * restore it. An index of −1 stands for an ID that was not found.
 */
namespace WELVAVEX.Api.IOs
{
    public struct MtsMotorType
    {
        /// <summary>
        /// This bit is added to XmlID for DC motors at 60 Hz, and FindFromXmlID clears it before
        /// matching.
        /// </summary>
        private const int Xml60Hz = 0x10000;

        /// <summary>
        /// index selects the catalogue row, and frequency is used only when that row is a DC motor.
        /// default(MtsMotorType) has index 0 and frequency 0.
        /// </summary>
        private readonly int index, frequency;

        /// <summary>
        /// False for the −1 index that FindFromXmlID returns on a miss. Catalogue properties index
        /// the arrays directly, so they need an available motor.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return (index >= 0) && (index < MtsMotorTypes.XmlIDs.Length);
            }
        }

        /// <summary>
        /// For example, a DC entry with catalogue ID 5 at 60 Hz gives 5 | 0x10000 = 0x10005. At 50
        /// Hz, or for any non-DC entry, it gives the plain ID 5.
        /// </summary>
        public int XmlID
        {
            get
            {
                if (DC && (frequency == 60))
                    return MtsMotorTypes.XmlIDs[index] | Xml60Hz;
                return MtsMotorTypes.XmlIDs[index];
            }
        }

        public string Cat
        {
            get
            {
                return MtsMotorTypes.Cats[index];
            }
        }

        public string Name
        {
            get
            {
                return GetName();
            }
        }

        public string Function
        {
            get
            {
                return GetFunction();
            }
        }

        public bool Editable
        {
            get
            {
                return MtsMotorTypes.Editables[index];
            }
        }

        public MtsMachineType Type
        {
            get
            {
                return MtsMotorTypes.Types[index];
            }
        }

        public bool DC
        {
            get
            {
                return MtsMotorTypes.DCs[index];
            }
        }

        public bool Excitation
        {
            get
            {
                return MtsMotorTypes.Excitations[index];
            }
        }

        public bool Generator
        {
            get
            {
                return MtsMotorTypes.Generators[index];
            }
        }

        public bool Kilowatt
        {
            get
            {
                return MtsMotorTypes.Kilowatts[index];
            }
        }

        public int Voltage
        {
            get
            {
                return MtsMotorTypes.Voltages[index];
            }
        }

        /// <summary>
        /// DC entries report the frequency given at construction; all others report the catalogue
        /// value.
        /// </summary>
        public int Frequency
        {
            get
            {
                return DC ? frequency : MtsMotorTypes.Frequencies[index];
            }
        }

        public int Phases
        {
            get
            {
                return MtsMotorTypes.Phases[index];
            }
        }

        public double NominalPower
        {
            get
            {
                return MtsMotorTypes.NominalPowers[index];
            }
        }

        public double NominalVoltage
        {
            get
            {
                return MtsMotorTypes.NominalVoltages[index];
            }
        }

        public double NominalCurrent
        {
            get
            {
                return MtsMotorTypes.NominalCurrents[index];
            }
        }

        public double NominalCosPhi
        {
            get
            {
                return MtsMotorTypes.NominalCosPhis[index];
            }
        }

        public double NominalRpm
        {
            get
            {
                return MtsMotorTypes.NominalRpms[index];
            }
        }

        public double NominalFrequency
        {
            get
            {
                return MtsMotorTypes.NominalFrequencies[index];
            }
        }

        public Measurement ExcitationMode
        {
            get
            {
                return MtsMotorTypes.ExcitationModes[index];
            }
        }

        public double NominalExcitationVoltage
        {
            get
            {
                return MtsMotorTypes.NominalExcitationVoltages[index];
            }
        }

        public double NominalExcitationCurrent
        {
            get
            {
                return MtsMotorTypes.NominalExcitationCurrents[index];
            }
        }

        /// <summary>
        /// Uses the same power ÷ (2π·rpm/60) formula as MtsMachine, applied to the catalogue
        /// values.
        /// </summary>
        public double NominalTorque
        {
            get
            {
                return NominalPower / (2.0 * System.Math.PI * NominalRpm / 60.0);
            }
        }

        public int PolePairs
        {
            get
            {
                return MtsMotorTypes.PolePairs[index];
            }
        }

        public MtsConnectionSetup ConnectionSetup
        {
            get
            {
                return MtsMotorTypes.ConnectionSetups[index];
            }
        }

        public int RangePowerMech
        {
            get
            {
                return MtsMotorTypes.RangesPowerMech[index];
            }
        }

        public int RangePowerElec
        {
            get
            {
                return MtsMotorTypes.RangesPowerElec[index];
            }
        }

        public int RangePowerApparent
        {
            get
            {
                return MtsMotorTypes.RangesPowerApparent[index];
            }
        }

        public int RangePowerReactive
        {
            get
            {
                return MtsMotorTypes.RangesPowerReactive[index];
            }
        }

        public int RangeVoltage
        {
            get
            {
                return MtsMotorTypes.RangesVoltage[index];
            }
        }

        public int RangeCurrent
        {
            get
            {
                return MtsMotorTypes.RangesCurrent[index];
            }
        }

        public int RangeRpm
        {
            get
            {
                return MtsMotorTypes.RangesRpm[index];
            }
        }

        public int RangeTorque
        {
            get
            {
                return MtsMotorTypes.RangesTorque[index];
            }
        }

        public int RangeExcitationVoltage
        {
            get
            {
                return MtsMotorTypes.RangesExcitationVoltage[index];
            }
        }

        public int RangeExcitationCurrent
        {
            get
            {
                return MtsMotorTypes.RangesExcitationCurrent[index];
            }
        }

        public int RangeExcitationPower
        {
            get
            {
                return MtsMotorTypes.RangesExcitationPower[index];
            }
        }

        public bool Delta
        {
            get
            {
                return MtsMotorTypes.Deltas[index];
            }
        }

        public bool Filter
        {
            get
            {
                return MtsMotorTypes.Filters[index];
            }
        }

        public int LayerMask
        {
            get
            {
                return MtsMotorTypes.LayerMasks[index];
            }
        }

        internal MtsMotorType(int index, int frequency)
        {
            this.index = index;
            this.frequency = frequency;
        }

        /// <summary>
        /// −0x10001 is the complement of 0x10000, so the mask clears the flag before comparing, and
        /// the flag then sets the frequency. For example, 0x10005 finds ID 5 at 60 Hz and 5 finds
        /// it at 50 Hz. The first matching index wins, and a miss gives index −1 at 50 Hz.
        /// </summary>
        public static MtsMotorType FindFromXmlID(int xmlID)
        {
            for (int index = 0; index < MtsMotorTypes.XmlIDs.Length; ++index)
            {
                if ((xmlID & -0x10001) == MtsMotorTypes.XmlIDs[index])
                    return new MtsMotorType(index, ((xmlID & Xml60Hz) != 0) ? 60 : 50);
            }
            return new WELVAVEX.Api.IOs.MtsMotorType(-1, 50);
        }

        /// <summary>
        /// Chooses the German, French or English name table from the current UI culture on every
        /// call; any other language falls back to English.
        /// </summary>
        private string GetName()
        {
            switch (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "de":
                    return MtsMotorTypes.Names[index];
                case "fr":
                    return MtsMotorTypes.NamesFR[index];
                default:
                    return MtsMotorTypes.NamesEN[index];
            }
        }

        /// <summary>
        /// Uses the same language choice as GetName, here for the function text.
        /// </summary>
        private string GetFunction()
        {
            switch (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "de":
                    return MtsMotorTypes.Functions[index];
                case "fr":
                    return MtsMotorTypes.FunctionsFR[index];
                default:
                    return MtsMotorTypes.FunctionsEN[index];
            }
        }

        /// <summary>
        /// An empty category shows the name alone. Otherwise it shows the category, with a space
        /// inserted after the third character when it is longer than three, then the name, then "/"
        /// and the function if there is one. For example, category "ABC12", name "N" and function
        /// "F" give "ABC 12: N/F".
        /// </summary>
        public override string ToString()
        {
            if (Cat == "")
                return Name;
            if (string.IsNullOrEmpty(Function))
                return string.Format("{0}: {1}", (Cat.Length > 3) ? Cat.Insert(3, " ") : Cat, Name);
            return string.Format("{0}: {1}/{2}", (Cat.Length > 3) ? Cat.Insert(3, " ") : Cat, Name, Function);
        }
    }
}
