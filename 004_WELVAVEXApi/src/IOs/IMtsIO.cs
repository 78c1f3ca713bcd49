/*
 * Pairs an IMtsMachine with its current MtsError. None is the zero default of that enum.
 */
namespace WELVAVEX.Api.IOs
{
    public enum MtsError { None, NoClearance, NotSynchronized, IErr, NoCover, OverTemperatureDut, OverTemperatureDy, OverTemperatureR, TorqueProtection }

    public interface IMtsIO
    {
        IMtsMachine Machine { get; }
        MtsError MtsError { get; }
    }
}
