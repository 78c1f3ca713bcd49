/*
 * Settings for a generator test. Rpm and Torque are each paired with a read-only maximum. The
 * excitation has a mode, start and stop voltages and a ramp time. The remaining members are
 * synchronised switch-on and motor permission.
 */
namespace WELVAVEX.Api.IOs
{
    public interface IMtsGeneratorTest
    {
        double Rpm { get; set; }
        double RpmMax { get; }

        bool SwitchOnSynchro { get; set; }

        double Torque { get; set; }
        double TorqueMax { get; }

        MtsGeneratorTestExcitation Excitation { get; set; }
        double ExcitationStartVoltage { get; set; }
        double ExcitationStopVoltage { get; set; }
        double ExcitationRampTime { get; set; }

        bool MotorAllowed { get; set; }
        bool MotorCanBeAllowed { get; }
    }
}
