/*
 * Describes a load simulation. Nominal and maximum ratings are read-only. Mode, Type and RpmMode
 * can be set, and the parameters cover torque, linear and quadratic factors, power, flywheel and
 * five weights. A waveform is defined either through formula parsers or through a sample file.
 */
using WELVAVEX.Components;
using System;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Selects how the load depends on rpm. Most values share a name with a parameter property
    /// below.
    /// </summary>
    public enum MtsLoadSimulationRpmMode { Constant, Linear, Quadratic, Antiproportional, Flywheel, Sum }

    public enum MtsWaveforms { DC, Sin, SqrSym, SqrAsym, TriSym, TriAsym, User, File }

    public interface IMtsLoadSimulation
    {
        bool Kilowatt { get; }
        double NominalRpm { get; }
        double MaximumRpm { get; }
        double NominalPower { get; }
        double NominalTorque { get; }
        double MaximumTorque { get; }
        MtsLoadSimulationMode Mode { get; set; }
        bool ShowAsRelative { get; set; }
        MtsLoadSimulationType Type { get; set; }
        MtsLoadSimulationRpmMode RpmMode { get; set; }
        double Torque { get; set; }
        double LinearFactor { get; set; }
        double QuadraticFactor { get; set; }
        double Power { get; set; }
        double Flywheel { get; set; }
        double Weight1 { get; set; }
        double Weight2 { get; set; }
        double Weight3 { get; set; }
        double Weight4 { get; set; }
        double Weight5 { get; set; }
        MtsWaveforms Waveform { get; set; }
        IWaveformParser WaveformParser { get; set; }
        IParser FrequencyParser { get; set; }
        IParser AmplitudeParser { get; set; }
        IParser OffsetParser { get; set; }
        IParser RatioParser { get; set; }
        /// <summary>
        /// Reports its outcome as a bool. SampleFile has no setter, so within this interface a file
        /// is set only through this call.
        /// </summary>
        bool LoadSampleFile(string path);
        string SampleFile { get; }
    }
}
