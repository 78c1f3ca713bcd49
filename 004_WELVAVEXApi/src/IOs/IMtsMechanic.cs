/*
 * Extends IMachineTestQuantity with a mechanic mode and two sets of rpm settings. The static set
 * uses a measurement count and a step time, and the dynamic set uses a ramp time.
 */
namespace WELVAVEX.Api.IOs
{
    public interface IMtsMechanic : IMachineTestQuantity
    {
        MtsMechanicMode Mode { get; set; }
        int StaticNumMeasurements { get; set; }
        double StaticRpmStart { get; set; }
        double StaticRpmStop { get; set; }
        double StaticStepTime { get; set; }
        double DynamicRpmStart { get; set; }
        double DynamicRpmStop { get; set; }
        double DynamicRampTime { get; set; }

    }
}
