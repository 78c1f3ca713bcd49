/*
 * Extends IMachineTestQuantity with generator control settings. Frequency, voltage and reactive
 * power each have a setpoint, a Kp, a Tn and a droop value, while power has only a setpoint. The
 * remaining members are a Kilowatt flag, synchronised switch-on, and MotorAllowed with its
 * read-only MotorCanBeAllowed.
 */
namespace WELVAVEX.Api.IOs
{
    public interface IMtsGeneratorControl : IMachineTestQuantity
    {
        bool Kilowatt { get; }
        double FrequencySetpoint { get; set; }
        double FrequencyKp { get; set; }
        double FrequencyTn { get; set; }
        double FrequencyDroop { get; set; }
        double VoltageSetpoint { get; set; }
        double VoltageKp { get; set; }
        double VoltageTn { get; set; }
        double VoltageDroop { get; set; }
        double PowerSetpoint { get; set; }
        bool SwitchOnSynchro { get; set; }
        double ReactivePowerSetpoint { get; set; }
        double ReactivePowerKp { get; set; }
        double ReactivePowerTn { get; set; }
        double ReactivePowerDroop { get; set; }
        bool MotorAllowed { get; set; }
        bool MotorCanBeAllowed { get; }

    }
}
