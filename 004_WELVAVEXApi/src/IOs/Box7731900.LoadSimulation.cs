/*
 * Configures a CASSY machine-test input as a load simulator. It drives two things on the device:
 * the load simulation (mode, type and five load parameters) and a function generator whose shape,
 * frequency, amplitude, offset and ratio come from formula parsers. Load properties push changes
 * straight to MachineTestCASSY, and SetLoad builds the five parameters from the current rpm mode.
 * Parser events flow into SetWaveformParameters, which compares against the last values sent and
 * calls InitRange only when something changed. Settings are stored as XML attributes.
 * ReadAttribute fills fields without touching the device; InitInputRange later pushes everything
 * once the speed quantity is selected and its range is initialized.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
    partial class Box7731900
    {
        /// <summary>
        /// Variant of Box7731900 that adds load-simulation and function-generator control on top of
        /// the shared quantities. The speed quantity is a nested subclass, so selecting it is what
        /// triggers device setup.
        /// </summary>
        internal class Box7731900LoadSimulation : Box7731900, IMtsLoadSimulation
        {
            public Box7731900LoadSimulation(CASSY cassy)
                : base(cassy, 13)
            {
                // The speed quantity is the load-simulation-specific subclass. Its InitRange and
                // SetMeasuredValue call back into this box, so every function-generator action
                // depends on QuantityMotorSpeed.Selected.
                QuantityMotorSpeed = new NM7731900LoadSimulation(this);
                QuantityMotorTorque = new Box7731900.TM7731900(this, false);
                QuantityAlpha = new Box7731900.Alpha7731900(this);
                QuantityMotorVoltage = new Box7731900.UM7731900(this);
                QuantityMotorCurrent = new Box7731900.IM7731900(this);
                QuantityPhi = new Box7731900.PhiUI7731900(this);
                QuantityGridFrequency = new Box7731900.F7731900(this);
                QuantityExcitationVoltage = new Box7731900.UExc77312900(this);
                QuantityExcitationCurrent = new Box7731900.IExc77312900(this);
                QuantityPowerMech = new Box7731900.PMec7731900(this);
                QuantityPowerElec = new Box7731900.PEl7731900(this);
                QuantityPowerApparent = new Box7731900.PApparent7731900(this);
                QuantityPowerReactive = new Box7731900.PReactive7731900(this);
                QuantityExcitationPower = new Box7731900.PExc7731900(this);
                QuantitySlip = new Box7731900.Slip7731900(this);
                QuantityEfficiency = new Box7731900.Eta7731900(this, false);
                // Builds the configurations from the shared quantity masks. It runs after every
                // quantity above exists, since the masks refer to them.
                CreateConfigurations(Box7731900.QuantityMasks);

                // Weights start at zero, so Sum mode sends five zero parameters until the weights
                // are set explicitly.
                weight1 = weight2 = weight3 = weight4 = weight5 = 0.0;

                // The parsers are installed through their property setters, which subscribe the
                // change handlers. Because no parser existed before, each new one is first given
                // the formula "0".
                WaveformParser = new NullWaveformParser();
                FrequencyParser = new NullParser();
                AmplitudeParser = new NullParser();
                OffsetParser = new NullParser();
                RatioParser = new NullParser();
                // These lines overwrite the seeded "0" for frequency, amplitude and ratio. The
                // offset parser keeps "0".
                FrequencyParser.Formula = "100";
                FrequencyParser.Value = 50.0;
                AmplitudeParser.Formula = "1";
                AmplitudeParser.Value = 1.0;
                RatioParser.Formula = "50";
                RatioParser.Value = 50.0;
            }

            #region implementing IMachine

            public bool Kilowatt
            {
                get { return Machine.Kilowatt; }
            }

            private MtsLoadSimulationMode mode;
            private MtsLoadSimulationType type;
            private MtsLoadSimulationRpmMode rpmMode;
            private double torque = 0.0;
            private double linearFactor = 0.0;
            private double quadraticFactor = 0.0;
            private double power = 0.0;
            private double flywheel = 0.0;
            private double weight1 = 0.0;
            private double weight2 = 0.0;
            private double weight3 = 0.0;
            private double weight4 = 0.0;
            private double weight5 = 0.0;
            private bool showAsRelative = false;

            public double NominalRpm { get { return Machine.NominalRpm; } }

            /// <summary>
            /// Converts the speed range maximum to revolutions per minute when the range is
            /// expressed per second. For example, a maximum of 50 Hz gives 50 × 60 = 3000; any
            /// other unit is returned as is.
            /// </summary>
            public double MaximumRpm
            {
                get
                {
                    if ((QuantityMotorSpeed.Range.Unit == Units.Hertz) || (QuantityMotorSpeed.Range.Unit == Units.PerSecond))
                        return QuantityMotorSpeed.Range.Max * 60;
                    else
                        return QuantityMotorSpeed.Range.Max;
                }
            }

            public double NominalPower { get { return Machine.NominalPower; } }

            public double NominalTorque { get { return Machine.NominalTorque; } }

            /// <summary>
            /// Allows 35 % above nominal torque. For example, a nominal torque of 10 gives 13.5.
            /// </summary>
            public double MaximumTorque { get { return NominalTorque * 1.35; } }

            /// <summary>
            /// Unlike the load parameters, the mode is written to the device on every set, even
            /// when the value does not change.
            /// </summary>
            public MtsLoadSimulationMode Mode
            {
                get { return mode; }
                set
                {
                    mode = value;
                    MachineTestCASSY.LoadSimulationMode = mode;
                }
            }

            /// <summary>
            /// Only stored and persisted. Changing it does not call SetLoad or write anything to
            /// the device.
            /// </summary>
            public bool ShowAsRelative
            {
                get { return showAsRelative; }
                set
                {
                    if (showAsRelative != value)
                    {
                        showAsRelative = value;
                    }
                }
            }

            /// <summary>
            /// Like Mode, the type is written to the device on every assignment without a change
            /// check.
            /// </summary>
            public MtsLoadSimulationType Type
            {
                get { return type; }
                set
                {
                    type = value;
                    MachineTestCASSY.LoadSimulationType = type;
                }
            }

            /// <summary>
            /// Switching the rpm mode resends all five parameters, because SetLoad zeroes every
            /// slot not used by the new mode.
            /// </summary>
            public MtsLoadSimulationRpmMode RpmMode
            {
                get { return rpmMode; }
                set
                {
                    if (rpmMode != value)
                    {
                        rpmMode = value;
                        SetLoad();
                    }
                }
            }

            /// <summary>
            /// Sent unchanged as the first parameter in Constant mode, and multiplied by Weight1 in
            /// Sum mode. The != check skips resending equal values, but a NaN never compares equal,
            /// so assigning NaN triggers SetLoad every time.
            /// </summary>
            public double Torque
            {
                get { return torque; }
                set
                {
                    if (torque != value)
                    {
                        torque = value;
                        SetLoad();
                    }
                }
            }

            /// <summary>
            /// Becomes the second parameter in Linear mode, and is multiplied by Weight2 in Sum
            /// mode.
            /// </summary>
            public double LinearFactor
            {
                get { return linearFactor; }
                set
                {
                    if (linearFactor != value)
                    {
                        linearFactor = value;
                        SetLoad();
                    }
                }
            }

            /// <summary>
            /// Becomes the third parameter in Quadratic mode, and is multiplied by Weight3 in Sum
            /// mode.
            /// </summary>
            public double QuadraticFactor
            {
                get { return quadraticFactor; }
                set
                {
                    if (quadraticFactor != value)
                    {
                        quadraticFactor = value;
                        SetLoad();
                    }
                }
            }

            /// <summary>
            /// Used in Antiproportional mode and Sum mode, where SetLoad converts it as power × 60
            /// / 2π before sending it as the fourth parameter.
            /// </summary>
            public double Power
            {
                get { return power; }
                set
                {
                    if (power != value)
                    {
                        power = value;
                        SetLoad();
                    }
                }
            }

            /// <summary>
            /// Becomes the fifth parameter in Flywheel mode, and is multiplied by Weight5 in Sum
            /// mode.
            /// </summary>
            public double Flywheel
            {
                get { return flywheel; }
                set
                {
                    if (flywheel != value)
                    {
                        flywheel = value;
                        SetLoad();
                    }
                }
            }

            /// <summary>
            /// Weight1 through Weight5 only matter in Sum mode, where each one scales the matching
            /// term. In the other modes, changing a weight still resends the same parameters.
            /// </summary>
            public double Weight1
            {
                get { return weight1; }
                set
                {
                    if (weight1 != value)
                    {
                        weight1 = value;
                        SetLoad();
                    }
                }
            }

            public double Weight2
            {
                get { return weight2; }
                set
                {
                    if (weight2 != value)
                    {
                        weight2 = value;
                        SetLoad();
                    }
                }
            }

            public double Weight3
            {
                get { return weight3; }
                set
                {
                    if (weight3 != value)
                    {
                        weight3 = value;
                        SetLoad();
                    }
                }
            }

            public double Weight4
            {
                get { return weight4; }
                set
                {
                    if (weight4 != value)
                    {
                        weight4 = value;
                        SetLoad();
                    }
                }
            }

            public double Weight5
            {
                get { return weight5; }
                set
                {
                    if (weight5 != value)
                    {
                        weight5 = value;
                        SetLoad();
                    }
                }
            }

            /// <summary>
            /// Called once per attribute, with the reader positioned on it. The base class handles
            /// its own attributes first, and names it does not recognise fall through the switch
            /// unchanged.
            /// </summary>
            internal override void ReadAttribute(XmlReader xml)
            {
                base.ReadAttribute(xml);
                switch (xml.Name)
                {
                    case "mode":
                        // Fields are assigned directly rather than through the properties. Loading
                        // therefore neither calls SetLoad nor writes mode or type to the device;
                        // InitInputRange pushes them later.
                        mode = (MtsLoadSimulationMode)xml.ReadContentAsInt();
                        break;
                    case "showAsRelative":
                        showAsRelative = xml.ReadContentAsBoolean();
                        break;
                    case "rpmmode":
                        rpmMode = (MtsLoadSimulationRpmMode)xml.ReadContentAsInt();
                        break;
                    case "type":
                        type = (MtsLoadSimulationType)xml.ReadContentAsInt();
                        break;
                    case "torque":
                        torque = xml.ReadContentAsDouble();
                        break;
                    case "linear":
                        linearFactor = xml.ReadContentAsDouble();
                        break;
                    case "quadratic":
                        quadraticFactor = xml.ReadContentAsDouble();
                        break;
                    case "power":
                        power = xml.ReadContentAsDouble();
                        break;
                    case "flywheel":
                        flywheel = xml.ReadContentAsDouble();
                        break;
                    case "w1":
                        weight1 = xml.ReadContentAsDouble();
                        break;
                    case "w2":
                        weight2 = xml.ReadContentAsDouble();
                        break;
                    case "w3":
                        weight3 = xml.ReadContentAsDouble();
                        break;
                    case "w4":
                        weight4 = xml.ReadContentAsDouble();
                        break;
                    case "w5":
                        weight5 = xml.ReadContentAsDouble();
                        break;
                    case "waveform":
                        // Setting _waveform directly bypasses SetWaveform, so no parser event
                        // fires and nothing is sent to the generator during loading.
                        _waveform = (MtsWaveforms)xml.ReadContentAsInt();
                        break;
                    case "waveformformula":
                        // These formulas go through the parser objects, so any parse handling that
                        // the parser runs on assignment also happens while loading.
                        WaveformParser.Formula = xml.ReadContentAsString();
                        break;
                    case "frequencyformula":
                        FrequencyParser.Formula = xml.ReadContentAsString();
                        break;
                    case "amplitudeformula":
                        AmplitudeParser.Formula = xml.ReadContentAsString();
                        break;
                    case "offsetformula":
                        OffsetParser.Formula = xml.ReadContentAsString();
                        break;
                    case "ratioformula":
                        RatioParser.Formula = xml.ReadContentAsString();
                        break;
                    case "filename":
                        SampleFile = xml.ReadContentAsString();
                        break;
                    case "filesamples":
                        // Samples are stored as a semicolon-separated list in invariant culture,
                        // matching the format WriteAttributes produces. Each read replaces the
                        // whole list.
                        fileSamples = new List<double>();
                        foreach (string s in xml.ReadContentAsString().Split(';'))
                        {
                            fileSamples.Add(double.Parse(s, CultureInfo.InvariantCulture));
                        }
                        break;
                }
            }

            /// <summary>
            /// Writes every load setting and all formulas. Numbers go through XmlConvert, so they
            /// round-trip with the ReadContentAs calls regardless of the current culture.
            /// </summary>
            internal override void WriteAttributes(XmlWriter xml)
            {
                base.WriteAttributes(xml);
                xml.WriteAttributeString("mode", XmlConvert.ToString((int)mode));
                xml.WriteAttributeString("showAsRelative", XmlConvert.ToString(showAsRelative));
                xml.WriteAttributeString("rpmmode", XmlConvert.ToString((int)rpmMode));
                xml.WriteAttributeString("type", XmlConvert.ToString((int)type));
                xml.WriteAttributeString("torque", XmlConvert.ToString(torque));
                xml.WriteAttributeString("linear", XmlConvert.ToString(linearFactor));
                xml.WriteAttributeString("quadratic", XmlConvert.ToString(quadraticFactor));
                xml.WriteAttributeString("power", XmlConvert.ToString(power));
                xml.WriteAttributeString("flywheel", XmlConvert.ToString(flywheel));
                xml.WriteAttributeString("w1", XmlConvert.ToString(weight1));
                xml.WriteAttributeString("w2", XmlConvert.ToString(weight2));
                xml.WriteAttributeString("w3", XmlConvert.ToString(weight3));
                xml.WriteAttributeString("w4", XmlConvert.ToString(weight4));
                xml.WriteAttributeString("w5", XmlConvert.ToString(weight5));

                xml.WriteAttributeString("waveform", XmlConvert.ToString((int)_waveform));
                xml.WriteAttributeString("waveformformula", WaveformParser.Formula);
                xml.WriteAttributeString("frequencyformula", FrequencyParser.Formula);
                xml.WriteAttributeString("amplitudeformula", AmplitudeParser.Formula);
                xml.WriteAttributeString("offsetformula", OffsetParser.Formula);
                xml.WriteAttributeString("ratioformula", RatioParser.Formula);
                // The file name and samples are written only for the File waveform and only when
                // samples are loaded; otherwise the next load leaves fileSamples null.
                if ((_waveform == MtsWaveforms.File) && (fileSamples != null))
                {
                    xml.WriteAttributeString("filename", SampleFile);
                    StringBuilder str = new StringBuilder();
                    foreach (double d in fileSamples)
                    {
                        // Each value is followed by ';' and the final separator is then removed.
                        // For example, samples 1.5 and -2 produce "1.5;-2".
                        str.AppendFormat(CultureInfo.InvariantCulture, "{0};", d);
                    }
                    if (str.Length > 0) str.Remove(str.Length - 1, 1);
                    xml.WriteAttributeString("filesamples", str.ToString());
                }
            }
            #endregion

            #region private members

            /// <summary>
            /// Builds the five device load parameters from the current rpm mode. Only the slot
            /// belonging to that mode is filled and the others stay zero; Sum mode fills all five
            /// with weighted values. All five are always written, so stale values from an earlier
            /// mode are cleared.
            /// </summary>
            private void SetLoad()
            {
                double[] param = new double[5];

                switch (rpmMode)
                {
                    case MtsLoadSimulationRpmMode.Constant:
                        param[0] = torque;
                        break;
                    case MtsLoadSimulationRpmMode.Linear:
                        param[1] = linearFactor;
                        break;
                    case MtsLoadSimulationRpmMode.Quadratic:
                        param[2] = quadraticFactor;
                        break;
                    case MtsLoadSimulationRpmMode.Antiproportional:
                        // P = T·ω with ω = 2π·n/60, so P × 60 / 2π equals torque times speed in
                        // rpm. For example, a power of 1000 gives about 9549.3, which at 1500 rpm
                        // corresponds to about 6.37.
                        param[3] = power * 60 / (2 * Math.PI);
                        break;
                    case MtsLoadSimulationRpmMode.Flywheel:
                        param[4] = flywheel;
                        break;
                    // In Sum mode each term is multiplied by its weight. For example, torque 2
                    // with Weight1 0.5 sends 1 as the first parameter, while a weight left at 0
                    // removes its term.
                    case MtsLoadSimulationRpmMode.Sum:
                        param[0] = torque * weight1;
                        param[1] = linearFactor * weight2;
                        param[2] = quadraticFactor * weight3;
                        param[3] = power * 60 / (2 * Math.PI) * weight4;
                        param[4] = flywheel * weight5;
                        break;
                }
                // Written on every call, including after an rpm mode without a matching case, in
                // which case all five parameters are zero.
                MachineTestCASSY.LoadSimulationParam1 = param[0];
                MachineTestCASSY.LoadSimulationParam2 = param[1];
                MachineTestCASSY.LoadSimulationParam3 = param[2];
                MachineTestCASSY.LoadSimulationParam4 = param[3];
                MachineTestCASSY.LoadSimulationParam5 = param[4];
            }
            #endregion

            #region implementing IMtsLoadSimulation

            #region Waveform

            /// <summary>
            /// waveform holds the shape last sent to the generator, and _waveform holds the shape
            /// requested through Waveform. SetWaveformParameters compares the two to detect a
            /// change.
            /// </summary>
            private MtsWaveforms waveform;
            private MtsWaveforms _waveform;
            private IWaveformParser waveformParser = null;
            private WELVAVEX.Components.IParser frequencyParser = null;
            private WELVAVEX.Components.IParser amplitudeParser = null;
            private WELVAVEX.Components.IParser offsetParser = null;
            private WELVAVEX.Components.IParser ratioParser = null;

            /// <summary>
            /// These cache the frequency, amplitude, offset and ratio last sent to the generator.
            /// Amplitude and offset are stored in device DAC units after conversion, not in the
            /// parser's units.
            /// </summary>
            private double frequency;
            private int amplitude;
            private int offset = 0;
            private int ratio;

            /// <summary>
            /// Queried from the device on every read instead of being cached, so each comparison
            /// reflects the generator's current state.
            /// </summary>
            private FunctionGeneratorInitStates FunctionGeneratorInitStatus
            {
                get { return GetFunctionGeneratorInitStatus(); }
            }
            /// <summary>
            /// Samples taken from the saved file attribute. When they are null, a File waveform
            /// falls back to WaveformParser samples in InitRange.
            /// </summary>
            private List<double> fileSamples = null;

            public MtsWaveforms Waveform
            {
                get { return _waveform; }
                set { SetWaveform(value); }
            }
            public IWaveformParser WaveformParser
            {
                get { return waveformParser; }
                set { SetWaveformParser(value); }
            }

            public WELVAVEX.Components.IParser FrequencyParser
            {
                get { return frequencyParser; }
                set { SetFrequencyParser(value); }
            }

            public WELVAVEX.Components.IParser AmplitudeParser
            {
                get { return amplitudeParser; }
                set { SetAmplitudeParser(value); }
            }

            public WELVAVEX.Components.IParser OffsetParser
            {
                get { return offsetParser; }
                set { SetOffsetParser(value); }
            }

            public WELVAVEX.Components.IParser RatioParser
            {
                get { return ratioParser; }
                set { SetRatioParser(value); }
            }
            public string SampleFile { get; private set; }
            /// <summary>
            /// Replaces each formula of the form "#n" with the symbol of the nth selected quantity.
            /// The waveform formula is not touched.
            /// </summary>
            public void FixupFormulas(ReadOnlyCollection<IQuantity> selectedQuantities)
            {
                FrequencyParser.Formula = Fixup(FrequencyParser.Formula, selectedQuantities);
                AmplitudeParser.Formula = Fixup(AmplitudeParser.Formula, selectedQuantities);
                OffsetParser.Formula = Fixup(OffsetParser.Formula, selectedQuantities);
                RatioParser.Formula = Fixup(RatioParser.Formula, selectedQuantities);
            }
            /// <summary>
            /// Example: "#2" becomes selectedQuantities[2].Symbol. The text after '#' must be an
            /// integer accepted by XmlConvert and inside the collection's range, otherwise an
            /// exception is thrown. Null, empty and ordinary formulas are returned unchanged.
            /// </summary>
            private static string Fixup(string formula, ReadOnlyCollection<IQuantity> selectedQuantities)
            {
                if (!string.IsNullOrEmpty(formula) && (formula[0] == '#'))
                    formula = selectedQuantities[XmlConvert.ToInt32(formula.Substring(1))].Symbol;
                return formula;
            }

            /// <summary>
            /// Runs the same path as a parser change, so a new shape reaches the generator through
            /// SetWaveformParameters when the speed quantity is selected.
            /// </summary>
            private void SetWaveform(MtsWaveforms value)
            {
                if (_waveform != value)
                {
                    _waveform = value;
                    Parser_FormulaParsed(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Swaps parsers while keeping the formula text. The old parser's formula is copied to
            /// the new one, or "0" is used when there was no previous parser. The old parser is
            /// unsubscribed so its events stop reaching this box.
            /// </summary>
            private void SetWaveformParser(IWaveformParser value)
            {
                if (waveformParser != value)
                {
                    string formula = "0";
                    if (waveformParser != null)
                    {
                        formula = waveformParser.Formula;
                        waveformParser.FormulaParsed -= waveformParser_FormulaParsed;
                    }
                    waveformParser = value;
                    if (waveformParser != null)
                    {
                        waveformParser.Formula = formula;
                        waveformParser.FormulaParsed += waveformParser_FormulaParsed;
                    }
                }
            }
            /// <summary>
            /// The frequency, amplitude, offset and ratio setters all follow the same pattern. Each
            /// carries over the formula, unsubscribes the old parser and subscribes
            /// Parser_FormulaParsed on the new one. Assigning null leaves no parser subscribed.
            /// </summary>
            private void SetFrequencyParser(WELVAVEX.Components.IParser value)
            {
                if (frequencyParser != value)
                {
                    string formula = "0";
                    if (frequencyParser != null)
                    {
                        formula = frequencyParser.Formula;
                        frequencyParser.FormulaParsed -= Parser_FormulaParsed;
                    }
                    frequencyParser = value;
                    if (frequencyParser != null)
                    {
                        frequencyParser.Formula = formula;
                        frequencyParser.FormulaParsed += Parser_FormulaParsed;
                    }
                }
            }

            private void SetAmplitudeParser(WELVAVEX.Components.IParser value)
            {
                if (amplitudeParser != value)
                {
                    string formula = "0";
                    if (amplitudeParser != null)
                    {
                        formula = amplitudeParser.Formula;
                        amplitudeParser.FormulaParsed -= Parser_FormulaParsed;
                    }
                    amplitudeParser = value;
                    if (amplitudeParser != null)
                    {
                        amplitudeParser.Formula = formula;
                        amplitudeParser.FormulaParsed += Parser_FormulaParsed;
                    }
                }
            }

            private void SetOffsetParser(WELVAVEX.Components.IParser value)
            {
                if (offsetParser != value)
                {
                    string formula = "0";
                    if (offsetParser != null)
                    {
                        formula = offsetParser.Formula;
                        offsetParser.FormulaParsed -= Parser_FormulaParsed;
                    }
                    offsetParser = value;
                    if (offsetParser != null)
                    {
                        offsetParser.Formula = formula;
                        offsetParser.FormulaParsed += Parser_FormulaParsed;
                    }
                }
            }

            private void SetRatioParser(WELVAVEX.Components.IParser value)
            {
                if (ratioParser != value)
                {
                    string formula = "0";
                    if (ratioParser != null)
                    {
                        formula = ratioParser.Formula;
                        ratioParser.FormulaParsed -= Parser_FormulaParsed;
                    }
                    ratioParser = value;
                    if (ratioParser != null)
                    {
                        ratioParser.Formula = formula;
                        ratioParser.FormulaParsed += Parser_FormulaParsed;
                    }
                }
            }

            /// <summary>
            /// Raised when the waveform formula is parsed. It notifies the configuration change and
            /// re-uploads the sample array only if the speed quantity is selected and ErrorPosition
            /// is negative.
            /// </summary>
            private void waveformParser_FormulaParsed(object sender, EventArgs e)
            {
                CASSY.OnConfigChanged();
                if (QuantityMotorSpeed.Selected && (WaveformParser.ErrorPosition < 0))
                {
                    // Passes None instead of the device status, so InitRange checks its flags
                    // against None rather than against what the generator reports.
                    InitRange(FunctionGeneratorInitStates.None);
                }
            }

            /// <summary>
            /// Shared handler for the four numeric parsers and for SetWaveform. It reports the
            /// configuration change, then recomputes and, if needed, resends the generator
            /// parameters.
            /// </summary>
            private void Parser_FormulaParsed(object sender, EventArgs e)
            {
                CASSY.OnConfigChanged();
                SetWaveformParameters();
            }

            /// <summary>
            /// Sends new generator settings only when the speed quantity is selected and all four
            /// parser values are numbers. If any value is NaN, nothing is sent and the cache stays
            /// as it was.
            /// </summary>
            private void SetWaveformParameters()
            {
                if (QuantityMotorSpeed.Selected)
                {
                    double f = FrequencyParser.Value;
                    double a = AmplitudeParser.Value;
                    double o = OffsetParser.Value;
                    double r = RatioParser.Value;
                    if (!double.IsNaN(f) && !double.IsNaN(a) && !double.IsNaN(o) && !double.IsNaN(r))
                    {
                        // Amplitude and offset are converted from voltage to DAC counts for the 10
                        // V power-analyser DAC range. Frequency and ratio are used as they stand.
                        a = CASSY.VAToDA(a, CASSYRanges.PowerAnalyserDac10V);
                        o = CASSY.VAToDA(o, CASSYRanges.PowerAnalyserDac10V);
                        // Values that do not fit in an int fall back to 0, or 50 for the ratio.
                        // Values that do fit are rounded, for example a ratio of 50.4 becomes 50
                        // and 1e12 becomes 50. Frequency is never rounded.
                        a = (-2147483648.0 <= a && a <= 2147483647.0) ? Math.Round(a) : 0;
                        o = (-2147483648.0 <= o && o <= 2147483647.0) ? Math.Round(o) : 0;
                        r = (-2147483648.0 <= r && r <= 2147483647.0) ? Math.Round(r) : 50;
                        // Resends when the generator reports that init is not complete, or when
                        // any cached value differs. Otherwise repeated parses with identical
                        // results do nothing.
                        if ((FunctionGeneratorInitStatus != FunctionGeneratorInitStates.Complete) || (waveform != Waveform)
                            || (frequency != f) || (amplitude != a) || (offset != o) || (ratio != r))
                        {
                            waveform = Waveform;
                            frequency = f;
                            amplitude = (int)a;
                            offset = (int)o;
                            ratio = (int)r;
                            // Clearing the UserWaveform bit makes InitRange upload the sample
                            // array again. The Init bit is cleared as well, so the generator is
                            // restarted with the new parameters.
                            InitRange(FunctionGeneratorInitStatus & ~(FunctionGeneratorInitStates.UserWaveform | FunctionGeneratorInitStates.Init));
                        }
                    }
                }
            }
            #endregion

            #region Ranges/Measurements

            /// <summary>
            /// Speed quantity for this box. Its overrides tie range setup, measurement start and
            /// stop, and live waveform updates to the load-simulation box it wraps.
            /// </summary>
            private class NM7731900LoadSimulation : Box7731900.NM7731900<Box7731900LoadSimulation>
            {
                public NM7731900LoadSimulation(Box7731900LoadSimulation input)
                    : base(input)
                {
                }

                /// <summary>
                /// When selected, range setup is delegated entirely to the box's InitInputRange,
                /// which configures both load simulation and function generator.
                /// </summary>
                internal override void InitRange()
                {
                    if (Selected)
                    {
                        Input.InitInputRange();
                    }
                }

                internal override void SetMeasuredValue()
                {
                    base.SetMeasuredValue();

                    // In TimeMode, the waveform parameters are re-evaluated after each measured
                    // value. Changed parser results reach the generator, and unchanged ones are
                    // filtered out by the cache comparison.
                    if (Input.Mode == MtsLoadSimulationMode.TimeMode)
                    {
                        Input.SetWaveformParameters();
                    }
                }

                internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
                {
                    base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
                    try
                    {
                        // Load-simulation measurement starts after the base oscilloscope setup. A
                        // CASSYException here is swallowed, so oscilloscope initialization still
                        // succeeds.
                        MachineTestCASSY.LoadSimulationStartMeasurement(true);
                    }
                    catch (CASSYException)
                    {
                    }
                }
                internal override void StopMeasurement()
                {
                    base.StopMeasurement();
                    try
                    {
                        // Stops load-simulation measurement after the base stop. As at start, a
                        // CASSYException does not propagate.
                        MachineTestCASSY.LoadSimulationStartMeasurement(false);
                    }
                    catch (CASSYException)
                    {
                    }
                }

            }

            /// <summary>
            /// Selects the load-simulation function and pushes the mode, type and five load
            /// parameters stored in the fields, including those set by ReadAttribute. A
            /// CASSYException during this step still lets the function-generator setup below run.
            /// </summary>
            internal override void InitInputRange()
            {
                base.InitInputRange();

                try
                {
                    MachineTestCASSY.Function = MtsFunction.LoadSimulation;
                    MachineTestCASSY.LoadSimulationMode = mode;
                    MachineTestCASSY.LoadSimulationType = type;
                    SetLoad();
                }
                catch (CASSYException)
                {
                }

                // Uses the device's current init status, so stages the generator reports as
                // already done are skipped.
                InitRange(FunctionGeneratorInitStatus);
            }

            /// <summary>
            /// Runs in two stages, each gated by a status flag. A clear UserWaveform bit uploads a
            /// normalised sample array, and a clear Init bit sets the offset DAC and starts the
            /// generator. Both stages require the speed quantity to be selected and CASSY to be
            /// valid.
            /// </summary>
            internal void InitRange(FunctionGeneratorInitStates initStatus)
            {
                if (QuantityMotorSpeed.Selected && CASSY.Valid && ((initStatus & FunctionGeneratorInitStates.UserWaveform) == 0))
                {
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        // wafACHU is the DAC full-scale count for the 10 V power-analyser range
                        // and becomes the peak of the uploaded waveform.
                        double amax = 0, wafACHU = CASSY.GetADMax(CASSYRanges.PowerAnalyserDac10V);
                        double[] vals;
                        // File samples are used only when the last sent shape is File and samples
                        // are loaded; otherwise WaveformParser supplies Length points.
                        if ((waveform == MtsWaveforms.File) && fileSamples != null)
                        {
                            vals = new double[fileSamples.Count];
                        }
                        else
                        {
                            vals = new double[WaveformParser.Length];
                        }

                        short[] ws;
                        for (int i = 0; i < vals.Length; i++)
                        {
                            vals[i] = (waveform == MtsWaveforms.File) && fileSamples != null
                                ? fileSamples[i]
                                : WaveformParser.GetValue(i);
                            // A single NaN or infinite sample abandons the whole call, skipping
                            // the upload and the generator start. The finally block still restores
                            // the cursor.
                            if (double.IsInfinity(vals[i]) || double.IsNaN(vals[i]))
                                return;

                            amax = Math.Max(Math.Abs(vals[i]), amax);
                        }

                        ws = new short[vals.Length];
                        for (int i = 0; i < vals.Length; i++)
                        {
                            // Samples are scaled so the largest magnitude hits full scale. For
                            // example, with an example full scale of 2047, values 0.5, -2 and 1
                            // (peak 2) become 512, -2047 and 1024, since Math.Round rounds halves
                            // to even. An all-zero array stays all zeros.
                            ws[i] = (amax > 0) ? (short)Math.Round(wafACHU * vals[i] / amax) : (short)0;
                        }

                        (CASSY as IFunctionGenerator).SendWaveformArray(ws);
                    }
                    catch (CASSYException)
                    {
                    }
                    catch (NullReferenceException)
                    {
                    }
                    finally
                    {
                        // Restores the cursor on every exit from the upload stage, including the
                        // early return and swallowed exceptions.
                        Cursor.Current = Cursors.Default;
                    }
                }

                if (QuantityMotorSpeed.Selected && CASSY.Valid && ((initStatus & FunctionGeneratorInitStates.Init) == 0))
                {
                    try
                    {
                        IFunctionGenerator functionGenerator = CASSY as IFunctionGenerator;
                        // The offset is written to DAC 0 before the generator starts. With the
                        // User waveform, this is the only step taken in this stage.
                        functionGenerator.SetDac(0, CASSYRanges.PowerAnalyserDac10V, offset);
                        if (Waveform != MtsWaveforms.User)
                        {
                            // File maps to the generator's User shape so the uploaded samples are
                            // played. Other shapes are cast by numeric value, so MtsWaveforms and
                            // Waveforms must keep matching values for the shapes they share.
                            functionGenerator.InitFunctionGenerator(
                                (Waveform == MtsWaveforms.File) ? Waveforms.User : (Waveforms)Waveform,
                                frequency, amplitude, offset, ratio);
                        }
                    }
                    catch (CASSYException)
                    {
                    }
                    catch (NullReferenceException)
                    {
                    }
                }
            }

            /// <summary>
            /// When CASSY does not implement IFunctionGenerator, the cast yields null and the
            /// resulting NullReferenceException is caught. The method then reports Complete, so no
            /// stage is marked as pending.
            /// </summary>
            private FunctionGeneratorInitStates GetFunctionGeneratorInitStatus()
            {
                try
                {
                    return (CASSY as IFunctionGenerator).FunctionGeneratorInitStatus;
                }
                catch (NullReferenceException)
                {
                }

                return FunctionGeneratorInitStates.Complete;
            }

            public bool LoadSampleFile(string path)
            {
                return true;
            }
            #endregion
            #endregion
        }
    }
}
