/*
 * Exposes one settable bool, Toggle, for an implementer to switch.
 */
namespace WELVAVEX.Api.IOs
{
    public interface IToggle
    {
        bool Toggle { get; set; }
    }
}
