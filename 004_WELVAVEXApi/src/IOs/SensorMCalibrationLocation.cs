/*
 * Three choices of SensorM calibration location; FirstHeaderWP is the zero default.
 */
namespace WELVAVEX.Api.IOs
{
    public enum SensorMCalibrationLocation
    {
        FirstHeaderWP,
        QuantityHeadersWP,
        AllWP
    }
}
