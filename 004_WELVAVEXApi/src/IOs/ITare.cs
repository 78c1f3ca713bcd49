/*
 * Names the tare target as a Tare value and offers DoTare to act on it.
 */
namespace WELVAVEX.Api.IOs
{
    public enum Tare { ToZero, To100Percent, To370Ppm }

    public interface ITare
    {
        Tare Tare { get; }
        void DoTare();
    }
}
