/*
 * Extends IStoppable with X-ray state: measured voltage and current, beta values, gate time, rate,
 * position and mode. It also exposes XRayData and the crystal calibration as an IXRayCal. IsInMode
 * tests a given mode value.
 */
using System;

namespace WELVAVEX.Api.IOs
{
    public interface IXRayStatus : IStoppable
    {
        IXRayCal CrystalCalibration { get; }
        bool IsHD { get; }
        bool UsesHD { get; }
        XRayData XRayData { get; }
        double MeasuredVoltage { get; set; }
        double MeasuredCurrent { get; set; }
        double Beta1 { get; set; }
        double Beta2 { get; set; }
        double DeltaBeta { get; set; }
        double GateTime { get; set; }
        double MeasuredBeta { get; set; }
        int Rate { get; }
        XRayPosition Position { get; }
        XRayModes Mode { get; set; }
        bool IsInMode(XRayModes value);
        event EventHandler XRayDataChanged;
    }
}
