/*
 * Models a sensor box that counts pulses on channel AB and shows them either as path s and angle
 * β, or in labm form as s and its derivative v. The constructor builds one of the two quantity
 * sets from the labm flag. ConvertQuantitiesToLabm and the BeginConvertToLabX/EndConvertToLabX
 * pair later swap between the sets, removing and re-adding quantities in the constructor's order.
 * The cm quantities share one base class that reads the timer counter and divides by a radius.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using WELVAVEX.Api.Properties;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{

    public class Box524032 : CASSYIO
    {
        private CASSYQuantity quantitySInMM;
        /// <summary>
        /// Only one of v in mm and β in mm is non-null at a time, chosen by the labm flag and
        /// swapped by the conversion methods; β in cm exists only in the non-labm form.
        /// </summary>
        private CASSYQuantity quantityVInMM;
        private CASSYQuantity quantityBetaInMM;

        private CASSYQuantity quantitySInCM;
        private CASSYQuantity quantityBetaInCM;

        public CASSYQuantity QuantitySInMM { get { return quantitySInMM; } }
        public CASSYQuantity QuantityVInMM { get { return quantityVInMM; } }
        public CASSYQuantity QuantityBetaInMM { get { return quantityBetaInMM; } }

        public CASSYQuantity QuantitySInCM { get { return quantitySInCM; } }
        public CASSYQuantity QuantityBetaInCM { get { return quantityBetaInCM; } }

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return CASSYIO.SensorsPocketCollection; } }

        internal override double DefaultOscilloscopeInterval { get { return 0.2; } }



        public Box524032(CASSY cassy, int ab)
            : this(cassy, ab, false)
        {
        }

        public Box524032(CASSY cassy, int ab, bool labm)
            : base(cassy, ab, 524032)
        {
            // The order of creation matters: in labm form it is s in mm, v, s in cm; otherwise s
            // in mm, β in mm, s in cm, β in cm.
            quantitySInMM = new sInMM524032(this);

            if (labm)
                quantityVInMM = new v524032(quantitySInMM);
            else
                quantityBetaInMM = new BetaInMM524032(this);

            quantitySInCM = new sInCM524032(this);

            if (!labm)
                quantityBetaInCM = new BetaInCM524032(this);

            // Configurations follow the same order as the quantities; in labm form s and v are
            // grouped into one configuration.
            AddConfiguration(quantitySInMM);
            if (labm)
                AddConfiguration(quantitySInMM, quantityVInMM);
            else
                AddConfiguration(quantityBetaInMM);
            AddConfiguration(quantitySInCM);
            if (!labm)
                AddConfiguration(quantityBetaInCM);

            // s in cm is built in both forms but starts hidden.
            quantitySInCM.Visible = false;
        }




        /// <summary>
        /// Returns false without changing anything when the box is already in labm form (no β
        /// quantities) or a β quantity is selected; otherwise it replaces both β quantities with v
        /// and returns true.
        /// </summary>
        public override bool ConvertQuantitiesToLabm()
        {
            if (quantityBetaInMM == null && quantityBetaInCM == null)
                return false;
            if (quantityBetaInMM.Selected || quantityBetaInCM.Selected)
                return false;

            RemoveQuantity(quantityBetaInMM);
            RemoveQuantity(quantityBetaInCM);
            quantityBetaInMM = quantityBetaInCM = null;

            // s in cm is taken out before v is created and added back afterwards, the same
            // sequence the labm constructor follows.
            RemoveQuantity(quantitySInCM);

            quantityVInMM = new v524032(quantitySInMM);

            AddQuantity(quantitySInCM);

            AddConfiguration(quantitySInMM, quantityVInMM);
            AddConfiguration(quantitySInCM);

            return true;
        }

        /// <summary>
        /// Rebuilds the non-labm set: v and s in cm are removed, then β in mm, s in cm and β in cm
        /// come back in the non-labm constructor's order.
        /// </summary>
        protected override void BeginConvertToLabX()
        {
            RemoveQuantity(quantityVInMM);
            RemoveQuantity(quantitySInCM);

            quantityBetaInMM = new BetaInMM524032(this);

            AddQuantity(quantitySInCM);
            quantityBetaInCM = new BetaInCM524032(this);

            AddConfiguration(quantityBetaInMM);
            AddConfiguration(quantitySInCM);
            AddConfiguration(quantityBetaInCM);
        }

        protected override void EndConvertToLabX()
        {
            base.EndConvertToLabX();

            // v is dropped only after the base conversion has run, so it is still referenced while
            // that runs.
            quantityVInMM = null;
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            g.DrawBox(g.SmallBox, SensorBoxValid);

            // Example: with Y19mm.Height 60 the socket sits 15 below SocketU and the symbol 80
            // above the socket, i.e. 65 above SocketU.
            Point socketS = g.SocketU + new Size(0, g.Y19mm.Height / 4);
            Point symbolS = socketS - new Size(0, 4 * g.Y19mm.Height / 3);

            g.DrawSymbol(symbolS, SymbolStyle.Top, this);
            // Both DIN sockets are drawn highlighted as soon as the box has any selected quantity.
            g.DrawSocket(symbolS, Sockets.Din, SelectedQuantities.Count > 0);
            g.DrawSocket(socketS, Sockets.Din, SelectedQuantities.Count > 0);

            return g.SmallBox;
        }

        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            // Only a Box524074 carries values over, mapping its s and β in mm onto this box's; any
            // other input converts nothing.
            Box524074 box = invalidInput as Box524074;

            if (box != null)
            {
                list.Convert(box.QuantitySInMM, QuantitySInMM);
                list.Convert(box.QuantityBetaInMM, QuantityBetaInMM);
            }
        }


        #region Size
        private class sInMM524032 : CASSYBmwQuantity<Box524032>
        {
            /// <summary>
            /// Links the path to v in mm, which is null unless the box is in labm form.
            /// </summary>
            public override CASSYQuantity QuantityV { get { return Input.QuantityVInMM; } }

            public sInMM524032(Box524032 input)
                : base(input, Resources.QuantityPath, "s")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0, -1.0, 1.0, 0.5, 3, Units.Meter));
                Radius = 1.0;
            }
        }

        private class v524032 : CASSYDerivationQuantity, IRangeMax, IOrigin
        {
            public double RangeMax
            {
                get { return Range.Max; }
                // Non-positive values are ignored; a positive value gives a symmetric range, e.g.
                // 2 gives -2 to 2.
                set
                {
                    if (value > 0.0)
                    {
                        Range.Min = -value;
                        Range.Max = value;
                    }
                }
            }

            public v524032(CASSYQuantity sourceQuantity)
                : base(sourceQuantity, Resources.QuantityVelocity, "v")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0, -1.0, 1.0, 0.5, 2, Units.MeterPerSecond));

                Visible = false;
            }
        }


        private class BetaInMM524032 : CASSYBmwQuantity, IRadius
        {
            public BetaInMM524032(CASSYIO input)
                : base(input, Resources.QuantityPath, "&b")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0, -6.0, 6.0, 1.0, 2, Units.Radian));
                Radius = 0.1;
            }
        }
        #endregion

        #region Time

        /// <summary>
        /// Shared base for the cm quantities: the value is the hardware counter scaled by Radius,
        /// and taring to zero resets that counter through InitRange.
        /// </summary>
        private abstract class sBetaInCM524032 : CASSYQuantity, IRangeMax, ICalibration, ITare
        {
            private double radius;

            public double RangeMax
            {
                get { return Range.Max; }
                // Only the upper bound moves; the lower bound is kept, and values of zero or below
                // are ignored.
                set
                {
                    if (value > 0.0)
                        Range.Max = value;
                }
            }

            public Tare Tare { get { return Tare.ToZero; } }
            /// <summary>
            /// The counter is reset only while the quantity is selected, since InitRange checks
            /// Selected.
            /// </summary>
            public void DoTare()
            {
                InitRange();
            }

            public double Radius
            {
                get { return radius; }
                set { radius = value; }
            }

            public sBetaInCM524032(CASSYIO input, string name, string symbol)
                : base(input, name, symbol, "$&Ds$=1 " + Units.Centi + Units.Meter)
            {
                Radius = 1.0;
            }




            /// <summary>
            /// Resets channel AB's timer to counter mode, only for a selected quantity;
            /// NullReferenceException and CASSYException from the reset are swallowed, so this
            /// method does not throw them.
            /// </summary>
            internal override void InitRange()
            {
                if (Selected)
                {
                    try
                    {
                        TimerCASSY.ResetTimer(AB, TimerModes.Counter, true, 0, 0, TimerEdges.Off, TimerEdges.Off);
                    }
                    catch (System.NullReferenceException) { }
                    catch (CASSYException) { }
                }
            }

            internal override void ExitRange()
            {
                ResetTimerCASSY();
            }

            /// <summary>
            /// Example: 25 counts with Radius 1 give 0.25; with β's Radius 0.1 the same counts give
            /// 2.5. The count is read first, then a stopped timer is re-armed through InitRange.
            /// </summary>
            internal override void SetMeasuredValue()
            {
                // s/cm  /  r/cm  = f/Hz  =>  x*f/r/Hz  =  Counts/100/r
                MeasuredValue = TimerCASSY.GetTimerCounter(AB).Counts / 100.0 / Radius;

                if (TimerCASSY.TimerStatus != TimerStates.Running)
                    InitRange();
            }
        }

        private class sInCM524032 : sBetaInCM524032
        {
            public sInCM524032(CASSYIO input)
                : base(input, Resources.QuantityPath, "s")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0, 0.0, 1.0, 0.5, 2, Units.Meter));
            }
        }

        /// <summary>
        /// Radius 0.1 makes each count worth ten times as much as for s in cm, which keeps the base
        /// Radius of 1.
        /// </summary>
        private class BetaInCM524032 : sBetaInCM524032, IRadius
        {
            public BetaInCM524032(CASSYIO input)
                : base(input, Resources.QuantityPath, "&b")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0, 0.0, 6.0, 1.0, 2, Units.Radian));
                Radius = 0.1;
            }
        }

        #endregion
    }
}
