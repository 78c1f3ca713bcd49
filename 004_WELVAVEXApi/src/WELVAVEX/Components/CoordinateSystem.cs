/*
 * Cartesian or one of two polar layouts; Cartesian is the zero default.
 */
namespace WELVAVEX.Components
{
    public enum CoordinateSystem
    {
        Cartesian,
        PolarXTurnsLeft,
        PolarYTurnsRight
    }
}
