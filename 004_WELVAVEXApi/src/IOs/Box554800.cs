/*
 * Drives an X-ray goniometer through its CASSY connection by caching the device's XRayData record,
 * writing single settings back to the device, and exposing voltage, current, angles and count rate
 * as six nested quantities. Every replacement of the cached record goes through SetXRayData, which
 * raises XRayDataChanged and notifies each selected quantity. The calibration routines SearchNull
 * and SearchCoupled, followed by SaveZero, set voltage, current and mode, run 1D or 2D angle scans
 * via DoScan and DoSquareScan, and locate the peak as a thresholded weighted mean of the counts.
 * During measurement, Rate554800.SetMeasuredValue drains samples from device memory, pushes
 * user-edited values to the device unless a Progress handler is running, and mirrors the device
 * state back into the quantities. SaveSettings must run before RestoreSettings, which writes the
 * saved record back.
 */
using WELVAVEX.Api.Properties;
using WELVAVEX.Components;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Xray apparatus
    /// </summary>
    public class Box554800 : CASSYIO, IXRayCal
    {
        /// <summary>
        /// Tube current in mA that SearchCoupled sets for each anode before scanning. An anode
        /// missing here throws KeyNotFoundException, which SearchCoupled's catch turns into false.
        /// </summary>
        private static readonly Dictionary<AnodeType, double> CurrentsForAnode = new Dictionary<AnodeType, double> {
            {AnodeType.Fe, 0.5},
            {AnodeType.Cu, 0.200},
            {AnodeType.Mo, 1},
            {AnodeType.Ag, 1},
            {AnodeType.W, 1},
            {AnodeType.Au, 1}
        };

        /// <summary>
        /// Largest accepted peak radius for SearchCoupled, measured in grid-index units of the 2D
        /// scan rather than in degrees. The intensity threshold is raised until
        /// GetWidthAndMeanIndex2D returns a radius no larger than this.
        /// </summary>
        private static readonly Dictionary<AnodeType, double> PeakWidthsForAnode = new Dictionary<AnodeType, double> {
            {AnodeType.Fe, 5.0},
            {AnodeType.Cu, 2.0},
            {AnodeType.Mo, 5.0},
            {AnodeType.Ag, 5.0},
            {AnodeType.W, 10.0},
            {AnodeType.Au, 10.0}
        };

        /// <summary>
        /// True only while a Progress handler runs. Rate554800.SetMeasuredValue reads it and then
        /// skips pushing the quantities' measured values to the device.
        /// </summary>
        private bool CrystalCalibrationInProgress { get; set; }

        private CASSYQuantity quantityU;
        private CASSYQuantity quantityI;
        private CASSYQuantity quantityBeta;
        private CASSYQuantity quantityBetaTarget;
        private CASSYQuantity quantityBetaSensor;
        private CASSYQuantity quantityRate;
        /// <summary>
        /// Device record captured by SaveSettings and written back by RestoreSettings.
        /// </summary>
        private XRayData oldXRayData;
        /// <summary>
        /// Offset in degrees between the found target position and the Bragg angle. SearchCoupled
        /// sets it and SearchNull resets it to 0; SaveZero subtracts it from the target and twice
        /// it from the sensor.
        /// </summary>
        private double betaTargetDifference;
        /// <summary>
        /// All six quantities in a fixed order; XRayBaseQuantity returns this list as its siblings.
        /// </summary>
        private ReadOnlyCollection<IQuantity> SiblingQuantities { get; }

        /// <summary>
        /// Null when the connected CASSY is not an XRay, in which case Resolution falls back to 10.
        /// </summary>
        public XRay XRay => CASSY as XRay;
        public bool Stopped { get; private set; } = true;
        public CASSYQuantity QuantityU => quantityU;
        public CASSYQuantity QuantityI => quantityI;
        public CASSYQuantity QuantityBeta => quantityBeta;
        public CASSYQuantity QuantityBetaTarget => quantityBetaTarget;
        public CASSYQuantity QuantityBetaSensor => quantityBetaSensor;
        public CASSYQuantity QuantityRate => quantityRate;

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs =>
            GetCASSYTypesCollection(CASSYTypes.XRay, CASSYTypes.XRay2);

        /// <summary>
        /// Creates the six quantities, each holding this box as Input, and registers them with beta
        /// on the x axis and rate on the y axis as default axes.
        /// </summary>
        public Box554800(CASSY cassy)
            : base(cassy, 0, 0)
        {
            quantityU = new U554800(this);
            quantityI = new I554800(this);
            quantityBeta = new Beta554800(this);
            quantityBetaTarget = new BetaTarget554800(this);
            quantityBetaSensor = new BetaSensor554800(this);
            quantityRate = new Rate554800(this);

            SiblingQuantities = new ReadOnlyCollection<IQuantity>(
                new List<IQuantity> { quantityU, quantityI, quantityBeta, quantityBetaTarget, quantityBetaSensor, quantityRate });

            AddConfiguration(new CASSYQuantity[] { quantityU, quantityI, quantityBeta, quantityBetaTarget, quantityBetaSensor, quantityRate },
                new DefaultAxes(quantityBeta, quantityRate));
        }

        #region IOs.Basebox Member
        internal override Rectangle DrawGraphic(BoxGraphics g) => g.FullRect;
        #endregion

        #region Hardware related
        public bool IsHD => XRay.IsHD;

        /// <summary>
        /// HD resolution counts as in use only on HD hardware with a step strictly between 0 and
        /// 0.1 degrees; a step of exactly 0.1 or 0 does not qualify.
        /// </summary>
        public bool UsesHD => IsHD && DeltaBeta > 0 && DeltaBeta < 0.1;

        public event EventHandler<ProgressEventArgs> Progress;

        public event EventHandler XRayDataChanged;

        /// <summary>
        /// The private setter routes through SetXRayData, so every replacement of the record raises
        /// XRayDataChanged.
        /// </summary>
        public XRayData XRayData {
            get => xrayData;
            private set => SetXRayData(value);
        }

        /// <summary>
        /// These private setters change one field and write the whole record to the device only
        /// when the value differs, so reassigning an unchanged value makes no device call.
        /// </summary>
        private double Voltage {
            get => XRayData.Voltage;
            set => SetVoltage(value);
        }

        private double Current {
            get => XRayData.Current;
            set => SetCurrent(value);
        }

        private double Beta1 {
            get => XRayData.Beta1;
            set => SetBeta1(value);
        }

        private double Beta2 {
            get => XRayData.Beta2;
            set => SetBeta2(value);
        }

        private double DeltaBeta {
            get => XRayData.DeltaBeta;
            set => SetDeltaBeta(value);
        }

        private double GateTime {
            get => XRayData.GateTime;
            set => SetGateTime(value);
        }

        private double Beta {
            get =>XRayData.Beta;
            set => SetBeta(value);
        }

        public int Rate => XRayData.Rate;

        public XRayPosition Position => XRayData.Position;

        /// <summary>
        /// Number of grid points per degree that SearchCoupled rounds positions to; for example, 10
        /// gives a 0.1 degree grid.
        /// </summary>
        public double Resolution => XRay?.Resolution ?? 10;

        /// <summary>
        /// Setting the mode writes it to the device and then reloads the full record, so the cache
        /// holds whatever state the device reports afterwards. The reload also fires
        /// XRayDataChanged.
        /// </summary>
        public XRayModes Mode {
            get => XRayData.Mode;
            set {
                XRay.Mode = value;
                XRayData = XRay.Data;
            }
        }

        /// <summary>
        /// True if any flag of value is set, so IsInMode(Replay | Scan) holds when either one is
        /// active.
        /// </summary>
        public bool IsInMode(XRayModes value) => (Mode & value) != 0;

        private XRayData xrayData;

        private void SetXRayData(XRayData value)
        {
            xrayData = value;
            XRayDataChanged?.Invoke(this, System.EventArgs.Empty);

            // Only selected quantities are notified, and each forwards the change as its own
            // XRayDataChanged event.
            foreach (var quantity in SelectedQuantities.OfType<XRayBaseQuantity>())
                quantity.OnXRayDataChanged();
        }

        private void SetVoltage(double value)
        {
            if (xrayData.Voltage != value)
            {
                xrayData.Voltage = value;
                XRay.Data = xrayData;
            }
        }

        private void SetCurrent(double value)
        {
            if (xrayData.Current != value)
            {
                xrayData.Current = value;
                XRay.Data = xrayData;
            }
        }

        private void SetBeta1(double value)
        {
            if (xrayData.Beta1 != value)
            {
                xrayData.Beta1 = value;
                XRay.Data = xrayData;
            }
        }

        private void SetBeta2(double value)
        {
            if (xrayData.Beta2 != value)
            {
                xrayData.Beta2 = value;
                XRay.Data = xrayData;
            }
        }

        private void SetDeltaBeta(double value)
        {
            if (xrayData.DeltaBeta != value)
            {
                xrayData.DeltaBeta = value;
                XRay.Data = xrayData;
            }
        }

        private void SetGateTime(double value)
        {
            if (xrayData.GateTime != value)
            {
                xrayData.GateTime = value;
                XRay.Data = xrayData;
            }
        }

        /// <summary>
        /// Moves the goniometer rather than only storing the value. In Sensor mode only the sensor
        /// arm moves. Otherwise the target moves, and in Coupled mode the sensor moves twice as far
        /// to keep the 2:1 angle ratio; for example, target 10 to 12 shifts the sensor from 20 to
        /// 24.
        /// </summary>
        private void SetBeta(double value)
        {
            if (xrayData.Beta != value)
            {
                xrayData.Beta = value;
                var position = xrayData.Position;

                if ((xrayData.Mode & XRayModes.Sensor) != 0)
                {
                    position.BetaSensor = value;
                }
                else
                {
                    if ((xrayData.Mode & XRayModes.Coupled) != 0)
                        position.BetaSensor += 2 * (value - position.BetaTarget);

                    position.BetaTarget = value;
                }

                // Only Position is sent to the device; the new Beta stays in the cached record.
                XRay.Position = position;
            }
        }
        #endregion

        #region Search null position

        /// <summary>
        /// Finds the sensor's zero by scanning the sensor from -10 to 10 degrees with the target at
        /// 0, then moving the sensor to the peak's weighted centre. Returns false if the scan
        /// fails, the peak is too broad, or a CASSYException occurs.
        /// </summary>
        public bool SearchNull()
        {
            try
            {
                // set beta1, beta2, deltaBeta and gateTime
                Voltage = 25;      // kV
                Current = 0.01;       // mA
                Mode = XRayModes.Sensor;

                XRay.Position = new XRayPosition(0.0, -10.0);

                OnProgress(0, 200);
                // search for maximum
                List<int> counts;
                // Uses steps of 0.1 degrees with a 0.2 s gate. abortScanIfDark ends the scan early
                // once a strong peak has passed and the rate has fallen off.
                if (!DoScan(out counts, -10, 10, 0.1, 0.2, true))
                    return false;

                var maximumValue = GetMaxValue1D(counts);

                // Starts at a quarter of the peak and raises the integer threshold one count at a
                // time until the counts at or above it lie within 15 indices of their weighted
                // mean (1.5 degrees at this step). For example, a maximum of 400 starts the
                // threshold at 100.
                var threshold = maximumValue / 4;
                double mean;
                while (GetWidthAndMeanIndex1D(counts, threshold, out mean) > 15)
                {
                    threshold++;
                }

                // If the threshold had to pass three quarters of the maximum (300 in that
                // example), the peak is judged too wide and the search fails.
                if (threshold > 3 * maximumValue / 4) return false;

                // Converts the mean index back to degrees: with Beta1 at -10 and a step of 0.1, a
                // mean of 98.5 gives -0.15.
                XRay.Position = new XRayPosition(0.0, Beta1 + mean * DeltaBeta);
                // setting ZP manually to 0
                betaTargetDifference = 0;
                OnProgress(100, 100);
                return true;
            }
            catch (CASSYException)
            {
                return false;
            }
        }

        #endregion
        #region Search coupled position

        /// <summary>
        /// Finds the target and sensor position of a Bragg reflection in four stages: a coarse 1D
        /// scan, a 2D scan around its maximum, an optional finer 2D scan on HD hardware, and a
        /// final move to the found position. It returns how far both axes are from the ideal Bragg
        /// geometry. Any exception, not only CASSYException, yields false.
        /// </summary>
        public bool SearchCoupled(AnodeType anode, double braggAngle, out double offsetTarget, out double offsetSensor)
        {
            // The out values start at 0, so every early false return leaves them zeroed.
            offsetTarget = offsetSensor = 0;
            try
            {
                var deltaTarget = 0.1;
                var deltaSensor = 0.2;

                var stepsTarget = 10;
                var stepsSensor = 7;

                // set beta1, beta2, deltaBeta and gateTime
                Voltage = 35;      // kV
                Current = CurrentsForAnode[anode];                   // mA
                Mode = XRayModes.Target;
                // set XRay to bragg angle
                XRay.Position = new XRayPosition(0, 2 * braggAngle);

                // Progress total is 250 for the coarse scan plus 15 rows × 21 points = 315 for the
                // 2D scan, 565 in all.
                OnProgress(0, 250 + (2 * stepsSensor + 1) * (2 * stepsTarget + 1));

                List<int> counts;
                // Coarse scan from 5 degrees below to 20 degrees above the Bragg angle in 0.1
                // steps with a 0.1 s gate; the sensor was placed at twice the Bragg angle just
                // above.
                if (!DoScan(out counts, braggAngle - 5, braggAngle + 20, 0.1, 0.1, true))
                    return false;

                var maximumValue = GetMaxValue1D(counts);

                // Converts the first index of the largest count to degrees; the sensor start is
                // the ideal 2:1 angle.
                var betaTarget = Beta1 + counts.IndexOf(maximumValue) * DeltaBeta;
                var betaSensor = 2 * braggAngle;

                List<List<int>> counts2D;
                // counts2D[x] is the row at sensor offset x - stepsSensor, and counts2D[x][y] is
                // the point at target offset y - stepsTarget. This is why meanX later corrects the
                // sensor and meanY the target.
                if (!DoSquareScan(out counts2D, betaTarget, betaSensor, stepsTarget, stepsSensor, deltaTarget, deltaSensor))
                    return false;

                maximumValue = GetMaxValue2D(counts2D);
                // The threshold starts at half the 2D maximum and is raised until the
                // above-threshold points fit the anode's peak radius. Passing three quarters of
                // the maximum fails, as in SearchNull.
                var intensityThreshold = maximumValue / 2;

                double meanY, meanX, stdDeviation;
                // stdDeviation receives the maximum radius returned by GetWidthAndMeanIndex2D, not
                // a statistical deviation.
                while ((stdDeviation = GetWidthAndMeanIndex2D(counts2D, intensityThreshold, out meanX, out meanY)) > PeakWidthsForAnode[anode])
                {
                    intensityThreshold++;
                }

                if (intensityThreshold > 3 * maximumValue / 4) return false;

                // redo scan with finer graduation
                if (XRay.IsHD && stdDeviation < 3)
                {
                    // On HD hardware with a compact peak, the scan recentres on the coarse result
                    // and rescans an 11 × 11 grid at half the step. It reuses the coarse threshold
                    // without raising it further.
                    betaTarget = Math.Round(betaTarget * XRay.Resolution) / XRay.Resolution + (meanY - stepsTarget) * deltaTarget;
                    betaSensor = Math.Round(betaSensor * XRay.Resolution) / XRay.Resolution + (meanX - stepsSensor) * deltaSensor;

                    deltaTarget = 0.05;
                    deltaSensor = 0.1;

                    stepsTarget = 5;
                    stepsSensor = 5;

                    // Progress restarts at 0 with 121 points for the fine scan.
                    OnProgress(0, (2 * stepsSensor + 1) * (2 * stepsTarget + 1));
                    List<List<int>> counts2DHD;
                    if (!DoSquareScan(out counts2DHD, betaTarget, betaSensor, stepsTarget, stepsSensor, deltaTarget, deltaSensor))
                        return false;

                    maximumValue = GetMaxValue2D(counts2DHD);
                    stdDeviation = GetWidthAndMeanIndex2D(counts2DHD, intensityThreshold, out meanX, out meanY);
                }

                // Sets the final position by snapping the scan centre to the Resolution grid and
                // adding the mean's offset from the centre index. With Resolution 10, a centre of
                // 12.34, meanY 11.7, stepsTarget 10 and a step of 0.1, the target becomes 12.3 +
                // 0.17 = 12.47.
                betaTarget = Math.Round(betaTarget * XRay.Resolution) / XRay.Resolution + (meanY - stepsTarget) * deltaTarget;
                betaSensor = Math.Round(betaSensor * XRay.Resolution) / XRay.Resolution + (meanX - stepsSensor) * deltaSensor;

                // zeroOffset is the part that lies off the grid: 12.47 rounds to 12.5, giving
                // -0.03. Both axes then move onto the grid, the sensor by twice the offset to keep
                // the coupling.
                var zeroOffset = betaTarget - Math.Round(betaTarget * XRay.Resolution) / XRay.Resolution;
                XRay.Position = new XRayPosition(betaTarget - zeroOffset, betaSensor - 2 * zeroOffset);
                // Computes the rounded Bragg angle minus the offset: with a Bragg angle of 12.0
                // this is round(120.3)/10 = 12.0, so offsetTarget is 12.5 - 12.0 = 0.5. Both
                // offsets are computed from the Position read back from the device.
                betaTargetDifference = Math.Round((braggAngle - zeroOffset) * XRay.Resolution) / XRay.Resolution;
                offsetTarget = XRay.Position.BetaTarget - betaTargetDifference;
                offsetSensor = XRay.Position.BetaSensor - 2 * betaTargetDifference;

                OnProgress(100, 100);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion
        #region Position / Zero calibration

        /// <summary>
        /// Stops a running search by switching HV off if it is on. DoScan then returns false,
        /// because IsCancelled is true.
        /// </summary>
        public void CancelSearch()
        {
            try
            {
                if (IsInMode(XRayModes.HV))   // check hv button -> stop scan
                    Mode = XRayModes.HV;
            }
            catch (CASSYException)
            {
            }
        }

        /// <summary>
        /// Cancellation is read from the HV flag and is not stored separately.
        /// </summary>
        public bool IsCancelled => !IsInMode(XRayModes.HV);

        /// <summary>
        /// Applies the offset found by SearchCoupled or SearchNull to the stored zero. In Sensor
        /// mode it shifts the position by betaTargetDifference (the sensor by twice that), drives
        /// both arms there in Coupled mode, waits until the physical position matches within 0.001
        /// degrees, and then sets SaveZero mode. Any CASSYException silently ends the sequence.
        /// </summary>
        public void SaveZero()
        {
            try
            {
                if (IsInMode(XRayModes.HV))    // maximum was missed, check hv button -> stop scan
                    Mode = XRayModes.HV;
                // disable coupled/target mode (aka sensor mode)
                Mode = XRayModes.Sensor;
                // correct ZP
                XRay.Position = new XRayPosition(
                    XRay.Position.BetaTarget - betaTargetDifference,
                    XRay.Position.BetaSensor - 2 * betaTargetDifference);
                // move to physical position
                Mode = XRayModes.Coupled;
                // Polls with no delay or limit and reports a progress event on each pass, so the
                // loop ends only when both axes match or a call throws.
                while (Math.Abs(XRay.PhysPosition.BetaSensor - XRay.Position.BetaSensor) > 0.001 ||
                       Math.Abs(XRay.PhysPosition.BetaTarget - XRay.Position.BetaTarget) > 0.001)
                {
                    OnProgress(false);
                }
                // save zero
                Mode = XRayModes.SaveZero;
            }
            catch (CASSYException)
            {
            }
        }

        #endregion
        #region Save/restore settings

        public void SaveSettings()
        {
            try
            {
                // Assigns both the cache, which raises XRayDataChanged, and the copy that
                // RestoreSettings writes back.
                oldXRayData = XRayData = XRay.Data;
            }
            catch (CASSYException)
            {
            }
        }

        public void RestoreSettings()
        {
            try
            {
                XRay.Data = oldXRayData;
                // Restores only the goniometer mode flags, and only when none of them is currently
                // active, since IsInMode tests for any flag.
                var mode = oldXRayData.Mode & XRayModes.GoniometerModes;
                if (!IsInMode(mode))
                    Mode = mode;
                // HV is then switched off if it is on after the restore.
                if (IsInMode(XRayModes.HV))
                    Mode = XRayModes.HV;
                Thread.Sleep(250);
                OnProgress(false);
            }
            catch (CASSYException)
            {
            }
        }

        #endregion
        #region private methods
        /// <summary>
        /// Scans a rectangle as one target line per sensor offset from -stepsSensor to
        /// +stepsSensor, each line with 2*stepsTarget+1 points, a 0.1 s gate and no dark abort. The
        /// first failed line returns false and keeps the rows gathered so far.
        /// </summary>
        private bool DoSquareScan(out List<List<int>> counts2D, double betaTarget,
            double betaSensor, int stepsTarget, int stepsSensor, double deltaTarget, double deltaSensor)
        {
            counts2D = new List<List<int>>();
            // switch on beam and analyzer
            Mode = XRayModes.Target;

            for (var sensor = -stepsSensor; sensor <= stepsSensor; sensor++)
            {
                // rough scan
                XRay.Position = new XRayPosition(betaTarget - stepsTarget * deltaTarget, betaSensor + sensor * deltaSensor);
                List<int> counts;
                if (!DoScan(out counts, betaTarget - stepsTarget * deltaTarget, betaTarget + stepsTarget * deltaTarget,
                    deltaTarget, 0.1, false))
                    return false;

                counts2D.Add(counts);
            }
            return true;
        }

        /// <summary>
        /// Sets the range, step and gate (each sent only if changed), starts Scan with HoldHV, and
        /// reads one sample per loop pass until the device clears Scan. Returns false if a read
        /// fails or if HV is off at the end.
        /// </summary>
        private bool DoScan(out List<int> counts, double beta1, double beta2,
            double deltaBeta, double gateTime, bool abortScanIfDark)
        {
            Beta1 = beta1;
            Beta2 = beta2;
            DeltaBeta = deltaBeta;
            GateTime = gateTime;

            counts = new List<int>();
            Mode = XRayModes.Scan | XRayModes.HoldHV;

            while (IsInMode(XRayModes.Scan))
            {
                if (!FillCountsList(counts, abortScanIfDark))
                    return false;
            }
            return !IsCancelled;
        }

        /// <summary>
        /// Reads the sample at the next index (counts.Count) and appends its counts. On a
        /// CASSYException it refreshes the record from GetMemory(-1) and returns true without
        /// appending, so the loop retries the same index; only a second exception returns false.
        /// </summary>
        private bool FillCountsList(List<int> counts, bool abortScanIfDark)
        {
            try
            {
                var data = XRay.GetMemory(counts.Count);
                counts.Add(data.Counts);

                if (abortScanIfDark)
                {
                    // The dark abort compares rates in counts per second. Once the highest sample
                    // exceeds 500/s and the newest falls below 10/s, writing Scan during a scan
                    // ends it, the same way Stop does. For example, a 0.2 s gate with a maximum of
                    // 150 counts (750/s) and a new sample of 1 count (5/s) stops the scan.
                    var peak = GetMaxValue1D(counts) / data.GateTime;
                    var count = data.Counts / data.GateTime;
                    if (peak > 500 && count < 10 && IsInMode(XRayModes.Scan))
                        Mode = XRayModes.Scan;
                }

                OnProgress(true);
            }
            catch (CASSYException)
            {
                try
                {
                    XRayData = XRay.GetMemory(-1);
                }
                catch (CASSYException)
                {
                    return false;
                }
                OnProgress(false);
            }
            return true;
        }

        /// <summary>
        /// Returns int.MinValue for an empty list.
        /// </summary>
        private static int GetMaxValue1D(List<int> list)
        {
            var maximumValue = int.MinValue;
            foreach (var i in list) maximumValue = Math.Max(maximumValue, i);
            return maximumValue;
        }

        /// <summary>
        /// Returns the maximum over all rows, or int.MinValue if there are no rows or every row is
        /// empty.
        /// </summary>
        private static int GetMaxValue2D(List<List<int>> list)
        {
            var maxValue = int.MinValue;
            foreach (var innerList in list) maxValue = Math.Max(maxValue, GetMaxValue1D(innerList));
            return maxValue;
        }

        /// <summary>
        /// Returns the count-weighted mean index of samples at or above the threshold, and the
        /// largest distance of any such index from that mean. For example, counts 0,5,10,5,0 with
        /// threshold 5 give a sum of 20, a weighted index sum of 40, mean 2 and width 1. If nothing
        /// reaches the threshold, the sum is 0, mean becomes NaN and width is 0, which ends the
        /// caller's raising loop.
        /// </summary>
        private double GetWidthAndMeanIndex1D(List<int> counts, int threshold, out double mean)
        {
            double sum = 0, hits = 0;
            for (var index = 0; index < counts.Count; index++)
            {
                if (counts[index] < threshold) continue;
                sum += counts[index];
                hits += counts[index] * index;
            }
            mean = hits / sum;

            var width = 0.0;
            if (sum > 0)
                for (var i = 0; i < counts.Count; i++)
                    if (counts[i] >= threshold)
                        width = Math.Max(width, Math.Abs(i - mean));

            return width;
        }

        /// <summary>
        /// 2D version with a strict comparison, so values must exceed the threshold. x indexes rows
        /// (sensor) and y indexes columns (target). It returns the largest Euclidean distance, in
        /// index units, of any above-threshold point from the weighted centre (meanX, meanY); for
        /// example, equal points at (7,9) and (7,11) give centre (7,10) and radius 1.
        /// </summary>
        double GetWidthAndMeanIndex2D(List<List<int>> values, int threshold, out double meanX, out double meanY)
        {
            double sum = 0, hits = 0, hits2 = 0;
            for (var x = 0; x < values.Count; x++)
            {
                for (var y = 0; y < values[x].Count; y++)
                {
                    if (values[x][y] <= threshold) continue;
                    sum += values[x][y];
                    hits += x * values[x][y];
                    hits2 += y * values[x][y];
                }
            }
            meanX = hits / sum;
            meanY = hits2 / sum;

            var width = 0.0;
            if (sum > 0)
            {
                var width2 = 0.0;
                for (var x = 0; x < values.Count; x++)
                    for (var y = 0; y < values[x].Count; y++)
                        if (values[x][y] > threshold)
                            width2 = Math.Max(width2, (x - meanX) * (x - meanX) + (y - meanY) * (y - meanY));

                width = Math.Sqrt(width2);
            }

            return width;
        }

        private void OnProgress(int value, int max) => OnProgress(new ProgressEventArgs(value, max));

        private void OnProgress(bool step) => OnProgress(new ProgressEventArgs(step));

        /// <summary>
        /// Sets CrystalCalibrationInProgress only while the handlers run; the finally block clears
        /// it even if a handler throws.
        /// </summary>
        private void OnProgress(ProgressEventArgs progressEventArgs)
        {
            try
            {
                CrystalCalibrationInProgress = true;
                Progress?.Invoke(this, progressEventArgs);
            }
            finally
            {
                CrystalCalibrationInProgress = false;
            }
        }

        #endregion

        /// <summary>
        /// Base for the six quantities, forwarding device state and settings to the owning box
        /// (Input) so that all quantities share one cached record and one mode. Its
        /// SetMeasuredValue does nothing; Beta554800 and Rate554800 override it.
        /// </summary>
        private abstract class XRayBaseQuantity : CASSYQuantity<Box554800>, IXRayStatus, IStoppable
        {
            internal override bool DefaultOpen => false;
            public override bool IsMcaOscilloscopeChannel => true;
            public override ReadOnlyCollection<IQuantity> SiblingQuantities => Input.SiblingQuantities;

            public IXRayCal CrystalCalibration => Input;

            public bool IsHD => Input.IsHD;

            public bool UsesHD => Input.UsesHD;

            public XRayData XRayData => Input.XRayData;

            public double MeasuredVoltage { get => Input.QuantityU.MeasuredValue; set => Input.QuantityU.MeasuredValue = value; }

            public double MeasuredCurrent { get => Input.QuantityI.MeasuredValue; set => Input.QuantityI.MeasuredValue = value; }

            public double Beta1 { get => Input.Beta1; set => Input.Beta1 = value; }

            public double Beta2 { get => Input.Beta2; set => Input.Beta2 = value; }

            public double DeltaBeta { get => Input.DeltaBeta; set => Input.DeltaBeta = value; }

            public double GateTime { get => Input.GateTime; set => Input.GateTime = value; }

            public double MeasuredBeta { get => Input.QuantityBeta.MeasuredValue; set => Input.QuantityBeta.MeasuredValue = value; }

            public int Rate => Input.Rate;

            public XRayPosition Position => Input.Position;

            public XRayModes Mode { get => Input.Mode; set => Input.Mode = value; }

            public bool Stopped { get => Input.Stopped; set => Input.Stopped = value; }

            public bool IsInMode(XRayModes value) => Input.IsInMode(value);

            public event EventHandler XRayDataChanged;

            public XRayBaseQuantity(Box554800 input, string name, string symbol) : base(input, name, symbol) { }

            /// <summary>
            /// Called by Box554800.SetXRayData for each selected quantity.
            /// </summary>
            internal void OnXRayDataChanged() {
                XRayDataChanged?.Invoke(this, System.EventArgs.Empty);
            }

            internal override void SetMeasuredValue() { }
        }

        #region private classes
        private class U554800 : XRayBaseQuantity, IDragValue
        {
            public U554800(Box554800 input)
                : base(input, Properties.Resources.QuantityVoltage, "U")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1, 0, 40, 0.5, 1, Units.Kilo + Units.Volt));
            }

            /// <summary>
            /// Reloads the record from the device, keeping the cached one if that call throws, and
            /// then shows the current voltage.
            /// </summary>
            internal override void InitRange()
            {
                if (!Selected) return;
                try
                {
                    Input.XRayData = Input.XRay.Data;
                }
                catch (CASSYException) { }
                MeasuredValue = Input.Voltage;
            }

            /// <summary>
            /// Leaving the range switches HV off if it is on.
            /// </summary>
            internal override void ExitRange()
            {
                if (!Selected) return;
                try
                {
                    if (IsInMode(XRayModes.HV)) Mode = XRayModes.HV;
                }
                catch (CASSYException) { }
            }

            public bool AllowDrop => false;
        }

        private class I554800 : XRayBaseQuantity, IDragValue
        {
            public I554800(Box554800 input)
                : base(input, Properties.Resources.QuantityCurrent, "I")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1, 0, 1, 0.05, 2, Units.Milli + Units.Ampere));
            }

            internal override void InitRange()
            {
                if (Selected) MeasuredValue = Input.Current;
            }

            public bool AllowDrop => false;

            public override int AB => 1;
        }

        private class Beta554800 : XRayBaseQuantity, IXRayBeta, IDragValue
        {
            public Beta554800(Box554800 input)
                : base(input, Properties.Resources.QuantityAngle, "&b")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 60, 10, 1, Units.Degree));
            }

            internal override void InitRange()
            {
                if (!Selected) return;
                try
                {
                    MeasuredValue = Input.Beta;
                }
                catch (CASSYException) { }
            }

            /// <summary>
            /// Estimates scan time as gate time × remaining steps. With Beta1 0, Beta2 10, a step
            /// of 0.1 and a 1 s gate, a fresh scan needs 101 s; during a scan at Value 5 it needs
            /// 51 s. A zero or negative step gives 0.
            /// </summary>
            private double GetRemainingTime()
            {
                if (DeltaBeta > 0)
                {
                    if (IsInMode(XRayModes.Scan) && values.Count > 0)
                        return GateTime * ((Beta2 - Value) / DeltaBeta + 1);
                    return GateTime * ((Beta2 - Beta1) / DeltaBeta + 1);
                }
                return 0;
            }

            public double RemainingTime => GetRemainingTime();

            public override bool IsMcaX => true;

            public bool AllowDrop => false;

            public double RangeMin { get => Range.Min; set => Range.Min = value; }

            public double RangeMax { get => Range.Max; set => Range.Max = value; }

            /// <summary>
            /// Shows two decimals when HD resolution is in use and one otherwise; nothing changes
            /// while the device is closed.
            /// </summary>
            internal override void SetMeasuredValue()
            {
                if (Input.XRay.IsOpen)
                    Range.Dec = Input.UsesHD ? 2 : 1;
            }
        }

        private class BetaTarget554800 : XRayBaseQuantity
        {
            public BetaTarget554800(Box554800 input)
                : base(input, Properties.Resources.QuantityAngle, "&b_T")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 360, 45, 1, Units.Degree));
                // The individual arm angles stay hidden; Rate554800.SetMeasuredValue fills them
                // from Position.
                Visible = false;
            }
        }

        private class BetaSensor554800 : XRayBaseQuantity
        {
            public BetaSensor554800(Box554800 input)
                : base(input, Properties.Resources.QuantityAngle, "&b_S")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -10, 170, 45, 1, Units.Degree));
                Visible = false;
            }
        }

        private class Rate554800 : XRayBaseQuantity, IChannelsAutoRange, IMcaControl
        {
            /// <summary>
            /// Counts as demo unless the CASSYs collection exists and ScanXRays is true; demo
            /// samples record a fixed rate of 9999.
            /// </summary>
            bool IsDemo => CASSY.CASSYs?.ScanXRays != true;

            public override string ValueText => IsDemo ? "DEMO" : base.ValueText;

            public double PlannedTime { get; set; }

            public override ReadOnlyCollection<IQuantity> SiblingQuantities => Input.QuantityBeta.SiblingQuantities;

            public Rate554800(Box554800 input)
                : base(input, Properties.Resources.QuantityRate, "R")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 10, 5, 0, Units.PerSecond));
            }

            /// <summary>
            /// Ignores xyAxes and only raises a range change.
            /// </summary>
            public void ResetScale(bool xyAxes)
            {
                OnRangeChanged();
            }

            /// <summary>
            /// Marks the quantity as running and starts a scan unless Replay or Scan is already
            /// active; a CASSYException on start is ignored.
            /// </summary>
            internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
            {
                base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
                Stopped = false;
                if (!IsInMode(XRayModes.Replay | XRayModes.Scan))
                {
                    try
                    {
                        Mode = XRayModes.Scan;
                    }
                    catch (CASSYException) { }
                }
            }

            /// <summary>
            /// Works in order: flag a button press, drain new samples, push user edits to the
            /// device, then mirror the device back into all quantities.
            /// </summary>
            internal override void SetMeasuredValue()
            {
                // When stopped while Scan or Replay is active and HoldHV is off, sets
                // ButtonPressed on the CASSY.
                if (Stopped && !IsInMode(XRayModes.HoldHV) && IsInMode(XRayModes.Replay | XRayModes.Scan))
                    CASSY.ButtonPressed = true;

                if (!Stopped)
                {
                    try
                    {
                        XRayData data;
                        // Reads samples from index values.Count onward and appends voltage,
                        // current, angle and rate (counts / gate) to the four quantities' value
                        // lists. It keeps reading while the returned sample carries Replay.
                        do
                        {
                            data = Input.XRay.GetMemory(values.Count);
                            Input.QuantityU.values.Add(data.Voltage);
                            Input.QuantityI.values.Add(data.Current);
                            Input.QuantityBeta.values.Add(data.Beta);
                            values.Add(IsDemo ? 9999 : (data.Counts / data.GateTime));
                        } while ((data.Mode & XRayModes.Replay) != 0);
                    }
                    catch (CASSYException) { }

                    // Once the device leaves Scan, the quantity counts as stopped; an active
                    // Replay is then switched off.
                    if (!IsInMode(XRayModes.Scan))
                        Stopped = true;

                    if (IsInMode(XRayModes.Replay))
                        Mode = XRayModes.Replay;
                }

                if (!Input.CrystalCalibrationInProgress)
                {
                    if (Input.QuantityU.MeasuredValue != Input.Voltage)
                        Input.Voltage = Input.QuantityU.MeasuredValue;
                    if (Input.QuantityI.MeasuredValue != Input.Current)
                        Input.Current = Input.QuantityI.MeasuredValue;
                    if (Input.QuantityBeta.MeasuredValue != Input.Beta)
                        Input.Beta = Input.QuantityBeta.MeasuredValue;
                }

                // The record is then reloaded and every quantity shows the device values, so any
                // edit that was not sent is replaced.
                Input.XRayData = Input.XRay.Data;
                Input.QuantityU.MeasuredValue = Input.Voltage;
                Input.QuantityI.MeasuredValue = Input.Current;
                Input.QuantityBeta.MeasuredValue = Input.Beta;
                Input.QuantityBetaTarget.MeasuredValue = Input.Position.BetaTarget;
                Input.QuantityBetaSensor.MeasuredValue = Input.Position.BetaSensor;
                MeasuredValue = Rate;
                // Decimals follow the gate time: ceil(log10 t) gives -1 for 0.1 s, 0 for 0.2 s or
                // 1 s, and 1 for 10 s; a zero gate gives 0.
                Range.Dec = Input.GateTime > 0 ? (int)Math.Ceiling(Math.Log10(Input.GateTime)) : 0;
            }

            /// <summary>
            /// Ends a running scan by writing Scan again, and marks the quantity stopped even if
            /// that write throws.
            /// </summary>
            public void Stop()
            {
                if (IsInMode(XRayModes.Scan))
                {
                    try
                    {
                        Mode = XRayModes.Scan;
                    }
                    catch (CASSYException) { }
                }
                Stopped = true;
            }
        }
        #endregion
    }
}
