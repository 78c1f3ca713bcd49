/*
 * A persistent waveform output with a Waveforms choice, its own IWaveformParser, and formula
 * parsers for frequency, amplitude, offset and ratio. It also has a single-shot flag and a
 * read-only voltage-control flag.
 */
namespace WELVAVEX.Api.IOs
{
    public interface IWaveform : IPersistent
    {
        bool VoltageControl { get; }

        bool SingleShot { get; set; }

        Waveforms Waveform { get; set; }

        IWaveformParser WaveformParser { get; set; }

        Components.IParser FrequencyParser { get; set; }

        Components.IParser AmplitudeParser { get; set; }

        Components.IParser OffsetParser { get; set; }

        Components.IParser RatioParser { get; set; }
    }
}
