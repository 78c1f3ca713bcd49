/*
 * Settings for a motor test. Start and stop conditions are chosen from rpm, torque and current,
 * each with matching start and stop values. It also has a mode, a ramp type, an input source, ramp
 * and step times, and a switch output with its own rpm and current. Status and Clearance are
 * read-only, and generator permission completes the set.
 */
namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Used for both StartCondition and StopCondition.
    /// </summary>
    public enum MtsMotorTestCondition { ConditionRpm, ConditionTorque, ConditionCurrent }

    public interface IMtsMotorTest
    {
        bool Kilowatt { get;  }

        MtsStatus Status { get; }

        bool Clearance { get; }

        MtsMotorTestMode Mode { get; set; }

        MtsMotorTestRampType RampType { get; set; }

        int InputSource { get; set; }

        MtsMotorTestCondition StartCondition { get; set; }
        MtsMotorTestCondition StopCondition { get; set; }
        double Rpm { get; set; }
        double RpmStart { get; set; }
        double RpmStop { get; set; }
        double Torque { get; set; }
        double TorqueStart { get; set; }
        double TorqueStop { get; set; }
        double CurrentStart { get; set; }
        double CurrentStop { get; set; }
        double RampTime { get; set; }
        double StepTime { get; set; }

        MtsSwitchOutputMode SwitchOutputMode { get; set; }

        double SwitchOutputRpm { get; set; }
        double SwitchOutputCurrent { get; set; }

        bool GeneratorAllowed { get; set; }
        bool GeneratorCanBeAllowed { get; }
    }
}
