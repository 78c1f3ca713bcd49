/*
 * Gives an implementer one settable Radius as a double.
 */
namespace WELVAVEX.Api.IOs
{
    public interface IRadius
    {
        double Radius { get; set; }
    }
}
