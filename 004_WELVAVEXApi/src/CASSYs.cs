/*
 * Keeps an ordered list of CASSY units together with a shared CASSYIOs collection that holds their
 * inputs and outputs. Units enter the list through the constructors (empty, from a legacy
 * line-based file read with AnsiStreamReader, or from XML), through Scan, which drops stale units
 * and opens newly found ones, or through the Bluetooth methods. Additions go through Insert, which
 * picks the position, links the unit back to this list and registers its IOs; RemoveAt undoes all
 * of that and closes the unit. Write emits the unit list and then the IOs, the same order the XML
 * constructor reads them in. Start and stop calls for oscilloscopes and timers reach standalone
 * units one by one and each cascade once through its first unit.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Globalization;
using System.Xml;
using System.IO;
using System.ComponentModel;
using System.IO.Ports;
using Sockets.Plugin;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Diese Klasse ist die Basisklasse der Api. CASSYs ist geerbt von ReadOnlyCollection&lt;CASSY&gt;. Dabei werden
    /// alle physisch vorhandenen CASSY Einheiten in diese Liste eingetragen. Die Einträge in der Liste sind von den
    /// Klassen mit den konkreten CASSY Typen.
    /// </summary>
    public class CASSYs : ReadOnlyCollection<CASSY>, IDisposable
    {
        #region Construction / Destruction
        /// <summary>
        /// Öffentlicher Konstruktor, der eine Instanz dieser Klasse erstellt.
        /// </summary>
        public CASSYs() : base(new List<CASSY>())
        {
            // The value is static, so every new list resets it to 0.1 for all units; the
            // legacy-file constructor then overwrites MeanTime per unit at its end.
            CASSY.meanTime = 0.1;
            // Starts with an empty IO collection so Insert has somewhere to register IOs; the XML
            // constructors dispose it and replace it once their units are inserted.
            cassyios = new IOs.CASSYIOs();
            // Default search port; InsertNewOpenCascade tries a serial port only when this text
            // starts with "COM" or "/dev/tty", and otherwise goes straight to USB.
            CommPort = "USB";
        }
        /// <summary>
        /// Öffentlicher Konstruktor, der eine Instanz dieser Klasse aus der angegebenen Datei liest.
        /// </summary>
        /// <param name="reader">Datei zum Lesen.</param>
        /// <param name="writer">Writer für Blockmeldungen.</param>
        /// <param name="fileVersion">Dateiversion.</param>
        /// <param name="meanTime">Messzeit.</param>
        /// <param name="readCalculatedQuantity">Callback für Einlesen einer physikalischen Größe.</param>
        /// <param name="mcaSettings">Empfängt die Einstellungen der MCA Eingänge, die eingelesen wurden.</param>
        public CASSYs(AnsiStreamReader reader, TextWriter writer, int fileVersion, double meanTime, ReadCalculatedQuantity readCalculatedQuantity, Collection<IOs.AnsiMcaSettings> mcaSettings) : this()
        {
            // The header line's first parameter is the number of blocks that follow; it is peeked
            // before the line is consumed, since the line is forwarded to the writer unchanged.
            int count = reader.PeekParameterAsInt(0);
            // Counts MCA blocks so that each one gets the next run index, 0, 1, 2 and so on, in
            // file order.
            int mcaIndex = 0;
            writer.WriteLine(reader.ReadLine()); // erste Zeile einfach weiterleiten
            for (int i = 0; i < count; i++)
            {
                // Only peeked: each handler below peeks further parameters of the same line and
                // calls ReadLine itself, so the type line must still be current when it is called.
                int type = reader.PeekParameterAsInt();
                switch (type)
                {
                    // These codes are skipped by consuming only their first line; no unit or IO is
                    // created for them.
                    case 25:
                    case 27:
                    case 28:
                    case 29:
                    case 30:
                    case 31:
                    case 32:
                    case 33:
                    case 34:
                    case 36:
                        reader.ReadLine();
                        break;
                    // Type -1 is read as a profi input, types 1 and 2 as outputs, 5 as a relay
                    // source and 6 and 7 as digital IOs.
                    case -1:
                        ReadProfiInput(reader, writer);
                        break;
                    case 1:
                        ReadPowerProfiOutput(reader, writer, fileVersion);
                        break;
                    case 2:
                        ReadProfiOutputY(reader, writer);
                        break;
                    case 5:
                        ReadRelaySource(reader, writer);
                        break;
                    case 6:
                    case 7:
                        ReadProfiDigitalIO(reader, writer);
                        break;
                    // Calculated quantities need the position of the newest selected quantity and
                    // a gate time, both derived from the IOs read so far.
                    case 10:
                    case 12:
                    case 15:
                    case 16:
                        // Starts at -1 so the sum ends as a zero-based position: IOs with 2 and 3
                        // selected quantities give -1 + 2 + 3 = 4; with none selected it stays -1
                        // and gateTime stays 1.
                        int index = -1;
                        double gateTime = 1;
                        foreach (IOs.CASSYIO cassyio in CASSYIOs)
                        {
                            if (cassyio.SelectedQuantities.Count > 0)
                            {
                                index += cassyio.SelectedQuantities.Count;
                                // Only the last selected quantity of each IO is checked, so
                                // gateTime ends up from the last IO that has any selection; a
                                // quantity without IGateTime gives 1.
                                IOs.IGateTime igt = cassyio.SelectedQuantities[cassyio.SelectedQuantities.Count - 1] as IOs.IGateTime;
                                gateTime = igt != null ? igt.GateTime : 1;
                            }
                        }
                        // The callback gets the reader on the type line and must consume the block
                        // itself.
                        readCalculatedQuantity(type, reader, writer, index, gateTime);
                        break;
                    case 14:
                        // The settings returned by the MCA IO are handed to the caller through the
                        // mcaSettings collection, in file order.
                        mcaSettings.Add(ReadMCAInput(reader, writer, mcaIndex++));
                        break;
                    case 22:
                        // Codes 22, 23, 24, 26, 35 and 37 to 40 are devices that have their own
                        // unit; ReadCommDeviceInput reuses a unit of the matching class type or
                        // creates one.
                        ReadCommDeviceInput(reader, writer, CASSYTypes.Ascii);
                        break;
                    case 23:
                        ReadCommDeviceInput(reader, writer, CASSYTypes.Balance);
                        break;
                    case 24:
                        ReadCommDeviceInput(reader, writer, CASSYTypes.Irpd);
                        break;
                    case 26:
                        ReadCommDeviceInput(reader, writer, CASSYTypes.TempLogger);
                        break;
                    case 35:
                        ReadCommDeviceInput(reader, writer, CASSYTypes.VideoCom);
                        break;
                    case 37:
                        ReadCommDeviceInput(reader, writer, CASSYTypes.Photometer6673491);
                        break;
                    case 38:
                        ReadCommDeviceInput(reader, writer, CASSYTypes.RotatingAntennaPlatform);
                        break;
                    case 39:
                        ReadCommDeviceInput(reader, writer, CASSYTypes.Photometer6673493);
                        break;
                    case 40:
                        ReadCommDeviceInput(reader, writer, CASSYTypes.Mfa2001);
                        break;
                    default:
                        // Every unlisted code, including 0, is read as a sensor input and the code
                        // itself is passed on as the sensor box.
                        ReadSensorInput(reader, writer);
                        break;
                }
            }
            // Applied after all blocks, so the caller's meanTime replaces anything the units got
            // while reading.
            foreach (CASSY cassy in Items) // oldMeanTimes auf alle überschreiben
                cassy.MeanTime = meanTime;
        }
        /// <summary>
        /// A sensor block is two lines: type, gate time, delay and an optional head type on the
        /// first; module number (1-based) and the old AB channel on the second. The second line is
        /// only peeked, so the IO's Read receives the reader still on it.
        /// </summary>
        private void ReadSensorInput(AnsiStreamReader reader, TextWriter writer)
        {
            int type = reader.PeekParameterAsInt();
            double gateTime = reader.PeekParameterAsDouble(1);
            double delay = reader.PeekParameterAsDouble(2);
            // Without a fourth parameter the head type defaults to 1, which GetCASSYFromOldIndexes
            // maps to CASSYTypes.Sensor.
            int lead = reader.PeekParameterCount > 3 ? reader.PeekParameterAsInt(3) : 1;
            reader.ReadLine();
            int module = reader.PeekParameterAsInt();
            int ab = reader.PeekParameterAsInt(1);
            // Creates missing units up to the module number if needed, so a block for module 3 in
            // an empty list adds three units.
            CASSY cassy = GetCASSYFromOldIndexes(lead, module);
            CASSYIOFromQuantityIndex(cassy, ab, type).Read(reader, gateTime, delay, writer);
        }
        /// <summary>
        /// Unlike the other handlers, module and AB come from parameters 1 and 2 of the type line
        /// itself, with no ReadLine before them, and the head type is fixed to 1.
        /// </summary>
        private IOs.AnsiMcaSettings ReadMCAInput(AnsiStreamReader reader, TextWriter writer, int runIndex)
        {
            int module = reader.PeekParameterAsInt(1);
            int ab = reader.PeekParameterAsInt(2);
            CASSY cassy = GetCASSYFromOldIndexes(1, module);
            // The hex constant is passed as the sensor box used should the IO have to be recreated
            // in CASSYIOFromQuantityIndex.
            return CASSYIOFromQuantityIndex(cassy, ab, 0x7ff1a).Read(reader, writer, runIndex);
        }
        /// <summary>
        /// A relay block carries its boolean state and a symbol on the type line and module and
        /// channel on the next line; head type 1 is used.
        /// </summary>
        private void ReadRelaySource(AnsiStreamReader reader, TextWriter writer)
        {
            bool value = reader.PeekParameterAsBoolean(1);
            string symbol = reader.PeekParameterAsString(2);
            reader.ReadLine();
            int module = reader.PeekParameterAsInt();
            int pio = reader.PeekParameterAsInt(1);
            CASSY cassy = GetCASSYFromOldIndexes(1, module);
            CASSYIOFromQuantityIndex(cassy, pio, 0).Read(reader, value, symbol, writer);
        }
        /// <summary>
        /// A power/profi output block: the type line holds range, single-shot flag, waveform,
        /// frequency, amplitude, offset and ratio, then parameter references and a formula
        /// depending on fileVersion; the next line holds module and AB.
        /// </summary>
        private void ReadPowerProfiOutput(AnsiStreamReader reader, TextWriter writer, int fileVersion)
        {
            bool smallRange = reader.PeekParameterAsBoolean(1);
            bool singleShot = reader.PeekParameterAsBoolean(2);
            Waveforms waveform = (Waveforms)reader.PeekParameterAsInt(3);
            double frequency = reader.PeekParameterAsDouble(4);
            // Stored amplitude and offset are scaled by range: a stored 1000 becomes 0.5 with
            // smallRange and 5 without; offset uses the same divisors.
            double amplitude = reader.PeekParameterAsDouble(5) / (smallRange ? 2000 : 200);
            double offset = reader.PeekParameterAsDouble(6) / (smallRange ? 2000 : 200);
            double ratio = reader.PeekParameterAsDouble(7);
            // -1 means the value is not bound to a parameter, so the plain number is used in the
            // formula below.
            int frequencyParameter = -1;
            int amplitudeParameter = -1;
            int offsetParameter = -1;
            int ratioParameter = -1;
            string waveformFormula = "";
            // Files before version 3 have only an optional formula at parameter 8; version 3 and
            // later carry four parameter references at 8 to 11 and the formula at 12.
            if (fileVersion < 3)
            {
                if (reader.PeekParameterCount > 8)
                    waveformFormula = reader.PeekParameterAsString(8);
            }
            else
            {
                frequencyParameter = reader.PeekParameterAsInt(8);
                amplitudeParameter = reader.PeekParameterAsInt(9);
                offsetParameter = reader.PeekParameterAsInt(10);
                ratioParameter = reader.PeekParameterAsInt(11);
                waveformFormula = reader.PeekParameterAsString(12);
            }
            // An empty or whitespace-only formula is replaced by "0", so the waveform parser never
            // gets an empty formula.
            if (waveformFormula.Trim() == string.Empty)
                waveformFormula = "0";
            reader.ReadLine();
            int module = reader.PeekParameterAsInt();
            int ab = reader.PeekParameterAsInt(1);
            // AB 0 selects old head type 2 (CASSYTypes.Power), any other AB head type 4
            // (CASSYTypes.Profi).
            CASSY cassy = GetCASSYFromOldIndexes(ab == 0 ? 2 : 4, module);
            IOs.CASSYIO cassyio = CASSYIOFromQuantityIndex(cassy, ab, 0);
            // Read runs first with gate time 1 and delay 0; the waveform settings are only applied
            // when the returned IO's AB is not 1, and then through the IO looked up before the
            // call, cast to CASSYWaveformIO.
            if (cassyio.Read(reader, 1, 0, writer).AB != 1)
            {
                IOs.CASSYWaveformIO cassyWaveformIO = cassyio as IOs.CASSYWaveformIO;
                cassyWaveformIO.SingleShot = singleShot;
                cassyWaveformIO.Waveform = waveform;
                cassyWaveformIO.WaveformParser.Formula = waveformFormula;
                // Each formula is either the number formatted with G4 in the current culture (50
                // gives "50", 1234.56 gives "1235", 0.5 gives "0,5" under a German culture) or "#"
                // followed by the parameter index, such as "#3".
                cassyWaveformIO.FrequencyParser.Formula = string.Format(CultureInfo.CurrentCulture, frequencyParameter < 0 ? "{0:G4}" : "#{0}", frequencyParameter < 0 ? frequency : frequencyParameter);
                cassyWaveformIO.AmplitudeParser.Formula = string.Format(CultureInfo.CurrentCulture, amplitudeParameter < 0 ? "{0:G4}" : "#{0}", amplitudeParameter < 0 ? amplitude : amplitudeParameter);
                cassyWaveformIO.OffsetParser.Formula = string.Format(CultureInfo.CurrentCulture, offsetParameter < 0 ? "{0:G4}" : "#{0}", offsetParameter < 0 ? offset : offsetParameter);
                cassyWaveformIO.RatioParser.Formula = string.Format(CultureInfo.CurrentCulture, ratioParameter < 0 ? "{0:G4}" : "#{0}", ratioParameter < 0 ? ratio : ratioParameter);
            }
        }
        /// <summary>
        /// A profi input block: gate time and delay on the type line, module and AB on the next;
        /// the unit is looked up with head type 4.
        /// </summary>
        private void ReadProfiInput(AnsiStreamReader reader, TextWriter writer)
        {
            double gateTime = reader.PeekParameterAsDouble(1);
            double delay = reader.PeekParameterAsDouble(2);
            reader.ReadLine();
            int module = reader.PeekParameterAsInt();
            int ab = reader.PeekParameterAsInt(1);
            CASSY cassy = GetCASSYFromOldIndexes(4, module);
            CASSYIOFromQuantityIndex(cassy, ab, 0).Read(reader, gateTime, delay, writer);
        }
        /// <summary>
        /// A profi output block: a symbol on the type line, module and channel on the next; Read
        /// gets the value false with that symbol.
        /// </summary>
        private void ReadProfiOutputY(AnsiStreamReader reader, TextWriter writer)
        {
            string symbol = reader.PeekParameterAsString(1);
            reader.ReadLine();
            int module = reader.PeekParameterAsInt();
            int pio = reader.PeekParameterAsInt(1);
            CASSY cassy = GetCASSYFromOldIndexes(4, module);
            CASSYIOFromQuantityIndex(cassy, pio, 0).Read(reader, false, symbol, writer);
        }
        /// <summary>
        /// Read profi digital input/output of file.
        /// </summary>
        /// <param name="reader">Datei zum Lesen.</param>
        /// <param name="writer">Writer für Blockmeldungen.</param>
        private void ReadProfiDigitalIO(AnsiStreamReader reader, TextWriter writer)
        {
            reader.ReadLine();
            int module = reader.PeekParameterAsInt();
            int pio = reader.PeekParameterAsInt(1);
            CASSY cassy = GetCASSYFromOldIndexes(4, module);
            CASSYIOFromQuantityIndex(cassy, pio, 0).Read(reader, 1, 0, writer);
        }
        /// <summary>
        /// The first unit of the requested class type is reused, so several blocks of the same
        /// device type share one unit; only when none exists is a new one created with no left
        /// neighbour and inserted.
        /// </summary>
        private void ReadCommDeviceInput(AnsiStreamReader reader, TextWriter writer, CASSYTypes type)
        {
            reader.ReadLine();
            CASSY cassy = null;
            foreach (CASSY c in Items)
            {
                if (c.CASSYClassType == type)
                {
                    cassy = c;
                    break;
                }
            }
            if (cassy == null)
            {
                cassy = Create(type, null);
                Insert(cassy);
            }
            // Comm devices are addressed at AB 0 and sensor box 0.
            CASSYIOFromQuantityIndex(cassy, 0, 0).Read(reader, 1, 0, writer);
        }
        /// <summary>
        /// Maps an old head-type number through the headElement table and returns the unit at the
        /// 1-based module position, creating units until the list holds enough head units. Example:
        /// empty list, type 1, module 2 creates two CASSYTypes.Sensor units and returns Items[1].
        /// module must be at least 1, since the result is Items[module - 1].
        /// </summary>
        private CASSY GetCASSYFromOldIndexes(int type, int module)
        {
            CASSYTypes[] headElement = { CASSYTypes.None, CASSYTypes.Sensor, CASSYTypes.Power, CASSYTypes.Unknown, CASSYTypes.Profi, CASSYTypes.Display, CASSYTypes.Mobile, CASSYTypes.Pocket, CASSYTypes.Jwm, CASSYTypes.NetAna, CASSYTypes.UmiP, CASSYTypes.XRay, CASSYTypes.XRay2, CASSYTypes.UmiC, CASSYTypes.UmiB, CASSYTypes.Unknown };
            // The count is rebuilt after each insertion because only units whose class type
            // appears in headElement count as modules.
            for (; ; )
            {
                int modules = 0;
                foreach (CASSY c in Items)
                {
                    foreach (CASSYTypes h in headElement)
                    {
                        if (c.CASSYClassType == h)
                        {
                            ++modules;
                            break;
                        }
                    }
                }
                // The returned unit is picked by position in the whole list, not among head units
                // only.
                if (modules >= module)
                    break;
                // The new unit gets the current last unit as its left neighbour.
                CASSY previous = Count > 0 ? Items[Count - 1] : null;
                CASSY newCASSY = Create(headElement[type], previous);
                // Create returns null for any type it does not support, and the file load then
                // fails with FileLoadException.
                if (newCASSY == null)
                    throw new FileLoadException();
                Insert(newCASSY);
            }
            return Items[module - 1];
        }
        /// <summary>
        /// Converts an AB channel from the old file numbering to the current one for the unit's
        /// class type, finds the IO with CASSYIOs[cassy, ab] and returns it, recreating it first if
        /// it has no selected quantities.
        /// </summary>
        private IOs.CASSYIO CASSYIOFromQuantityIndex(CASSY cassy, int ab, int sensorBox)
        {
            switch (cassy.CASSYClassType)
            {
                case CASSYTypes.Sensor: // sensor-CASSY
                    if (ab == 3) // conductivity changed to temperature?
                        ab = 2;  // old AB for temperature
                    break;
                // Profi examples: 1 becomes 0, 2 and 3 become 1, 4 becomes 2 and 5 becomes 3; the
                // tests run in order, so a value already changed to 0 or 1 is not changed again.
                case CASSYTypes.Profi: // profi-CASSY
                    if (ab == 1) // input A changed to timer A?
                        ab = 0;  // old AB for input A
                    if (ab == 2 || ab == 3) // output A/B?
                        ab = 1;  // old AB for output
                    if (ab > 3) // input B and following?
                        ab -= 2; // remove old AB for output
                    break;
                case CASSYTypes.Pocket: // akkuCASSY
                    ab = 0; // old AB for voltage
                    break;
                case CASSYTypes.Jwm: // Jahresmarke
                    ab = 0; // old AB for voltage
                    sensorBox = 0; // old sensor box for voltage
                    break;
                default: // other CASSYs don't need correction of AB parameter
                    break;
            }
            // The IO is located by its position so that it can be replaced in place below.
            int position = CASSYIOs.IndexOf(CASSYIOs[cassy, ab]);
            // An IO named in the file but with no selected quantity is replaced by a new one built
            // with the given sensor box; the false argument is passed unchanged to
            // IOs.CASSYIO.Create.
            if (CASSYIOs[position].SelectedQuantities.Count == 0) // Quantity not enabled but contained in file?
                CASSYIOs[position] = IOs.CASSYIO.Create(cassy, ab, sensorBox, false); // Quantity work-around and enable it too
            // Returned from the collection again, so the caller gets the replacement when one was
            // made.
            return CASSYIOs[position];
        }
        /// <summary>
        /// Öffentlicher Konstruktor, der für eine einzelne CASSY Einheit informationen einliest.
        /// </summary>
        /// <param name="xml">Datei zum Lesen.</param>
        /// <param name="cassyType">Typ der CASSY.</param>
        /// <param name="boardType">Boardversion</param>
        public CASSYs(XmlReader xml, CASSYTypes cassyType, BoardTypes boardType) : this()
        {
            CASSY cassy = Create(cassyType, null);
            if (cassy == null)
                throw new FileLoadException();
            cassy.BoardType = boardType;
            Insert(cassy);
            cassyios.Dispose();
            cassyios = new IOs.CASSYIOs(xml, this, true);
        }
        /// <summary>
        /// Öffentlicher Konstruktor, der für eine einzelne CASSY Einheit informationen einliest.
        /// </summary>
        /// <param name="xml">Datei zum Lesen.</param>
        /// <param name="cassyType">Typ der CASSY.</param>
        /// <param name="cassyios">CASSYIOs von LD02 lesen.</param>
        public CASSYs(XmlReader xml, CASSYTypes cassyType, IOs.CASSYIOs cassyios) : this()
        {
            CASSY cassy = Create(cassyType, null);
            if (cassy == null)
                throw new FileLoadException();
            Insert(cassy);
            this.cassyios.Dispose();
            this.cassyios = cassyios;
            cassyios.Read(xml, this, true);
        }
        /// <summary>
        /// Öffentlicher Konstruktor, der eine Instanz dieser Klasse aus einer xml Datei erzeugt.
        /// </summary>
        /// <param name="xml">Einzulesende Datei.</param>
        public CASSYs(XmlReader xml) : this()
        {
            // If the reader is not already on "cassys", it moves forward to the next sibling of
            // that name.
            if (xml.Name != "cassys")
                xml.ReadToNextSibling("cassys");
            // An empty element means no units; Skip moves past it and the IO collection is still
            // read below.
            if (xml.IsEmptyElement)
                xml.Skip();
            else
            {
                int count = XmlConvert.ToInt32(xml.GetAttribute("count"));
                xml.ReadStartElement();
                // The loop runs count times regardless of how many children are present.
                for (int i = 0; i < count; ++i)
                {
                    if (xml.Name != "cassy")
                        xml.ReadToNextSibling("cassy");
                    // These defaults match the values Write omits, so a unit without attributes
                    // gets board Unknown, 38400 baud, 8 data bits, parity 0 and visible LEDs.
                    BoardTypes boardType = BoardTypes.Unknown;
                    int baudRate = 38400;
                    int dataBits = 8;
                    int parity = 0;
                    bool ledsVisible = true;
                    for (int j = 0; j < xml.AttributeCount; j++)
                    {
                        xml.MoveToAttribute(j);
                        // Unrecognized attribute names are ignored.
                        switch (xml.Name)
                        {
                            case "board":
                                boardType = (BoardTypes)xml.ReadContentAsInt();
                                break;
                            case "baudrate":
                                baudRate = xml.ReadContentAsInt();
                                break;
                            case "bytesize":
                                dataBits = xml.ReadContentAsInt();
                                break;
                            case "parity":
                                parity = xml.ReadContentAsInt();
                                break;
                            case "leds":
                                ledsVisible = (bool)xml.ReadContentAsBoolean();
                                break;
                        }
                    }
                    // MoveToContent moves from the last attribute back to the owning element, so
                    // ReadElementContentAsInt reads the type text and leaves the reader after the
                    // element.
                    xml.MoveToContent();
                    int type = xml.ReadElementContentAsInt();
                    // Units are created left to right, each with the last unit in the list as its
                    // left neighbour.
                    CASSY previous = Count > 0 ? Items[Count - 1] : null;
                    CASSY newCASSY = Create((CASSYTypes)type, previous);
                    if (newCASSY == null)
                        throw new FileLoadException();
                    newCASSY.BoardType = boardType;
                    newCASSY.BaudRate = baudRate;
                    newCASSY.DataBits = dataBits;
                    // The stored integer is cast to System.IO.Ports.Parity.
                    newCASSY.Parity = (Parity)parity;
                    // LED visibility applies only to units that implement ILeds.
                    ILeds iled = newCASSY as ILeds;
                    if (iled != null)
                        iled.LedsVisible = ledsVisible;
                    Insert(newCASSY);
                }
                xml.ReadEndElement();
            }
            cassyios.Dispose();
            cassyios = new IOs.CASSYIOs(xml, this, false);
        }
        /// <summary>
        /// Schreibt die Instanz der Klasse in einen Xml Writer.
        /// </summary>
        /// <param name="xml">Writer für Ergebnis.</param>
        public void Write(XmlWriter xml)
        {
            xml.WriteStartElement("cassys");
            xml.WriteAttributeString("count", XmlConvert.ToString(Count));
            foreach (CASSY i in Items)
            {
                xml.WriteStartElement("cassy");
                // Attributes are written only when they differ from the constructor's defaults, so
                // reading back restores the same values.
                if (i.BoardType != BoardTypes.Unknown)
                    xml.WriteAttributeString("board", XmlConvert.ToString((int)i.BoardType));
                if (i.BaudRate != 38400)
                    xml.WriteAttributeString("baudrate", XmlConvert.ToString(i.BaudRate));
                if (i.DataBits != 8)
                    xml.WriteAttributeString("bytesize", XmlConvert.ToString(i.DataBits));
                if (i.Parity != Parity.None)
                    xml.WriteAttributeString("parity", XmlConvert.ToString((int)i.Parity));
                ILeds iled = i as ILeds;
                if (iled != null)
                {
                    // Only hidden LEDs are written; visible is the default.
                    if (!iled.LedsVisible)
                        xml.WriteAttributeString("leds", XmlConvert.ToString(iled.LedsVisible));
                }
                xml.WriteValue((int)i.CASSYClassType);
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
            CASSYIOs.Write(xml, this);
        }
        /// <summary>
        /// Gibt den Speicher dieser Instanz der Klasse frei.
        /// </summary>
        public void Dispose() // IDisposable
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Gibt den Speicher dieser Instanz der Klasse frei.
        /// </summary>
        /// <param name="disposing">Gibt an, ob der Speicher freigegeben wird.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                EnableDeviceChangedEvents = false;
                cassyios.Dispose();
                if (RememberOpenCASSYs)
                {
                    foreach (CASSY c in Items)
                    {
                        if (c.IsOpen)
                            oldOpenCASSYs.Add(c);
                        else
                            c.Dispose();
                    }
                }
                else
                {
                    foreach (CASSY c in Items)
                        c.Dispose();
                }
                // The list is emptied either way, so a disposed instance holds no units.
                Items.Clear();
            }
        }
        #endregion
        #region static creation methods
        /// <summary>
        /// Erzeugt eine neue CASSY Instanz von gegebenem Typ.
        /// </summary>
        /// <param name="cassyType">Typ der CASSY.</param>
        /// <param name="leftCASSY">Links benachbarte CASSY oder null.</param>
        /// <returns>Instanz der erzeugten CASSY oder null, wenn der Typ nicht unterstützt wird.</returns>
        public static CASSY Create(CASSYTypes cassyType, CASSY leftCASSY)
        {
            switch (cassyType)
            {
                case CASSYTypes.Sensor:
                    return new SensorCASSY(leftCASSY);
                case CASSYTypes.Sensor2:
                    return new SensorCASSY2(leftCASSY);
                case CASSYTypes.Mobile2:
                    return new MobileCASSY2();
                case CASSYTypes.PowerAnalyser:
                    return new PowerAnalyser();
                case CASSYTypes.MachineTest:
                    return new MachineTestCASSY();
                default:
                    return null;
            }
        }
        /// <summary>
        /// Opens the probe unit and reads its CASSYType up to three times; the first supported type
        /// gives a new unit that takes over the probe's port through TakePortFrom. If no try
        /// succeeds, the probe is closed and null returned.
        /// </summary>
        private static CASSY CreateOpen(CASSY cassy)
        {
            CASSY newCASSY = null;
            cassy.Open();
            for (int index = 0; index < 3; ++index)
            {
                CASSYTypes type = cassy.CASSYType;
                if (type != CASSYTypes.None)
                {
                    newCASSY = Create(type, null);
                    if (newCASSY != null)
                    {
                        newCASSY.TakePortFrom(cassy);
                        return newCASSY;
                    }
                }
            }
            cassy.Close();
            return null;
        }
        /// <summary>
        /// Erzeugt eine neue CASSY Instanz von gegebenem Typ.
        /// </summary>
        /// <param name="cassyType">Typ der CASSY.</param>
        /// <param name="bluetoothAddress">Bluetooth Adresse der CASSY.</param>
        /// <returns>Instanz der erzeugten CASSY.</returns>
        public static CASSY Create(CASSYTypes cassyType, long bluetoothAddress)
        {
            CASSY newCASSY = Create(cassyType, null);
            if (newCASSY != null)
            {
                newCASSY.Connection = Connection.Bluetooth;
                newCASSY.BluetoothAddress = bluetoothAddress;
            }
            return newCASSY;
        }
        /// <summary>
        /// Returns true only when ScanThis allows the type, Create supports it and Open succeeds;
        /// Scan calls it in a loop, so each success adds one unit and the first failure ends the
        /// loop.
        /// </summary>
        private bool InsertNewOpen(CASSYTypes cassyType, TcpSocketClient endPoint)
        {
            if (ScanThis(cassyType))
            {
                CASSY newCASSY = Create(cassyType, null);
                if (newCASSY != null)
                {
                    // A non-null endpoint only switches the connection to LAN; the endpoint itself
                    // is not used further here.
                    if (endPoint != null)
                        newCASSY.Connection = Connection.Lan;
                    if (newCASSY.Open())
                    {
                        newCASSY.GetCASSYType();
                        Insert(newCASSY);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Finds the first unit of a cascade, then extends every cascade downward. A probe of the
        /// first generation tries the serial port, then USB, then LAN when an endpoint is given;
        /// failing that, a second-generation probe is tried. Each probe is disposed when its using
        /// block ends.
        /// </summary>
        private bool InsertNewOpenCascade(TcpSocketClient endPoint)
        {
            bool changed = false;
            if (ScanCASSYs)
            {
                CASSY cassy1 = null;
                using (CASSY ucassy = new CASSY(Pids.CASSY))
                {
                    if (CommPort.StartsWith("COM", StringComparison.OrdinalIgnoreCase) ||
                        CommPort.StartsWith("/dev/tty", StringComparison.Ordinal)) // PortName (COMx/com/tty)
                    {
                        bool use = false;
                        // The serial port is tried only when no cascade's first unit is Valid.
                        foreach (List<CASSY> cascade in Cascades) // already used CASSYS
                        {
                            if (cascade[0].Valid)
                            {
                                use = true;
                                break;
                            }
                        }
                        if (!use)
                        {
                            ucassy.CommPort = CommPort;
                            cassy1 = CreateOpen(ucassy);
                        }
                    }
                    if (cassy1 == null) // no cascadable CASSY found
                    {
                        ucassy.CommPort = "USB"; // USB-identifier (USB or hex address)
                        cassy1 = CreateOpen(ucassy);
                    }
                    if (cassy1 == null && endPoint != null) // no USB CASSY either
                    {
                        ucassy.Connection = Connection.Lan;
                        cassy1 = CreateOpen(ucassy);
                    }
                }
                if (cassy1 == null) // no USB CASSY found
                {
                    // second generation?
                    using (CASSY ucassy = new CASSY(Pids.CASSY2))
                    {
                        cassy1 = CreateOpen(ucassy);
                    }
                }
                // The found first unit's type is read before Insert so it can be placed by its
                // Mutex and Index.
                if (cassy1 != null)
                {
                    cassy1.GetCASSYType();
                    changed |= Insert(cassy1);
                }
                // Cascades is built once for this loop, so units inserted during it do not extend
                // the enumeration.
                foreach (List<CASSY> cascade in Cascades) // run over cascades
                {
                    CASSY last = cascade[cascade.Count - 1]; // get last CASSY in cascade
                    // Extension stops when the last unit is closed, when its Index reaches 8, or
                    // when Create cannot build the probed type.
                    while (last != null && last.IsOpen && last.Index < 8) // insert all beneath last
                    {
                        // A probe built relative to the last unit reports the type of the next
                        // position; the probe itself is disposed at once.
                        using (CASSY p = new CASSY(last, 1))
                        {
                            last = Create(p.CASSYType, last);
                        }
                        if (last != null)
                        {
                            last.GetCASSYType();
                            changed |= Insert(last);
                        }
                    }
                }
            }
            return changed;
        }
        /// <summary>
        /// Fügt eine neue CASSY Instanz ein.
        /// </summary>
        /// <param name="cassy">Hinzuzufügende Instanz.</param>
        /// <returns>True, wenn die Instanz eingefügt werden konnte, sonst false.</returns>
        public bool Insert(CASSY cassy)
        {
            if (cassy != null)
            {
                for (int k = 0; k < Count; ++k)
                {
                    if (Items[k].IsCascadeable)
                    {
                        if (Items[k].Mutex == cassy.Mutex)
                        {
                            Insert(k + cassy.Index - 1, cassy);
                            return true;
                        }
                    }
                    else
                    {
                        CASSYTypes type1 = Items[k].CASSYClassType;
                        CASSYTypes type2 = cassy.CASSYClassType;
                        if (type1 == CASSYTypes.Pocket2)
                            type1 = CASSYTypes.Pocket;
                        if (type2 == CASSYTypes.Pocket2)
                            type2 = CASSYTypes.Pocket;
                        if (type1 > type2)
                        {
                            Insert(k, cassy);
                            return true;
                        }
                    }
                }
                if (cassy.IsCascadeable)
                    Insert(0, cassy);
                else
                    Insert(Count, cassy);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Inserts into the raw list and wires the unit in: back reference, IO registration next to
        /// the unit now after it (null when it is last, since Count already includes the new unit)
        /// and ConfigChanged forwarding.
        /// </summary>
        private void Insert(int i, CASSY cassy)
        {
            Items.Insert(i, cassy);
            cassy.CASSYs = this;
            cassy.InsertAllCASSYIO(CASSYIOs, i < Count - 1 ? Items[i + 1] : null);
            cassy.ConfigChanged += new EventHandler(cassy_ConfigChanged);
        }
        /// <summary>
        /// Reverse of the indexed Insert: unhooks the event (a new delegate for the same method and
        /// target removes the earlier one), clears the back reference, drops the unit's IOs, closes
        /// it and removes it. The unit is closed, not disposed.
        /// </summary>
        private void RemoveAt(int i)
        {
            Items[i].ConfigChanged -= new EventHandler(cassy_ConfigChanged);
            Items[i].CASSYs = null;
            foreach (IOs.CASSYIO cassyio in CASSYIOs.GetItemsOf(Items[i]))
                CASSYIOs.Remove(cassyio);
            Items[i].Close();
            Items.RemoveAt(i);
        }
        /// <summary>
        /// Does nothing when the unit is not in the list.
        /// </summary>
        private void Remove(CASSY cassy)
        {
            int index = IndexOf(cassy);
            if (index >= 0)
                RemoveAt(index);
        }
        /// <summary>
        /// Swaps two units and moves each one's IOs along with it. Trace with cassy1 at 0 and
        /// cassy2 at 2: insert cassy1 at 2, drop the old entry at 3 (cassy2), insert cassy2 at 0,
        /// drop the entry at 1 (old cassy1), giving cassy2, x, cassy1. The same steps also work
        /// when index1 is greater. Indexes and cascades are not renumbered here.
        /// </summary>
        internal void Exchange(CASSY cassy1, CASSY cassy2)
        {
            int index1 = Items.IndexOf(cassy1);
            int index2 = Items.IndexOf(cassy2);
            ReadOnlyCollection<IOs.CASSYIO> items1 = CASSYIOs.GetItemsOf(cassy1);
            ReadOnlyCollection<IOs.CASSYIO> items2 = CASSYIOs.GetItemsOf(cassy2);
            Items.Insert(index2, cassy1);
            foreach (IOs.CASSYIO item in items1)
            {
                CASSYIOs.Remove(item);
                CASSYIOs.Insert(Items[index2 + 1], item);
            }
            Items.RemoveAt(index2 + 1);
            Items.Insert(index1, cassy2);
            foreach (IOs.CASSYIO item in items2)
            {
                CASSYIOs.Remove(item);
                CASSYIOs.Insert(Items[index1 + 1], item);
            }
            Items.RemoveAt(index1 + 1);
            OnDeviceChanged();
        }
        #endregion
        #region event handler
        /// <summary>
        /// Passes a unit's ConfigChanged on to this list's subscribers with the unit as sender.
        /// </summary>
        private void cassy_ConfigChanged(object sender, EventArgs e)
        {
            if (ConfigChanged != null)
                ConfigChanged(sender, e);
        }
        #endregion
        #region private helper methods
        /// <summary>
        /// Splits the cascadeable units, in list order, into cascades, starting a new one at each
        /// unit with Index 1 once the current one is non-empty. Indexes 1, 2, 1, 2, 3 give two
        /// cascades, [1, 2] and [1, 2, 3]. Non-cascadeable units are skipped and an empty list
        /// gives no cascades.
        /// </summary>
        private List<List<CASSY>> GetCascades()
        {
            List<List<CASSY>> cascades = new List<List<CASSY>>();
            List<CASSY> cascade = new List<CASSY>();
            foreach (CASSY cassy in Items)
            {
                if (cassy.IsCascadeable)
                {
                    if (cascade.Count > 0 && cassy.Index == 1)
                    {
                        cascades.Add(cascade);
                        cascade = new List<CASSY>();
                    }
                    cascade.Add(cassy);
                }
            }
            if (cascade.Count > 0)
                cascades.Add(cascade);
            return cascades;
        }
        /// <summary>
        /// Collects the units that report a graphic, in list order, into a new list on every call.
        /// </summary>
        private List<CASSY> GetGraphicCASSYs()
        {
            List<CASSY> cassys = new List<CASSY>();
            foreach (CASSY cassy in Items)
            {
                if (cassy.HasGraphic)
                    cassys.Add(cassy);
            }
            return cassys;
        }
        /// <summary>
        /// Like GetGraphicCASSYs but also requires the unit to be Valid.
        /// </summary>
        private List<CASSY> GetValidGraphicCASSYs()
        {
            List<CASSY> cassys = new List<CASSY>();
            foreach (CASSY cassy in Items)
            {
                if (cassy.Valid && cassy.HasGraphic)
                    cassys.Add(cassy);
            }
            return cassys;
        }
        /// <summary>
        /// First refreshes ranges and calibration for every allowed unit whose UpdateValid returns
        /// true. Then it trims each cascade from its highest position down, removing invalid units
        /// without active IOs and stopping at the first active one. Last, it removes closed,
        /// inactive standalone units. Returns whether any unit was removed.
        /// </summary>
        private bool RemoveUnusedCASSYs()
        {
            // query serial number and type of CASSYs already plugged in
            foreach (CASSY cassy in Items)
            {
                if (ScanThis(cassy.CASSYClassType) && cassy.UpdateValid())
                {
                    foreach (IOs.CASSYIO cassyio in CASSYIOs.GetItemsOf(cassy))
                    {
                        cassyio.InitRanges();
                        foreach (IOs.CASSYQuantity cassyquantity in cassyio)
                            cassyquantity.ReadCalibration();
                    }
                }
            }
            // remove all invalid CASSY which don't have cache entries...
            bool changed = false;
            foreach (List<CASSY> cascade in Cascades)
            {
                // Valid but inactive units are passed over without stopping, so only invalid
                // inactive units below the last active one are removed.
                for (int i = cascade.Count - 1; i >= 0; --i) // ...starting at CASSY with highest index
                {
                    if (CASSYIOs.IsActive(cascade[i]))
                        break;
                    else if (!cascade[i].Valid && !CASSYIOs.IsActive(cascade[i]))
                    {
                        Remove(cascade[i]);
                        changed = true;
                    }
                }
            }
            // Runs backwards so removing a unit does not shift the indexes still to be visited.
            for (int i = Count - 1; i >= 0; --i)
            {
                if (!Items[i].IsCascadeable && !Items[i].IsOpen && !CASSYIOs.IsActive(Items[i]))
                {
                    RemoveAt(i);
                    changed = true;
                }
            }
            return changed;
        }
        /// <summary>
        /// Decides whether a class type may be searched for, from the static scan flags. Jwm and
        /// the Umi types are always allowed; PowerAnalyser needs either flag; ConverterController
        /// and MachineTest need ScanDrives; the remaining listed types and any unlisted type need
        /// ScanCASSYs.
        /// </summary>
        private bool ScanThis(CASSYTypes type)
        {
            switch (type)
            {
                case CASSYTypes.Jwm: // Jahresmarke
                case CASSYTypes.UmiP: // UMI-P
                case CASSYTypes.UmiC: // UMI-C
                case CASSYTypes.UmiB: // UMI-B
                    return true;
                case CASSYTypes.PowerAnalyser: // Power-Analyser
                    return ScanCASSYs || ScanDrives;
                case CASSYTypes.ConverterController:
                case CASSYTypes.MachineTest:
                    return ScanDrives;
                case CASSYTypes.Level:
                case CASSYTypes.Photometer6673491:
                case CASSYTypes.RotatingAntennaPlatform:
                case CASSYTypes.Photometer6673493:
                case CASSYTypes.Hygrophil:
                    return ScanCASSYs;
                default:
                    // Relies on enum order: every type numbered between XRay and XRay2 counts as
                    // an X-ray type, allowed only while no Valid XRay unit is in the list,
                    // whatever ScanCASSYs says.
                    if (type >= CASSYTypes.XRay && type <= CASSYTypes.XRay2) // XProbe
                    {
                        foreach (CASSY c in Items)
                        {
                            if (c.Valid && c is XRay)
                                return false;
                        }
                        return true;
                    }
                    return ScanCASSYs;
            }
        }
        /// <summary>
        /// Builds a new snapshot on every access, so later changes to the list do not show in an
        /// earlier result.
        /// </summary>
        private ReadOnlyCollection<CASSY> GetBluetoothCASSYs()
        {
            List<CASSY> cassys = new List<CASSY>();
            foreach (CASSY cassy in Items)
            {
                if (cassy.Connection == Connection.Bluetooth)
                    cassys.Add(cassy);
            }
            return new ReadOnlyCollection<CASSY>(cassys);
        }
        /// <summary>
        /// Erzeugt aus einer Liste von CASSYs eine neue Liste.
        /// </summary>
        /// <param name="cassys">Liste zum Konvertieren.</param>
        public void SetBluetoothCASSYs(IEnumerable<CASSY> cassys)
        {
            bool changed = false;
            // The property is read again on each pass because it returns a new snapshot and each
            // Remove shrinks the list.
            while (BluetoothCASSYs.Count > 0)
            {
                Remove(BluetoothCASSYs[0]);
                changed = true;
            }
            foreach (CASSY cassy in cassys)
            {
                if (ScanThis(cassy.CASSYClassType) && cassy.Connection == Connection.Bluetooth)
                {
                    cassy.Open();
                    if (!Items.Contains(cassy))
                        Insert(cassy);
                    changed = true;
                }
            }
            if (changed)
                OnDeviceChanged();
        }
        /// <summary>
        /// Fügt dieser Liste ein neues CASSY Gerät hinzu.
        /// </summary>
        /// <param name="cassy">Hinzuzufügendes CASSY Gerät.</param>
        public void AddBluetoothCASSY(CASSY cassy)
        {
            if (ScanThis(cassy.CASSYClassType) && cassy.Connection == Connection.Bluetooth)
            {
                cassy.Open();
                if (!Items.Contains(cassy))
                    Insert(cassy);
                OnDeviceChanged();
            }
        }
        /// <summary>
        /// Schließt das CASSY Gerät an diesem Index.
        /// </summary>
        /// <param name="cassy">Schließendes CASSY Gerät.</param>
        public void CloseBluetoothCASSY(CASSY cassy)
        {
            if (cassy.IsOpen && cassy.Connection == Connection.Bluetooth)
            {
                cassy.Close();
                OnDeviceChanged();
            }
        }
        /// <summary>
        /// Ruft die Methode <see cref="Scan()"/> und <see cref="CASSYIOs.Scan(ScanMode)"/> auf.
        /// </summary>
        /// <param name="scanMode">Scanmodus.</param>
        /// <returns>Gibt an, ob sich die Liste der verbundenen CASSYs geändert hat.</returns>
        public async Task<bool> Scan(IOs.ScanMode scanMode)
        {
            bool changed = Scan();
            bool changedIO = await CASSYIOs.Scan(scanMode);
            return changed || changedIO;
        }
        /// <summary>
        /// Durchsucht alle USB-Ports nach angeschlossenen CASSY-Geräten, löscht alle geschlossenen CASSY-Geräte
        /// deren Daten nicht mehr benötigt werden, scannt die vorhanden Datendrives nach Anlagen, liest die
        /// Seriennummer, den Namen oder Typ des CASSY-Geräts, oder einer der passenden optionalen Module wie
        /// Jahresmarke, Sensoring-Modem, CASSY mobile-2, Power-Analyser oder Bluetooth-Adapter aus ... und fügt
        /// Sie in die bestehende Liste ein.
        /// </summary>
        /// <returns>True, wenn sich die Liste der verbundenen CASSYs geändert hat, sonst false.</returns>
        public bool Scan()
        {
            bool changed = false;
            if (CASSYIOs.OscilloscopeMode == OscilloscopeMode.Off)
            {
                changed = RemoveUnusedCASSYs();
                // Only a single-cascade setup is checked for invalid members; with several
                // cascades none is closed.
                if (Cascades.Count == 1)
                {
                    foreach (List<CASSY> cascade in Cascades) // run over cascades
                    {
                        foreach (CASSY c in cascade)
                        {
                            if (!c.Valid)
                            {
                                cascade[0].Close(); // else close the first cascade CASSY to force finding a new one
                                break;
                            }
                        }
                    }
                }
                changed |= InsertNewOpenCascade(null);
                // Each loop adds one unit per successful call; the search order does not set list
                // positions, since Insert places units by class type.
                while (InsertNewOpen(CASSYTypes.Pocket, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.Pocket2, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.PocketBattery, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.Mobile, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.Mobile2, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.MicroVoltage, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.MicroCurrent, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.MicroTemperature, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.MicroPH, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.PowerAnalyser, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.ConverterController, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.MachineTest, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.Jwm, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.UmiP, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.UmiC, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.UmiB, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.XRay, null))
                    changed = true;
                while (InsertNewOpen(CASSYTypes.XRay2, null))
                    changed = true;
                // Repeats while TranslateCASSYs reports true, with another cleanup after each
                // round.
                while (CASSYIOs.TranslateCASSYs(this))
                    changed |= RemoveUnusedCASSYs();
                // Renumbering runs even when nothing changed, so indexes always match the list
                // order after a scan.
                RenumberCASSYIndexes();
                if (changed)
                    OnDeviceChanged();
                ScanDutIDs();
            }
            return changed;
        }
        /// <summary>
        /// Numbers units of each group 1, 2, 3 in list order, one counter per group: Pocket and
        /// Pocket2 share one, the Umi types share one, and PowerAnalyser, ConverterController and
        /// MachineTest share one. Mobile units at positions 2 and 5 get Index 1 and 2. Only a
        /// changed Index triggers symbol updates; other types keep their Index.
        /// </summary>
        private void RenumberCASSYIndexes()
        {
            int usbSensorCASSYIndex = 0;
            int powerCASSYIndex = 0;
            int jwmIndex = 0;
            int umiIndex = 0;
            int mobile2Index = 0;
            int analyserIndex = 0;
            foreach (CASSY cassy in Items)
            {
                switch (cassy.CASSYClassType)
                {
                    case CASSYTypes.Pocket:
                    case CASSYTypes.Pocket2:
                        if (cassy.Index != ++powerCASSYIndex)
                        {
                            cassy.Index = powerCASSYIndex;
                            CASSYIndexChanged(cassy);
                        }
                        break;
                    case CASSYTypes.Mobile:
                        if (cassy.Index != ++usbSensorCASSYIndex)
                        {
                            cassy.Index = usbSensorCASSYIndex;
                            CASSYIndexChanged(cassy);
                        }
                        break;
                    case CASSYTypes.Jwm:
                        if (cassy.Index != ++jwmIndex)
                        {
                            cassy.Index = jwmIndex;
                            CASSYIndexChanged(cassy);
                        }
                        break;
                    case CASSYTypes.UmiP:
                    case CASSYTypes.UmiC:
                    case CASSYTypes.UmiB:
                        if (cassy.Index != ++umiIndex)
                        {
                            cassy.Index = umiIndex;
                            CASSYIndexChanged(cassy);
                        }
                        break;
                    case CASSYTypes.Mobile2:
                        if (cassy.Index != ++mobile2Index)
                        {
                            cassy.Index = mobile2Index;
                            CASSYIndexChanged(cassy);
                        }
                        break;
                    case CASSYTypes.PowerAnalyser:
                    case CASSYTypes.ConverterController:
                    case CASSYTypes.MachineTest:
                        if (cassy.Index != ++analyserIndex)
                        {
                            cassy.Index = analyserIndex;
                            CASSYIndexChanged(cassy);
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Tells every quantity of every IO of the unit that its symbol changed, since symbols may
        /// include the unit's index.
        /// </summary>
        private void CASSYIndexChanged(CASSY cassy)
        {
            foreach (IOs.CASSYIO cassyio in CASSYIOs)
            {
                if (cassyio.CASSY == cassy)
                {
                    foreach (IOs.CASSYQuantity cassyquantity in cassyio)
                        cassyquantity.OnSymbolChanged();
                }
            }
        }
        /// <summary>
        /// For each MachineTestCASSY, the first of its IOs that implements IMtsIO supplies the
        /// Machine; tableScan stays true only when none of that unit's IMtsIO IOs has a selected
        /// quantity. Units without such an IO are skipped.
        /// </summary>
        private void ScanDutIDs()
        {
            for (int i = 0; i < Count; ++i)
            {
                MachineTestCASSY cassy = Items[i] as MachineTestCASSY;
                if (cassy != null)
                {
                    bool tableScan = true;
                    IOs.IMtsIO mtsio = null;
                    for (int j = 0; j < cassyios.Count; j++)
                    {
                        if (cassyios[j].CASSY == cassy)
                        {
                            IOs.IMtsIO tableio = cassyios[j] as IOs.IMtsIO;
                            if (tableio != null)
                            {
                                if (mtsio == null)
                                    mtsio = tableio;
                                if (cassyios[j].SelectedQuantities.Count > 0)
                                    tableScan = false;
                            }
                        }
                    }
                    if (mtsio != null)
                        mtsio.Machine.ScanDutID(tableScan);
                }
            }
        }
        /// <summary>
        /// Acts only on a real change. Turning the flag off closes every unit, not just those of
        /// the affected types; either way a rescan follows and ScannableDevicesChanged fires. The
        /// flag is static, so the change affects every instance.
        /// </summary>
        private void SetScanCASSYs(bool value)
        {
            if (scanCASSYs != value)
            {
                scanCASSYs = value;
                if (!scanCASSYs)
                {
                    foreach (CASSY cassy in Items)
                        cassy.Close();
                }
                Scan();
                if (ScannableDevicesChanged != null)
                    ScannableDevicesChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Same pattern as SetScanCASSYs for the static drive flag.
        /// </summary>
        private void SetScanDrives(bool value)
        {
            if (scanDrives != value)
            {
                scanDrives = value;
                if (!scanDrives)
                {
                    foreach (CASSY cassy in Items)
                        cassy.Close();
                }
                Scan();
                if (ScannableDevicesChanged != null)
                    ScannableDevicesChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Same pattern as SetScanCASSYs for the static X-ray flag.
        /// </summary>
        private void SetScanXRay(bool value)
        {
            if (scanXRay != value)
            {
                scanXRay = value;
                if (!scanXRay)
                {
                    foreach (CASSY cassy in Items)
                        cassy.Close();
                }
                Scan();
                if (ScannableDevicesChanged != null)
                    ScannableDevicesChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Turning the flag off closes and forgets the units that Dispose kept open while it was
        /// on.
        /// </summary>
        private static void SetRememberOpenCASSYs(bool value)
        {
            if (rememberOpenCASSYs != value)
            {
                rememberOpenCASSYs = value;
                if (!rememberOpenCASSYs)
                {
                    foreach (CASSY cassy in oldOpenCASSYs)
                        cassy.Close();
                    oldOpenCASSYs.Clear();
                }
            }
        }
        #endregion
        #region properties
        /// <summary>
        /// Prozedur, die beim Einlesen von physikalischen Größen (obacht, QuantityL3 wird selber eingelesen) aufgerufen wird.
        /// </summary>
        /// <param name="type">Identifizier.</param>
        /// <param name="reader">Aktueller AnsiStreamReader.</param>
        /// <param name="writer">Aktuelles TextWriter.</param>
        public delegate void ReadCalculatedQuantity(int type, AnsiStreamReader reader, TextWriter writer, int indexInChannelList, double gateTime);
        /// <summary>
        /// Units kept open by Dispose while RememberOpenCASSYs is set; static, so shared by every
        /// instance.
        /// </summary>
        private static List<CASSY> oldOpenCASSYs = new List<CASSY>();
        /// <summary>
        /// These flags are static: setting them through any instance changes what ScanThis allows
        /// for all instances.
        /// </summary>
        private static bool scanCASSYs = true;
        private static bool scanDrives = true;
        private static bool scanXRay = true;
        /// <summary>
        /// Gibt an, an der Suchvorgang nach CASSY-Geräten an den USB-Ports durchgeführt werden soll oder nicht.
        /// </summary>
        [DefaultValue(true), Description("Gibt an, an der Suchvorgang nach CASSY-Geräten an den USB-Ports durchgeführt werden soll oder nicht.")]
        public bool ScanCASSYs
        {
            get { return scanCASSYs; }
            set { SetScanCASSYs(value); }
        }
        /// <summary>
        /// Gibt an, ob beim Suchvorgang ebenfalls nach sonstigen Datenträgern bzw. Anlagen gesucht werden soll oder nicht.
        /// </summary>
        [DefaultValue(true), Description("Gibt an, ob beim Suchvorgang ebenfalls nach sonstigen Datenträgern bzw. Anlagen gesucht werden soll oder nicht.")]
        public bool ScanDrives
        {
            get { return scanDrives; }
            set { SetScanDrives(value); }
        }
        /// <summary>
        /// Gibt an, ob beim Suchvorgang des PowerAnalysers auch XRay Karten gesucht werden sie.
        /// </summary>
        [DefaultValue(true), Description("Gibt an, ob beim Suchvorgang des PowerAnalysers auch XRay Karten gesucht werden sie.")]
        public bool ScanXRays
        {
            get { return scanXRay; }
            set { SetScanXRay(value); }
        }

        /// <summary>
        /// Ein statischer Wert ob die letzten offenen CASSYs gemerkt und geschlossen und bei Unsched wieder geoeffnet werden sollen
        /// </summary>
        public static bool RememberOpenCASSYs
        {
            get { return rememberOpenCASSYs; }
            set { SetRememberOpenCASSYs(value); }
        }

        private static bool rememberOpenCASSYs = false;


        #region iO schreiben
        /// <summary>
        /// Owned by this list: replaced by the XML constructors and disposed in Dispose.
        /// </summary>
        private IOs.CASSYIOs cassyios;
        #endregion
        /// <summary>
        /// Holt eine verkettete Liste der CASSYs.
        /// </summary>
        private List<List<CASSY>> Cascades { get { return GetCascades(); } }
        /// <summary>
        /// Holt eine Liste der grafischen CASSYs.
        /// </summary>
        public ReadOnlyCollection<CASSY> GraphicCASSYs { get { return new ReadOnlyCollection<CASSY>(GetGraphicCASSYs()); } }
        /// <summary>
        /// Holt eine Liste der gültigen grafischen CASSYs.
        /// </summary>
        public ReadOnlyCollection<CASSY> ValidGraphicCASSYs { get { return new ReadOnlyCollection<CASSY>(GetValidGraphicCASSYs()); } }
        /// <summary>
        /// Rebuilt from the list on every call.
        /// </summary>
        internal bool HasMultipleCascades { get { return Cascades.Count > 1; } }
        /// <summary>
        /// Holt die CASSYIOs dieser Instanz.
        /// </summary>
        public IOs.CASSYIOs CASSYIOs { get { return cassyios; } }
        /// <summary>
        /// Ruft den Kommunikationsport ab, an dem nach dem ersten CASSY gesucht wird,
        /// oder legt diesen fest.
        /// </summary>
        public string CommPort { get; set; }
        /// <summary>
        /// Holt die Liste der über Bluetooth verbundenen CASSYs.
        /// </summary>
        public ReadOnlyCollection<CASSY> BluetoothCASSYs { get { return GetBluetoothCASSYs(); } }
        /// <summary>
        /// Das Maximale MinIntervalTime aller enthaltenen CASSYs
        /// </summary>
        public double MaxMinIntervalTime { get { return GetMaxMinIntervalTime(); } }
        /// <summary>
        /// Die minimale Anzahl der MaxOscilloscopeValueCount aller enthaltenen CASSYs
        /// </summary>
        public int MinMaxOscilloscopeValueCount { get { return GetMinMaxOscilloscopeValueCount(); } }
        /// <summary>
        /// Die minimale Anzahl der MinMaxPretriggerValueCount aller enthaltenen CASSYs
        /// </summary>
        public int MinMaxPretriggerValueCount { get { return GetMinMaxPretriggerValueCount(); } }
        #region private helper methods
        /// <summary>
        /// Largest MinIntervalTime of all units; an empty list gives 0.
        /// </summary>
        private double GetMaxMinIntervalTime()
        {
            double maxMinIntervalTime = 0;
            foreach (CASSY cassy in Items)
            {
                if (cassy.MinIntervalTime > maxMinIntervalTime)
                    maxMinIntervalTime = cassy.MinIntervalTime;
            }
            return maxMinIntervalTime;
        }
        /// <summary>
        /// Smallest MaxOscilloscopeCount, capped at Int16.MaxValue (32767), which is also the
        /// result for an empty list; units with 16000 and 8000 give 8000.
        /// </summary>
        private int GetMinMaxOscilloscopeValueCount()
        {
            int maxOscilloscopeValueCount = Int16.MaxValue;
            foreach (CASSY cassy in Items)
            {
                if (cassy.MaxOscilloscopeCount < maxOscilloscopeValueCount)
                    maxOscilloscopeValueCount = cassy.MaxOscilloscopeCount;
            }
            return maxOscilloscopeValueCount;
        }
        /// <summary>
        /// Smallest MaxPretriggerCount, with the same cap and empty-list result as the oscilloscope
        /// count.
        /// </summary>
        private int GetMinMaxPretriggerValueCount()
        {
            int maxPretriggerValueCount = Int16.MaxValue;
            foreach (CASSY cassy in Items)
            {
                if (cassy.MaxPretriggerCount < maxPretriggerValueCount)
                    maxPretriggerValueCount = cassy.MaxPretriggerCount;
            }
            return maxPretriggerValueCount;
        }
        #endregion
        #region static methods
        /// <summary>
        /// Startet alle Oszilloskope der Liste.
        /// </summary>
        public void StartOscilloscopes()
        {
            foreach (CASSY cassy in Items)
            {
                if (!cassy.IsCascadeable)
                {
                    IOscilloscope iosc = cassy as IOscilloscope;
                    if (iosc != null)
                        iosc.StartOscilloscope(false);
                }
            }
            foreach (List<CASSY> cascade in Cascades)
            {
                IOscilloscope iosc = cascade[0] as IOscilloscope;
                if (iosc != null)
                    iosc.StartOscilloscope(true);
            }
        }
        /// <summary>
        /// Startet alle Oszilloskope der Liste.
        /// </summary>
        /// <param name="cassys">Alle betroffenen CASSY Geräte.</param>
        public static void StartOscilloscopes(ReadOnlyCollection<CASSY> cassys)
        {
            if (cassys.Count > 0)
            {
                if (cassys[0].CASSYs != null)
                    cassys[0].CASSYs.StartOscilloscopes();
                else
                {
                    CASSY lastCascade = null;
                    foreach (CASSY cassy in cassys)
                    {
                        if (lastCascade != cassy.FirstCASSY)
                        {
                            lastCascade = cassy.FirstCASSY;
                            IOscilloscope iosc = cassy as IOscilloscope;
                            if (iosc != null)
                                iosc.StartOscilloscope(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stoppt alle Oszilloskope der Liste.
        /// </summary>
        public void StopOscilloscopes()
        {
            foreach (CASSY cassy in Items)
            {
                if (!cassy.IsCascadeable)
                {
                    IOscilloscope iosc = cassy as IOscilloscope;
                    if (iosc != null)
                        iosc.StopOscilloscope(false);
                }
            }
            foreach (List<CASSY> cascade in Cascades)
            {
                IOscilloscope iosc = cascade[0] as IOscilloscope;
                if (iosc != null)
                    iosc.StopOscilloscope(true);
            }
        }
        /// <summary>
        /// Stoppt alle Oszilloskope der Liste.
        /// </summary>
        /// <param name="cassys">Alle betroffenen CASSY Geräte.</param>
        public static void StopOscilloscopes(ReadOnlyCollection<CASSY> cassys)
        {
            if (cassys.Count > 0)
            {
                if (cassys[0].CASSYs != null)
                    cassys[0].CASSYs.StopOscilloscopes();
                else
                {
                    CASSY lastCascade = null;
                    foreach (CASSY cassy in cassys)
                    {
                        if (lastCascade != cassy.FirstCASSY)
                        {
                            lastCascade = cassy.FirstCASSY;
                            IOscilloscope iosc = cassy as IOscilloscope;
                            if (iosc != null)
                                iosc.StopOscilloscope(true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Startet alle Timer der Liste.
        /// </summary>
        public void StartTimers()
        {
            foreach (CASSY cassy in Items)
            {
                if (!cassy.IsCascadeable)
                {
                    ITimer itim = cassy as ITimer;
                    if (itim != null)
                        itim.StartTimer(false);
                }
            }
            foreach (List<CASSY> cascade in Cascades)
            {
                ITimer itim = cascade[0] as ITimer;
                if (itim != null)
                    itim.StartTimer(true);
            }
        }
        /// <summary>
        /// Startet alle Timer der Liste.
        /// </summary>
        /// <param name="cassys">Alle betroffenen CASSY Geräte.</param>
        public static void StartTimers(ReadOnlyCollection<CASSY> cassys)
        {
            if (cassys.Count > 0)
            {
                if (cassys[0].CASSYs != null)
                    cassys[0].CASSYs.StartTimers();
                else
                {
                    foreach (CASSY cassy in cassys)
                    {
                        ITimer itim = cassy as ITimer;
                        if (itim != null)
                            itim.StartTimer(false);
                    }
                }
            }
        }
        /// <summary>
        /// Stoppt alle Timer der Liste.
        /// </summary>
        public void StopTimers()
        {
            foreach (CASSY cassy in Items)
            {
                if (!cassy.IsCascadeable)
                {
                    ITimer itim = cassy as ITimer;
                    if (itim != null)
                        itim.StopTimer(false);
                }
            }
            foreach (List<CASSY> cascade in Cascades)
            {
                ITimer itim = cascade[0] as ITimer;
                if (itim != null)
                    itim.StopTimer(true);
            }
        }
        /// <summary>
        /// Stoppt alle Timer der Liste.
        /// </summary>
        /// <param name="cassys">Alle betroffenen CASSY Geräte.</param>
        public static void StopTimers(ReadOnlyCollection<CASSY> cassys)
        {
            if (cassys.Count > 0)
            {
                if (cassys[0].CASSYs != null)
                    cassys[0].CASSYs.StopTimers();
                else
                {
                    foreach (CASSY cassy in cassys)
                    {
                        ITimer itim = cassy as ITimer;
                        if (itim != null)
                            itim.StopTimer(false);
                    }
                }
            }
        }
        #endregion
        #region DeviceNotifier
        /// <summary>
        /// Legt fest, ob Device überwacht und DeviceChanged-Events ausgelöst werden sollen oder nicht.
        /// </summary>
        [DefaultValue(false), Category("Definition"), Description("Legt fest, ob Device überwacht und DeviceChanged-Events ausgelöst werden sollen oder nicht.")]
        public bool EnableDeviceChangedEvents
        {
            // True exactly while a notifier exists.
            get { return notifier != null; }
            set { SetEnableDeviceChangedEvents(value); }
        }
        #endregion
        #endregion
        #region Events

        /// <summary>
        /// Tritt auf, wenn ein CASSY-Gerät angeschlossen oder abgezogen wurde.
        /// </summary>
        [Category("Änderungen"), Description("Tritt auf, wenn ein neues Gerät angeschlossen oder abgezogen wurde.")]
        public event EventHandler DeviceChanged;
        /// <summary>
        /// Tritt auf, wenn ein CASSY ungültig wurde oder Sensorboxen gewechselt wurden.
        /// </summary>
        [Category("Änderungen"), Description("Tritt auf, wenn ein CASSY ungültig wurde oder Sensorboxen gewechselt wurden.")]
        public event EventHandler ConfigChanged;
        /// <summary>
        /// Tritt auf, wenn nach einer Änderung der Lizenz beim Scannen andere Module erkannt werden.
        /// </summary>
        [Category("Änderungen"), Description("Tritt auf, wenn nach einer Änderung der Lizenz beim Scannen andere Module erkannt werden.")]
        public event EventHandler ScannableDevicesChanged;
        #endregion
        #region DeviceChangedHandler
        /// <summary>
        /// Non-null only while device change events are enabled; OnDeviceChanged checks this field
        /// before raising DeviceChanged.
        /// </summary>
        private DeviceClassNotifier notifier;
        private void SetEnableDeviceChangedEvents(bool value)
        {
            // Parsed as (notifier != null) != value, so it acts only when the requested state
            // differs from the current one.
            if (notifier != null != value)
            {
                if (notifier != null)
                {
                    notifier.Dispose();
                    notifier = null;
                }
                if (value)
                {
                    notifier = new HidDeviceClassNotifier();
                    notifier.DeviceChanged += notifier_DeviceChanged;
                }
            }
        }
        /// <summary>
        /// Reacts only to USB units and does not add or remove list entries. On an arrival event
        /// every closed USB unit that ScanThis allows is tried with Open, whichever device arrived;
        /// on removal the units whose DevicePath matches are closed.
        /// </summary>
        void notifier_DeviceChanged(object sender, DeviceChangedEventArgs e)
        {
            if (notifier != null)
            {
                bool changed = false;
                foreach (CASSY cassy in Items)
                {
                    if (cassy.Connection == Connection.Usb)
                    {
                        switch (e.EventType)
                        {
                            case DeviceChangedType.DeviceArrival:
                                if (!cassy.IsOpen)
                                {
                                    if (ScanThis(cassy.CASSYClassType))
                                        changed |= cassy.Open();
                                }
                                break;
                            case DeviceChangedType.DeviceRemoveComplete:
                                if (e.DeviceMatches(cassy.DevicePath))
                                {
                                    cassy.Close();
                                    changed = true;
                                }
                                break;
                        }
                    }
                }
                if (changed)
                    OnDeviceChanged();
            }
        }
        /// <summary>
        /// DeviceChanged fires only while device notifications are enabled, so Exchange, Scan and
        /// the Bluetooth methods raise nothing when they are off.
        /// </summary>
        internal void OnDeviceChanged()
        {
            if (notifier != null)
            {
                if (DeviceChanged != null)
                    DeviceChanged(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
