/*
 * Runs zero and coupled searches that return bool results and can be cancelled, and raises
 * Progress events. It can save the zero and save or restore settings. It exposes XRayData with its
 * change event and a Resolution.
 */
using System;

namespace WELVAVEX.Api.IOs
{
    public interface IXRayCal
    {
        bool SearchNull();

        bool SearchCoupled(AnodeType anode, double braggAngle, out double offsetTarget, out double offsetSensor);

        void CancelSearch();

        bool IsCancelled { get; }

        void SaveZero();

        void SaveSettings();

        void RestoreSettings();

        event EventHandler<ProgressEventArgs> Progress;

        XRayData XRayData { get; }

        event EventHandler XRayDataChanged;

        double Resolution { get; }
    }
}
