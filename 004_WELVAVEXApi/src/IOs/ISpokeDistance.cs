/*
 * Gives an implementer one settable SpokeDistance as a double.
 */
namespace WELVAVEX.Api.IOs
{
    public interface ISpokeDistance
    {
        double SpokeDistance { get; set; }
    }
}
