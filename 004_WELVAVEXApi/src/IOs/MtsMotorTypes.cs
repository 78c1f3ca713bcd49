/*
 * Holds machine data as parallel tables indexed by row, and filters that pick the rows fitting a
 * request. Each array has one entry per row, and XmlIDs.Length sets how many rows are read, so a
 * row added to one table must be added to every table at the same index. Each public Filter
 * overload builds a test on the row index and passes it to the private Filter. That Filter first
 * checks power unit and frequency, then the test, and wraps each hit as an MtsMotorType made from
 * the row index and the requested frequency.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Parallel tables of the machines a machine test unit tests; MtsMotorType reads one row.
    /// Row 0 is the machine whose data the user enters: no catalogue code, editable, any type.
    /// Rows 1 to 3 are STAND-IN DATA, not the data of real catalogue machines: one machine of each
    /// kind the code tells apart (DC with excitation, three-phase motor, three-phase generator with
    /// excitation), so that lists, filters, ranges and the automatic identification can work; their
    /// codes have the form MtsDutID gives a machine's id ("7" and the number).
    /// The range columns are indexes into the ranges of the Box7731900 quantities.
    /// </summary>
    public static class MtsMotorTypes
    {
        /// <summary>
        /// Only the length of this table bounds the loop in Filter. A table with fewer entries
        /// would throw IndexOutOfRangeException, and entries past index 3 in another table are
        /// never read.
        /// </summary>
        public static readonly int[] XmlIDs = { 1, 2, 3, 4 };
        /// <summary>
        /// The catalogue filters compare these codes with ordinal string equality, so row 0 is
        /// found only when the empty code is asked for. The code "7100002", for example, returns
        /// row 2 alone.
        /// </summary>
        public static readonly string[] Cats = { "", "7100001", "7100002", "7100003" };
        public static readonly string[] Names = { "Eigene Maschine", "Gleichstrom-Nebenschlussmaschine", "Asynchronmaschine", "Synchronmaschine" };
        public static readonly string[] NamesEN = { "User-defined machine", "DC shunt machine", "Asynchronous machine", "Synchronous machine" };
        public static readonly string[] NamesFR = { "Machine définie par l'utilisateur", "Machine à courant continu shunt", "Machine asynchrone", "Machine synchrone" };
        public static readonly string[] Functions = { "", "Motor", "Motor", "Generator" };
        public static readonly string[] FunctionsEN = { "", "Motor", "Motor", "Generator" };
        public static readonly string[] FunctionsFR = { "", "Moteur", "Moteur", "Génératrice" };
        public static readonly bool[] Editables = { true, false, false, false };
        public static readonly MtsMachineType[] Types = { MtsMachineType.Any, MtsMachineType.Alu, MtsMachineType.Alu, MtsMachineType.Alu };
        /// <summary>
        /// A row marked DC skips the frequency check in Filter, which is why row 1 can carry a
        /// nominal frequency of 0.
        /// </summary>
        public static readonly bool[] DCs = { false, true, false, false };
        public static readonly bool[] Excitations = { false, true, false, true };
        public static readonly bool[] Generators = { false, false, false, true };
        public static readonly bool[] Kilowatts = { true, true, true, true };
        public static readonly int[] Voltages = { 400, 230, 400, 400 };
        public static readonly int[] Frequencies = { 50, 50, 50, 50 };
        /// <summary>
        /// IsKind compares phases exactly, so a request for the DC row must pass phases 0.
        /// </summary>
        public static readonly int[] Phases = { 3, 0, 3, 3 };
        public static readonly double[] NominalPowers = { 1000, 300, 370, 800 };
        public static readonly double[] NominalVoltages = { 400, 220, 400, 400 };
        public static readonly double[] NominalCurrents = { 2.5, 1.8, 1.0, 1.4 };
        public static readonly double[] NominalCosPhis = { 0.8, 1, 0.75, 0.8 };
        public static readonly double[] NominalRpms = { 1500, 2000, 1400, 1500 };
        public static readonly double[] NominalFrequencies = { 50, 0, 50, 50 };
        public static readonly Measurement[] ExcitationModes = { Measurement.Mean, Measurement.Mean, Measurement.Mean, Measurement.Mean };
        public static readonly double[] NominalExcitationVoltages = { 0, 220, 0, 40 };
        public static readonly double[] NominalExcitationCurrents = { 0, 0.2, 0, 1 };
        public static readonly int[] PolePairs = { 2, 1, 2, 2 };
        public static readonly MtsConnectionSetup[] ConnectionSetups = { MtsConnectionSetup.Star, MtsConnectionSetup.None, MtsConnectionSetup.Star, MtsConnectionSetup.Star };
        public static readonly bool[] Deltas = { false, false, false, false };
        public static readonly bool[] Filters = { false, false, false, false };
        /// <summary>
        /// Each mask ORs Box7731900 layer flags. The DC row carries DCLayer where the other rows
        /// carry ElectricalLayer.
        /// </summary>
        public static readonly int[] LayerMasks =
        {
            Box7731900.MechanicalLayer | Box7731900.AlphaLayer | Box7731900.ElectricalLayer | Box7731900.ExcitationLayer | Box7731900.SlipLayer,
            Box7731900.MechanicalLayer | Box7731900.AlphaLayer | Box7731900.DCLayer | Box7731900.ExcitationLayer,
            Box7731900.MechanicalLayer | Box7731900.AlphaLayer | Box7731900.ElectricalLayer | Box7731900.SlipLayer,
            Box7731900.MechanicalLayer | Box7731900.AlphaLayer | Box7731900.ElectricalLayer | Box7731900.ExcitationLayer,
        };
        public static readonly int[] RangesRpm = { 1, 1, 1, 1 };
        public static readonly int[] RangesTorque = { 1, 2, 1, 1 };
        public static readonly int[] RangesVoltage = { 0, 1, 0, 0 };
        public static readonly int[] RangesCurrent = { 2, 2, 2, 2 };
        public static readonly int[] RangesExcitationVoltage = { 0, 0, 0, 1 };
        public static readonly int[] RangesExcitationCurrent = { 0, 2, 0, 0 };
        public static readonly int[] RangesExcitationPower = { 0, 2, 0, 2 };
        public static readonly int[] RangesPowerMech = { 1, 2, 2, 2 };
        public static readonly int[] RangesPowerElec = { 1, 2, 2, 2 };
        public static readonly int[] RangesPowerApparent = { 1, 2, 2, 2 };
        public static readonly int[] RangesPowerReactive = { 1, 2, 2, 2 };

        public static ReadOnlyCollection<MtsMotorType> Filter(bool kilowatt, MtsMachineType type, int frequency)
        {
            return Filter(kilowatt, frequency, i => IsType(i, type));
        }

        public static ReadOnlyCollection<MtsMotorType> Filter(bool kilowatt, string cat, int frequency)
        {
            return Filter(kilowatt, frequency, i => Cats[i] == cat);
        }

        public static ReadOnlyCollection<MtsMotorType> Filter(bool kilowatt, MtsMachineType type, bool generator, bool excitation, bool dc, int frequency, int gridVoltage, int phases)
        {
            return Filter(kilowatt, frequency, i => IsType(i, type) && IsKind(i, generator, excitation, dc, gridVoltage, phases));
        }

        public static ReadOnlyCollection<MtsMotorType> Filter(bool kilowatt, string cat, bool generator, bool excitation, bool dc, int frequency, int gridVoltage, int phases)
        {
            return Filter(kilowatt, frequency, i => Cats[i] == cat && IsKind(i, generator, excitation, dc, gridVoltage, phases));
        }

        /// <summary>
        /// A DC machine runs at either grid frequency and takes the one asked for; an editable row
        /// fits every power unit, frequency, type and kind, since its data are entered.
        /// </summary>
        private static ReadOnlyCollection<MtsMotorType> Filter(bool kilowatt, int frequency, Func<int, bool> match)
        {
            List<MtsMotorType> motors = new List<MtsMotorType>();
            for (int i = 0; i < XmlIDs.Length; i++)
            {
                // Example with kilowatt true and frequency 60: row 0 passes as editable, row 1
                // passes as DC, and rows 2 and 3 fail on frequency. The match test then still
                // applies to the rows left, including the editable one.
                if ((Editables[i] || (Kilowatts[i] == kilowatt && (DCs[i] || Frequencies[i] == frequency))) && match(i))
                    motors.Add(new MtsMotorType(i, frequency));
            }
            // If no row fits, for example a catalogue code that no row has, the result is an empty
            // collection, not null.
            return new ReadOnlyCollection<MtsMotorType>(motors);
        }

        private static bool IsType(int i, MtsMachineType type)
        {
            // Any on either side matches. A request for Any keeps every row that passed the outer
            // check, and row 0, typed Any, fits any requested type.
            return type == MtsMachineType.Any || Types[i] == MtsMachineType.Any || Types[i] == type;
        }

        private static bool IsKind(int i, bool generator, bool excitation, bool dc, int gridVoltage, int phases)
        {
            // The editable row skips every kind comparison. Example: generator true, excitation
            // true, dc false, grid voltage 400 and phases 3 match row 3, and besides it only row
            // 0.
            return Editables[i] || (Generators[i] == generator && Excitations[i] == excitation && DCs[i] == dc && Voltages[i] == gridVoltage && Phases[i] == phases);
        }
    }
}
