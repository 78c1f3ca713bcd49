/*
 * Defines the contract for an MCA input and its settings. McaMode and ChannelCount can be set,
 * while Counts, PlannedTime and ElapsedTime are read-only. Gain, CoincidenceMin and CoincidenceMax
 * are also settable. An energy calibration is built from one or two bin and energy points and
 * applied through GetEnergy. Change events are grouped, so one event stands for several related
 * properties. QuantityX and QuantityE expose the quantities that an implementer provides.
 */
using WELVAVEX.Components;
using System;

namespace WELVAVEX.Api.IOs
{
    public enum McaMode { None, MultiChannel, SingleChannel, Coincidence, AntiCoincidence }

    /// <summary>
    /// Off, Normal and LiveValue name the default state 0: no recording, single live values.
    /// Regulated records at the regular measuring interval; Process runs outside a recording as a
    /// process control.
    /// </summary>
    public enum MeasurementMode { SingleMeasurement, SlowOscilloscope, FastOscilloscope, AutoOscilloscope, Regulated, Process,
        Off = SingleMeasurement, Normal = SingleMeasurement, LiveValue = SingleMeasurement }

    public interface IMca
    {
        /// <summary>
        /// Read-only and typed as MeasurementMode, while McaMode just below can be set.
        /// </summary>
        MeasurementMode OscilloscopeMode { get; }
        McaMode McaMode { get; set; }
        CASSYIO Input { get; }
        int ChannelCount { get; set; }
        double Counts { get; }
        double PlannedTime { get; }
        double ElapsedTime { get; }
        double Gain { get; set; }
        double CoincidenceMin { get; set; }
        double CoincidenceMax { get; set; }
        bool CalibrationIsGlobal { get; }
        int CalibrationPoints { get; }
        double Bin1 { get; }
        double Energy1 { get; }
        double Bin2 { get; }
        double Energy2 { get; }
        double GetEnergy(double channel);
        void ResetCalibration(bool isGlobal);
        /// <summary>
        /// The one-point and two-point overloads take parameters that match Bin1, Energy1, Bin2 and
        /// Energy2 by name. The isGlobal flag matches CalibrationIsGlobal and the isGlobal flag of
        /// ResetCalibration.
        /// </summary>
        void SetCalibration(double bin1, double energy1, bool isGlobal);
        void SetCalibration(double bin1, double energy1, double bin2, double energy2, bool isGlobal);
        IQuantity QuantityX { get; }
        IQuantity QuantityE { get; }
        /// <summary>
        /// Each event here covers the properties named in it, for example
        /// McaModeChannelCountChanged for both McaMode and ChannelCount. Only CalibrationChanged
        /// carries its own event args type.
        /// </summary>
        event EventHandler OscilloscopeModeChanged;
        event EventHandler McaModeChannelCountChanged;
        event EventHandler TimesCountsMaxChanged;
        event EventHandler GainCoincidenceMinMaxChanged;
        event EventHandler<CalibrationChangedEventArgs> CalibrationChanged;
    }

    /// <summary>
    /// Has no access modifier, so it is internal to the assembly, unlike IMca. It adds a settable
    /// PlannedTime and Stop.
    /// </summary>
    interface IMcaControl
    {
        double PlannedTime { get; set; }
        void Stop();
    }

    /// <summary>
    /// The contract does not fix the length that SetStartingValues expects for its array.
    /// </summary>
    public interface IMcaInit
    {
        void SetStartingValues(double[] startingValues);
    }
}
