/*
 * Combines value editing, dragging and persistence with a delay and a switch-on flag.
 */
namespace WELVAVEX.Api.IOs
{
    public interface IStepWithDelay : IEditValue, IDragValue, IPersistent
    {
        bool SwitchOnDuringMeasurement { get; set; }
        double Delay { get; set; }
    }
}
