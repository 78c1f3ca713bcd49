/*
 * Holds the parameters of a pendulum current setup. These cover nominal, limit and magnetising
 * current, pole pairs, stator resistance and slip frequency bounds. Kp and T_N pairs exist for
 * rpm, overcurrent and torque. Voltage settings and positive and negative torque corrections
 * complete the set.
 */
namespace WELVAVEX.Api.IOs
{
    public interface IMtsPendulumCurrent
    {
        /// <summary>
        /// The only read-only member; every other member can be set.
        /// </summary>
        double MachineCurrent { get; }

        double CurrentNominal { get; set; }

        double CurrentLimit { get; set; }

        double MagnetisingCurrent { get; set; }

        int NumberPolePairs { get; set; }

        double StatorResistance { get; set; }

        double LoadCompensationFactor { get; set; }

        double SlipFrequencyMax { get; set; }

        double SlipFrequencyMin { get; set; }

        double RpmK_p { get; set; }

        double RpmT_N { get; set; }

        double OvercurrentK_p { get; set; }

        double OvercurrentT_N { get; set; }

        double TorqueK_p { get; set; }

        double TorqueT_N { get; set; }

        double FactorUf { get; set; }

        double VoltageStart { get; set; }

        double VoltageNominal { get; set; }

        double TorqueCorrectionPositive { get; set; }

        double TorqueCorrectionNegative { get; set; }
    }
}
