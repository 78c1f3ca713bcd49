/*
 * Declares minimal Parity and StopBits enums, each with a single member valued zero.
 */
namespace System.IO.Ports
{
    public enum Parity
    {
        None = 0,
    }

    public enum StopBits
    {
        One = 0,
    }
}
