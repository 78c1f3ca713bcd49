/*
 * Holds the machine configuration for a Box7731900 input on a machine-test device: the selected
 * catalogue motor, the settings that filter the candidate motor lists, and nominal ratings that
 * may be edited for editable motors. Selecting a new motor copies its catalogue values into these
 * properties, tells every Box7731900 input on the same device, writes the ratings to the device
 * and raises MotorIDChanged. ScanDutID can adopt the motor the device identifies, after which the
 * lists filter by that motor's category. ReadAttribute and WriteAttributes persist the choice as
 * XML attributes, and a motor loaded from XML is broadcast only on the next Init.
 */
namespace WELVAVEX.Api.IOs
{
    internal class MtsMachine : IMtsMachine
    {
        /// <summary>
        /// Its device is the one this machine reads and writes; SetInput replaces it.
        /// </summary>
        private Box7731900 input;

        private MtsMotorType selectedMotor;

        /// <summary>
        /// motorSelected becomes true on the first selection and stays true. motorLoaded marks a
        /// selection read from XML whose broadcast Init still has to do. autoID is true while the
        /// lists filter by the device-reported category.
        /// </summary>
        private bool motorSelected, motorLoaded, autoID;
        public bool AutoID { get { return autoID; } private set { SetAutoID(value); } }

