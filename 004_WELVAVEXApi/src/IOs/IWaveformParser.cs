/*
 * An IParser that also holds an array of values, set whole and read back by index.
 */
namespace WELVAVEX.Api.IOs
{
    public interface IWaveformParser : Components.IParser
    {
        int Length { get; }

        void SetWaveform(double[] values);

        double GetValue(int index);
    }
}
