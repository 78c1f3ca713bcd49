/*
 * Models a GM counter box with an event-count quantity N and a rate quantity R, and coordinates GM
 * coincidence between such boxes on the same CASSY. Each instance joins a static list when added
 * to the CASSY inputs and leaves it when removed. Whether coincidence is possible is recomputed on
 * quantity selection and after translation. Gate time, source-rate sound and the on/off switch
 * flow from a quantity into its box and from there to every coincident quantity on that CASSY. The
 * quantities re-raise the box's possible-changed event as their own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
    public class Box524033 : CASSYIO
    {
        #region Fields
        /// <summary>
        /// Shared by every instance on every CASSY; each loop filters by CASSY so boxes on
        /// different devices never influence each other.
        /// </summary>
        private static List<Box524033> myInputs = new List<Box524033>();
        #endregion

        private CASSYQuantity quantityN;
        public CASSYQuantity QuantityN { get { return quantityN; } }

        private CASSYQuantity quantityR;
        public CASSYQuantity QuantityR { get { return quantityR; } }

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return CASSYIO.SensorsPocketMobileCollection; } }


        #region Properties

        #region CoincidenceProperties
        /// <summary>
        /// The getter returns only this box's copy; setting it pushes the value out to the
        /// coincident quantities on the same CASSY.
        /// </summary>
        private double GMCoincidenceGateTime
        {
            get { return gmCoincidenceGateTime; }
            set { SetGMCoincidenceGateTime(value); }
        }

        private bool GMCoincidenceSourceRateSound
        {
            get { return gmCoincidenceSourceRateSound; }
            set { SetGMCoincidenceSourceRateSound(value); }
        }

        /// <summary>
        /// Write-only switch: true acts only while coincidence is possible, false always clears it.
        /// </summary>
        private bool GMCoincidence
        {
            set { SetGMCoincidence(value); }
        }

        private event EventHandler GMCoincidencePossibleChanged;

        /// <summary>
        /// Kept equal across all boxes on one CASSY by SetGMCoincidencePossible.
        /// </summary>
        private bool gmCoincidencePossible;

        private bool gmCoincidenceSourceRateSound;

        private double gmCoincidenceGateTime;

        private double gmVoltage;

        private bool GMCoincidencePossible
        {
            get { return gmCoincidencePossible; }
        }
        #endregion

        /// <summary>
        /// The setter runs through the virtual SetGMVoltage, so a derived box sees every change.
        /// </summary>
        protected double GMVoltage
        {
            get { return gmVoltage; }
            set { SetGMVoltage(value); }
        }
        #endregion





        public Box524033(CASSY cassy, int ab)
            : this(cassy, ab, 524033)
        {
        }

        /// <summary>
        /// Taking the box number as a parameter lets subclasses reuse this setup under their own
        /// number.
        /// </summary>
        protected Box524033(CASSY cassy, int ab, int sensorBox)
            : base(cassy, ab, sensorBox)
        {
            quantityN = new N524033(this);
            quantityR = new R524033(this);

            // Each quantity gets its own configuration with an index-based default axis.
            AddConfiguration(new CASSYQuantity[] { quantityN }, new DefaultAxes(DefaultAxisMode.Index, quantityN));
            AddConfiguration(new CASSYQuantity[] { quantityR }, new DefaultAxes(DefaultAxisMode.Index, quantityR));
        }





        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            g.DrawBox(g.SmallBox, SensorBoxValid);

            // Symbol and socket share one point: the socket column, vertically centred in the
            // small box.
            Point socketS = new Point(g.SocketU.X, (g.SmallBox.Top + g.SmallBox.Bottom) / 2);

            g.DrawSymbol(socketS, SymbolStyle.Top, this);

            g.DrawSocket(socketS, Sockets.GM, SelectedQuantities.Count > 0);

            return g.SmallBox;
        }

        /// <summary>
        /// Maps N and R from a Box524034 or Box524440, then passes the input cast to Box524033 to
        /// ConvertAllQuantitiesFrom; that cast gives null for any other type.
        /// </summary>
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            Box524034 box = invalidInput as Box524034;
            Box524440 box2 = invalidInput as Box524440;


            if (box != null)
            {
                list.Convert(box.QuantityN, QuantityN);
                list.Convert(box.QuantityR, QuantityR);
            }

            if (box2 != null)
            {
                list.Convert(box2.QuantityN, QuantityN);
                list.Convert(box2.QuantityR, QuantityR);
            }

            ConvertAllQuantitiesFrom(invalidInput as Box524033, list);
        }

        private void SetGMCoincidenceGateTime(double value)
        {
            // The change check ends the fan-out: a quantity's GateTime setter writes back into its
            // own box, and once every box holds the value nothing is pushed again. Only selected
            // quantities with coincidence on receive it.
            if (gmCoincidenceGateTime != value)
            {
                gmCoincidenceGateTime = value;

                foreach (Box524033 input in myInputs)
                {
                    if (input.CASSY == CASSY)
                    {
                        foreach (CASSYQuantity quantity in input.SelectedQuantities)
                        {
                            IGMCoincidence gm = quantity as IGMCoincidence;

                            if (gm != null && gm.GMCoincidence)
                                gm.GateTime = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same fan-out and stopping rule as the gate time, applied to the source-rate sound flag.
        /// </summary>
        private void SetGMCoincidenceSourceRateSound(bool value)
        {
            if (gmCoincidenceSourceRateSound != value)
            {
                gmCoincidenceSourceRateSound = value;

                foreach (Box524033 input in myInputs)
                {
                    if (input.CASSY == CASSY)
                    {
                        foreach (CASSYQuantity quantity in input.SelectedQuantities)
                        {
                            IGMCoincidence gm = quantity as IGMCoincidence;

                            if (gm != null && gm.GMCoincidence)
                                gm.SourceRateSound = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks every quantity, selected or not, of every box on this CASSY; selected ones are
        /// switched on, all others off. Asking for true while coincidence is not possible does
        /// nothing.
        /// </summary>
        private void SetGMCoincidence(bool value)
        {
            if (!value || GMCoincidencePossible)
            {
                foreach (Box524033 input in myInputs)
                {
                    if (input.CASSY == CASSY)
                    {
                        foreach (CASSYQuantity quantity in input)
                        {
                            IGMCoincidence gm = quantity as IGMCoincidence;

                            if (gm != null)
                            {
                                // Sound and gate time are copied before switching on, so each
                                // quantity starts from this box's shared settings.
                                if (value && quantity.Selected)
                                {
                                    gm.SourceRateSound = GMCoincidenceSourceRateSound;
                                    gm.GateTime = GMCoincidenceGateTime;
                                    gm.GMCoincidence = true;
                                }
                                else
                                    gm.GMCoincidence = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only stores the value; N and R call it again at every InitRange, so an override runs at
        /// each range start.
        /// </summary>
        protected virtual void SetGMVoltage(double value)
        {
            gmVoltage = value;
        }



        /// <summary>
        /// Registration here is what makes a box visible to the coincidence loops.
        /// </summary>
        internal override void OnAddedToCASSYIOs(bool translating)
        {
            myInputs.Add(this);
        }

        internal override void OnRemovedFromCASSYIOs(bool translating)
        {
            myInputs.Remove(this);
        }

        internal override void OnTranslateComplete()
        {
            SetGMCoincidencePossible();
        }

        /// <summary>
        /// A selection change can change which kinds sit on AB 0 and 1, so possibility is
        /// re-evaluated.
        /// </summary>
        protected override void OnQuantitySelected(CASSYQuantity quantity)
        {
            base.OnQuantitySelected(quantity);

            SetGMCoincidencePossible();
        }

        /// <summary>
        /// Keeps the last selected quantity found on AB 0 and on AB 1 across all boxes on this
        /// CASSY. Example: N on both gives true; N on 0 and R on 1, or nothing on 1, gives false.
        /// </summary>
        private bool SetGMCoincidencePossible()
        {
            CASSYQuantity n = null, c = null;
            bool value;

            foreach (Box524033 input in myInputs)
            {
                if (input.CASSY == CASSY)
                {
                    foreach (CASSYQuantity quantity in input.SelectedQuantities)
                    {
                        switch (quantity.AB)
                        {
                            case 0:
                                n = quantity;
                                break;
                            case 1:
                                c = quantity;
                                break;
                        }
                    }
                }
            }

            value = (n is N524033 && c is N524033) || (n is R524033 && c is R524033);

            if (gmCoincidencePossible != value)
            {
                gmCoincidencePossible = value;

                if (GMCoincidencePossibleChanged != null)
                    GMCoincidencePossibleChanged(this, EventArgs.Empty);
            }

            // The other inputs on the same CASSY share the same state.
            foreach (Box524033 input in myInputs)
            {
                if (input != this && input.CASSY == CASSY && input.gmCoincidencePossible != value)
                {
                    input.gmCoincidencePossible = value;

                    if (input.GMCoincidencePossibleChanged != null)
                        input.GMCoincidencePossibleChanged(input, EventArgs.Empty);
                }
            }

            // A false result switches coincidence off for every quantity on the CASSY, after all
            // boxes hold the new flag.
            if (!gmCoincidencePossible)
                GMCoincidence = false;

            return gmCoincidencePossible;
        }




        #region Reim
        /// <summary>
        /// Event-count quantity whose coincidence settings are written back into the box so they
        /// reach the partner quantity on the other input.
        /// </summary>
        private class N524033 : CASSYEventsQuantity<Box524033>, IGMCoincidence, IPersistent
        {

            #region Coincidence
            public override double GateTime
            {
                get { return base.GateTime; }
                set
                {
                    // The local value is always set; it is shared through the box only while
                    // coincidence is on.
                    base.GateTime = value;
                    if (GMCoincidence)
                        Input.GMCoincidenceGateTime = value;
                }
            }

            public override bool SourceRateSound
            {
                get
                {
                    return base.SourceRateSound;
                }
                set
                {
                    base.SourceRateSound = value;
                    if (GMCoincidence)
                        Input.GMCoincidenceSourceRateSound = value;
                }
            }

            public override bool GMCoincidence
            {
                get { return base.GMCoincidence; }
                set { SetGMCoincidence(value); }
            }

            public bool GMCoincidencePossible
            {
                get { return Input.GMCoincidencePossible; }
            }

            public event EventHandler GMCoincidencePossibleChanged;

            #endregion


            public N524033(Box524033 input)
                : base(input, "")
            {
                // Re-raising the box event lets listeners on the quantity get possible-changed
                // notices with the quantity as sender.
                Input.GMCoincidencePossibleChanged += new EventHandler(Input_GMCoincidencePossibleChanged);
            }

            private void Input_GMCoincidencePossibleChanged(object sender, EventArgs e)
            {
                if (GMCoincidencePossibleChanged != null)
                    GMCoincidencePossibleChanged(this, e);
            }

            /// <summary>
            /// base.GMCoincidence is set first, so the box-wide switch, which calls back into this
            /// setter for every quantity, stops here on re-entry. Gate time and sound go to the box
            /// before the switch, so the other quantities adopt them.
            /// </summary>
            private void SetGMCoincidence(bool value)
            {
                if (base.GMCoincidence != value)
                {
                    base.GMCoincidence = value;
                    Input.GMCoincidenceGateTime = GateTime;
                    Input.GMCoincidenceSourceRateSound = SourceRateSound;
                    Input.GMCoincidence = value;
                }
            }

            /// <summary>
            /// Reapplies the stored voltage through the virtual setter before the base range start.
            /// </summary>
            internal override void InitRange()
            {
                Input.SetGMVoltage(Input.GMVoltage);

                base.InitRange();
            }

            /// <summary>
            /// With a positive GM voltage, InitRangeForNewSensorBox runs before every reading; zero
            /// or negative skips it.
            /// </summary>
            internal override void SetMeasuredValue()
            {
                if (Input.GMVoltage > 0.0)
                    InitRangeForNewSensorBox();

                base.SetMeasuredValue();
            }
        }
        #endregion

        #region Strmz
        /// <summary>
        /// Rate quantity with the same coincidence wiring, voltage handling and event forwarding as
        /// N524033.
        /// </summary>
        private class R524033 : CASSYRateQuantity<Box524033>, IGMCoincidence, IPersistent
        {
            #region Coincidence
            public override double GateTime
            {
                get { return base.GateTime; }
                set
                {
                    base.GateTime = value;
                    if (GMCoincidence)
                        Input.GMCoincidenceGateTime = value;
                }
            }

            public override bool SourceRateSound
            {
                get { return base.SourceRateSound; }
                set
                {
                    base.SourceRateSound = value;
                    if (GMCoincidence)
                        Input.GMCoincidenceSourceRateSound = value;
                }
            }

            public override bool GMCoincidence
            {
                get { return base.GMCoincidence; }
                set { SetGMCoincidence(value); }
            }

            public bool GMCoincidencePossible
            {
                get { return Input.GMCoincidencePossible; }
            }

            public event EventHandler GMCoincidencePossibleChanged;

            #endregion


            public R524033(Box524033 input)
                : base(input, "")
            {
                Input.GMCoincidencePossibleChanged += new EventHandler(Input_GMCoincidencePossibleChanged);
            }

            private void Input_GMCoincidencePossibleChanged(object sender, EventArgs e)
            {
                if (GMCoincidencePossibleChanged != null)
                    GMCoincidencePossibleChanged(this, e);
            }

            /// <summary>
            /// The same re-entry stop as in N524033: the flag is set before the box-wide switch
            /// calls back in.
            /// </summary>
            private void SetGMCoincidence(bool value)
            {
                if (base.GMCoincidence != value)
                {
                    base.GMCoincidence = value;
                    Input.GMCoincidenceGateTime = GateTime;
                    Input.GMCoincidenceSourceRateSound = SourceRateSound;
                    Input.GMCoincidence = value;
                }
            }

            internal override void InitRange()
            {
                Input.SetGMVoltage(Input.GMVoltage);

                base.InitRange();
            }

            internal override void SetMeasuredValue()
            {
                if (Input.GMVoltage > 0.0)
                    InitRangeForNewSensorBox();

                base.SetMeasuredValue();
            }
        }
        #endregion
    }
}