        /// <summary>
        /// These filter settings feed MotorList. SetSelectedMotor overwrites them with the chosen
        /// motor's values, so after a selection the list narrows to motors that match it.
        /// </summary>
        public MtsMachineType MachineType { get; set; }
        public bool Kilowatt { get; private set; }
        public bool Generator { get; set; }
        public bool DCMachine { get; set; }
        public int MachineFrequency { get; set; }
        public int GridVoltage { get; set; }
        public int Phases { get; set; }
        public bool Excitation { get; set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<MtsMotorType> AllMotorList
        {
            get
            {
                return GetAllMotorList();
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<MtsMotorType> MotorList
        {
            get
            {
                return GetMotorList();
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<MtsMotorType> UniqueMotorList
        {
            get
            {
                return GetUniqueMotorList();
            }
        }

        public MtsMotorType SelectedMotor
        {
            get
            {
                return selectedMotor;
            }

            set
            {
                SetSelectedMotor(value);
            }
        }

        public bool Clearance
        {
            get
            {
                // Read from the device on every access.
                return MachineTestCASSY.Clearance > 0;
            }
        }

        public MachineTestCASSY MachineTestCASSY
        {
            get
            {
                return input.CASSY as MachineTestCASSY;
            }
        }

        public double NominalPower { get; set; }
        public double NominalVoltage { get; set; }
        public double NominalCurrent { get; set; }
        /// <summary>
        /// Power divided by angular speed 2π·rpm/60. For example, power 1000 at 1500 rpm gives
        /// 1000/157.08 ≈ 6.37. With NominalRpm 0 the double division yields infinity, or NaN when
        /// the power is also 0.
        /// </summary>
        public double NominalTorque
        {
            get
            {
                return NominalPower / (2.0 * System.Math.PI * NominalRpm / 60.0);
            }
        }
        public double NominalCosPhi { get; set; }
        public double NominalRpm { get; set; }
        public double NominalFrequency { get; set; }
        public Measurement ExcitationMode { get; set; }
        public double NominalExcitationVoltage { get; set; }
        public double NominalExcitationCurrent { get; set; }
        public MtsConnectionSetup ConnectionSetup { get; set; }
        public int PolePairs { get; set; }

        public event System.EventHandler MotorIDChanged;

        /// <summary>
        /// These defaults drive the filters only until a motor is selected; none is selected yet,
        /// so Init picks one.
        /// </summary>
        public MtsMachine(Box7731900 input)
        {
            this.input = input;
            MachineType = MtsMachineType.Alu;
            Generator = false;
            DCMachine = true;
            MachineFrequency = 50;
            GridVoltage = 230;
            Phases = 0;
            Excitation = true;
            ExcitationMode = Measurement.Mean;
            motorSelected = false;
        }

        /// <summary>
        /// First finishes a pending XML-loaded selection by broadcasting it to all inputs. With no
        /// motor selected yet, it selects the motor whose ID the device stores, or the first
        /// MotorList entry when that ID is not in the catalogue; an empty list leaves nothing
        /// selected. With a motor already selected it only rewrites the ratings to the device. A
        /// CASSYException ends the method without being passed on.
        /// </summary>
        public void Init()
        {
            if (motorLoaded)
            {
                motorLoaded = false;
                NotifySelectedMotor(false);
            }
            try
            {
                // Kilowatt has to be read before MotorList is built, because the filter uses it.
                Kilowatt = MachineTestCASSY.Kilowatt;
                System.Collections.ObjectModel.ReadOnlyCollection<MtsMotorType> motorCollection = MotorList;
                // On the first selection, SetSelectedMotor always takes its "new motor" branch and
                // broadcasts with motorChanged true.
                if (!motorSelected && (motorCollection.Count > 0))
                {
                    MtsMotorType motor = MtsMotorType.FindFromXmlID(MachineTestCASSY.MachineMotorId);
                    SetSelectedMotor(motor.IsAvailable ? motor : motorCollection[0]);
                }
                else if (motorSelected)
                {
                    OnMotorChanged(SelectedMotor);
                }
            }
            catch (CASSYException)
            {
            }
        }

        public void SetInput(Box7731900 newInput)
        {
            input = newInput;
        }

        /// <summary>
        /// In AutoID mode the selected motor's category replaces MachineType as a filter; the
        /// kilowatt and frequency criteria stay.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<MtsMotorType> GetAllMotorList()
        {
            if (!AutoID)
                return MtsMotorTypes.Filter(Kilowatt, MachineType, MachineFrequency);
            return MtsMotorTypes.Filter(Kilowatt, SelectedMotor.Cat, MachineFrequency);
        }

        /// <summary>
        /// Like GetAllMotorList, but also filters on the generator, excitation, DC, grid-voltage
        /// and phase settings.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<MtsMotorType> GetMotorList()
        {
            if (!AutoID)
                return MtsMotorTypes.Filter(Kilowatt, MachineType, Generator, Excitation, DCMachine, MachineFrequency, GridVoltage, Phases);
            return MtsMotorTypes.Filter(Kilowatt, SelectedMotor.Cat, Generator, Excitation, DCMachine, MachineFrequency, GridVoltage, Phases);
        }

        /// <summary>
        /// Keeps the first motor of each category in MotorList order. For example, categories A, A,
        /// B yield the first A entry and the B entry.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<MtsMotorType> GetUniqueMotorList()
        {
            System.Collections.Generic.List<MtsMotorType> motors = new System.Collections.Generic.List<MtsMotorType>();
            System.Collections.Generic.List<string> cats = new System.Collections.Generic.List<string>();
            foreach (MtsMotorType motor in MotorList)
            {
                if (!cats.Contains(motor.Cat))
                {
                    motors.Add(motor);
                    cats.Add(motor.Cat);
                }
            }
            return new System.Collections.ObjectModel.ReadOnlyCollection<MtsMotorType>(motors);
        }

        /// <summary>
        /// Returns every MotorList entry whose category equals cat under ordinal string comparison;
        /// an unknown cat gives an empty list.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<MtsMotorType> GetMotorFunctionList(string cat)
        {
            System.Collections.Generic.List<MtsMotorType> motors = new System.Collections.Generic.List<MtsMotorType>();
            foreach (MtsMotorType motor in MotorList)
            {
                if (motor.Cat == cat)
                    motors.Add(motor);
            }
            return new System.Collections.ObjectModel.ReadOnlyCollection<MtsMotorType>(motors);
        }

        /// <summary>
        /// Can re-read the device values, then checks the identity the device reports. A valid
        /// identity with the selected category just turns AutoID on. A different category selects
        /// the first motor of that category that passes the current filters. If no motor passes,
        /// AutoID and the selection stay as they were. An invalid identity turns AutoID off, and
        /// any exception ends the scan silently.
        /// </summary>
        public void ScanDutID(bool reloadMtsValues)
        {
            try
            {
                if (reloadMtsValues)
                {
                    MachineTestCASSY.ReadMtsValues();
                }
                MtsDutID id = MachineTestCASSY.MtsValues.DutID;
                if (id.Valid)
                {
                    if (SelectedMotor.Cat == id.Cat)
                    {
                        AutoID = true;
                    }
                    else
                    {
                        System.Collections.ObjectModel.ReadOnlyCollection<MtsMotorType> motors = MtsMotorTypes.Filter(Kilowatt, id.Cat, Generator, Excitation, DCMachine, MachineFrequency, GridVoltage, Phases);
                        if (motors.Count > 0)
                        {
                            // AutoID is set before the selection, so handlers of the selection's
                            // MotorIDChanged already see AutoID true.
                            AutoID = true;
                            SelectedMotor = motors[0];
                        }
                    }
                }
                else
                {
                    AutoID = false;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// MotorIDChanged is raised only on a real change, and only once a motor has been selected.
        /// </summary>
        private void SetAutoID(bool value)
        {
            if (autoID != value)
            {
                autoID = value;
                if (motorSelected)
                    MotorIDChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// A new motor (the first selection, or a different XmlID) overwrites every filter setting
        /// and nominal value with catalogue data, dropping edits. XmlID carries the 60 Hz flag for
        /// DC motors, so one catalogue entry at 50 and at 60 Hz counts as two motors. Reselecting
        /// the same editable motor only pushes the current, possibly edited, values to the device.
        /// Reselecting a non-editable one does nothing.
        /// </summary>
        private void SetSelectedMotor(MtsMotorType motor, Box7731900 myInput = null)
        {
            if (!motorSelected || (selectedMotor.XmlID != motor.XmlID))
            {
                motorSelected = true;
                selectedMotor = motor;
                MachineType = motor.Type;
                Generator = motor.Generator;
                Excitation = motor.Excitation;
                DCMachine = motor.DC;
                MachineFrequency = motor.Frequency;
                GridVoltage = motor.Voltage;
                Phases = motor.Phases;
                NominalPower = motor.NominalPower;
                NominalVoltage = motor.NominalVoltage;
                NominalCurrent = motor.NominalCurrent;
                NominalCosPhi = motor.NominalCosPhi;
                NominalRpm = motor.NominalRpm;
                NominalFrequency = motor.NominalFrequency;
                ExcitationMode = motor.ExcitationMode;
                NominalExcitationVoltage = motor.NominalExcitationVoltage;
                NominalExcitationCurrent = motor.NominalExcitationCurrent;
                PolePairs = motor.PolePairs;
                ConnectionSetup = motor.ConnectionSetup;
                // While loading from XML only the loading input is told, with motorChanged false;
                // motorLoaded defers the full broadcast to Init.
                if (myInput != null)
                {
                    motorLoaded = true;
                    myInput.OnMotorChanged(motor, false);
                }
                else
                {
                    NotifySelectedMotor(true);
                }
            }
            else if (motor.Editable)
            {
                OnMotorChanged(motor);
            }
        }

        /// <summary>
        /// Tells each Box7731900 input on the same device, then writes the ratings to the device,
        /// and only then raises MotorIDChanged, so handlers run after the device holds the new
        /// values.
        /// </summary>
        private void NotifySelectedMotor(bool motorChanged)
        {
            foreach (CASSYIO io in Box7731900.Inputs)
            {
                Box7731900 cassio = io as Box7731900;
                if ((cassio != null) && (cassio.CASSY == MachineTestCASSY))
                    cassio.OnMotorChanged(SelectedMotor, motorChanged);
            }
            OnMotorChanged(SelectedMotor);
            MotorIDChanged?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// The motor ID is written in every case. An editable motor's ratings come from this
        /// object's properties, which may hold edits; any other motor's come straight from the
        /// catalogue. ExcitationDC is true for the Mean excitation mode. A CASSYException stops the
        /// remaining writes and is not passed on.
        /// </summary>
        internal void OnMotorChanged(MtsMotorType motor)
        {
            try
            {
                MachineTestCASSY.MachineMotorId = motor.XmlID;
                if (motor.Editable)
                {
                    MachineTestCASSY.MachineNominalRpm = NominalRpm;
                    MachineTestCASSY.MachineNominalVoltage = NominalVoltage;
                    MachineTestCASSY.MachineNominalCurrent = NominalCurrent;
                    MachineTestCASSY.MachineNominalTorque = NominalTorque;
                    MachineTestCASSY.MachinePhases = Phases;
                    MachineTestCASSY.MachineDC = DCMachine;
                    MachineTestCASSY.MachinePolePairs = PolePairs;
                    MachineTestCASSY.MachineExcitation = Excitation;
                    MachineTestCASSY.MachineExcitationDC = (ExcitationMode == Measurement.Mean);
                }
                else
                {
                    MachineTestCASSY.MachineNominalRpm = motor.NominalRpm;
                    MachineTestCASSY.MachineNominalVoltage = motor.NominalVoltage;
                    MachineTestCASSY.MachineNominalCurrent = motor.NominalCurrent;
                    MachineTestCASSY.MachineNominalTorque = motor.NominalTorque;
                    MachineTestCASSY.MachinePhases = motor.Phases;
                    MachineTestCASSY.MachineDC = motor.DC;
                    MachineTestCASSY.MachinePolePairs = motor.PolePairs;
                    MachineTestCASSY.MachineExcitation = motor.Excitation;
                    MachineTestCASSY.MachineExcitationDC = (motor.ExcitationMode == Measurement.Mean);
                }
            }
            catch (CASSYException)
            {
            }
        }

        /// <summary>
        /// Called once per attribute, with the reader positioned on it. "machine" selects the motor
        /// and passes input, so the broadcast waits for Init. The other values are applied only
        /// when the selected motor is editable. "machine" must come first: otherwise the editable
        /// check sees the previous motor, and a later new selection would overwrite the loaded
        /// values with catalogue data.
        /// </summary>
        public void ReadAttribute(System.Xml.XmlReader xml)
        {
            if (xml.Name == "machine")
            {
                SetSelectedMotor(MtsMotorType.FindFromXmlID(xml.ReadContentAsInt()), input);
            }
            if (selectedMotor.Editable)
            {
                switch (xml.Name)
                {
                    case "machinepower":
                        NominalPower = xml.ReadContentAsDouble();
                        break;
                    case "machinevoltage":
                        NominalVoltage = xml.ReadContentAsDouble();
                        break;
                    case "machinesetup":
                        ConnectionSetup = (MtsConnectionSetup)xml.ReadContentAsInt();
                        break;
                    case "machinecurrent":
                        NominalCurrent = xml.ReadContentAsDouble();
                        break;
                    case "machinecosphi":
                        NominalCosPhi = xml.ReadContentAsDouble();
                        break;
                    case "machinepolepairs":
                        PolePairs = xml.ReadContentAsInt();
                        break;
                    case "machinerpm":
                        NominalRpm = xml.ReadContentAsDouble();
                        break;
                    case "machinefrequency":
                        NominalFrequency = xml.ReadContentAsDouble();
                        break;
                    case "machineexcmode":
                        ExcitationMode = (Measurement)xml.ReadContentAsInt();
                        break;
                    case "machineexcvoltage":
                        NominalExcitationVoltage = xml.ReadContentAsDouble();
                        break;
                    case "machineexccurrent":
                        NominalExcitationCurrent = xml.ReadContentAsDouble();
                        break;
                }
            }
        }

        /// <summary>
        /// Writes "machine" first, as ReadAttribute needs, and the rating attributes only for
        /// editable motors. XmlConvert gives culture-invariant text, and enums are written as ints
        /// to match the casts in ReadAttribute.
        /// </summary>
        public void WriteAttributes(System.Xml.XmlWriter xml)
        {
            xml.WriteAttributeString("machine", System.Xml.XmlConvert.ToString(selectedMotor.XmlID));
            if (selectedMotor.Editable)
            {
                xml.WriteAttributeString("machinepower", System.Xml.XmlConvert.ToString(NominalPower));
                xml.WriteAttributeString("machinevoltage", System.Xml.XmlConvert.ToString(NominalVoltage));
                xml.WriteAttributeString("machinesetup", System.Xml.XmlConvert.ToString((int)ConnectionSetup));
                xml.WriteAttributeString("machinecurrent", System.Xml.XmlConvert.ToString(NominalCurrent));
                xml.WriteAttributeString("machinecosphi", System.Xml.XmlConvert.ToString(NominalCosPhi));
                xml.WriteAttributeString("machinepolepairs", System.Xml.XmlConvert.ToString(PolePairs));
                xml.WriteAttributeString("machinerpm", System.Xml.XmlConvert.ToString(NominalRpm));
                xml.WriteAttributeString("machinefrequency", System.Xml.XmlConvert.ToString(NominalFrequency));
                xml.WriteAttributeString("machineexcmode", System.Xml.XmlConvert.ToString((int)ExcitationMode));
                xml.WriteAttributeString("machineexcvoltage", System.Xml.XmlConvert.ToString(NominalExcitationVoltage));
                xml.WriteAttributeString("machineexccurrent", System.Xml.XmlConvert.ToString(NominalExcitationCurrent));
            }
        }
    }
}
