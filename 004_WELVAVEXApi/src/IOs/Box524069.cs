/*
 * Models a photometer sensor box with five transmission inputs, an extinction value derived from
 * them, and seventeen further values derived from the extinction. The constructor creates every
 * quantity and puts the transmissions in one list and the derived values in a second. It then
 * registers which combinations may be selected together: each transmission alone, each
 * transmission with extinction, and each derived value with one fixed transmission and extinction.
 * At measurement time the extinction reads the first selected quantity, and each derived value
 * passes the box's extinction through its own polynomial. Taring extinction or a derived value is
 * forwarded to the first selected quantity, and a lookup maps old channel and quantity indexes
 * back to these quantity objects.
 */
using WELVAVEX.Api.Properties;
using System;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Class to represent the Photometer box.
    /// </summary>
    public class Box524069 : CASSYIO, ISensorQuantities
    {
        /// <summary>
        /// Holds the five transmission quantities; SensorQuantities exposes it read-only.
        /// </summary>
        SensorQuantities sensorQuantities = new SensorQuantities();
        /// <summary>
        /// Holds the seventeen derived quantities, exposed through SensorQuantities2; the
        /// extinction quantity is in neither list.
        /// </summary>
        SensorQuantities sensorQuantities2 = new SensorQuantities();
        /// <summary>
        /// Transmission inputs, one per wavelength; in every configuration registered below, the
        /// transmission is the first member.
        /// </summary>
        private CASSYQuantity quantityT445;
        private CASSYQuantity quantityT520;
        private CASSYQuantity quantityT558;
        private CASSYQuantity quantityT612;
        private CASSYQuantity quantityT696;
        /// <summary>
        /// Extinction is computed from the first selected quantity rather than measured on its own.
        /// </summary>
        private CASSYQuantity quantityE;
        /// <summary>
        /// Derived values, each computed from quantityE by the polynomial in its nested class.
        /// </summary>
        private CASSYQuantity quantityNH4P;
        private CASSYQuantity quantityCl;
        private CASSYQuantity quantityClM;
        private CASSYQuantity quantityFe;
        private CASSYQuantity quantityGH;
        private CASSYQuantity quantityKP;
        private CASSYQuantity quantitySiO2;
        private CASSYQuantity quantityCu2P;
        private CASSYQuantity quantityMn;
        private CASSYQuantity quantityNi2P;
        private CASSYQuantity quantityNO3M;
        private CASSYQuantity quantityNO2M;
        private CASSYQuantity quantityPO43M;
        private CASSYQuantity quantitySO42M;
        private CASSYQuantity quantitySO32M;
        private CASSYQuantity quantityTr;
        private CASSYQuantity quantityZn2P;


        /// <inheritdoc />
        public Box524069(CASSY cassy, int inputIndex) : base(cassy, inputIndex, 524069)
        {
            // inputs
            sensorQuantities.Add(this.quantityT445 = new T524069_445(this));
            sensorQuantities.Add(this.quantityT520 = new T524069_520(this));
            sensorQuantities.Add(this.quantityT558 = new T524069_558(this));
            sensorQuantities.Add(this.quantityT612 = new T524069_612(this));
            sensorQuantities.Add(this.quantityT696 = new T524069_696(this));
            // Created after the transmissions but added to neither list, so it is reached only
            // through QuantityE and the configurations below.
            this.quantityE = new E524069(this);

            // Computed values
            sensorQuantities2.Add(this.quantityNH4P = new cNH4P(this));
            sensorQuantities2.Add(this.quantityCl = new cCl(this));
            sensorQuantities2.Add(this.quantityClM = new cClM(this));
            sensorQuantities2.Add(this.quantityFe = new cFe(this));
            sensorQuantities2.Add(this.quantityGH = new Haerte(this));
            sensorQuantities2.Add(this.quantityKP = new cKP(this));
            sensorQuantities2.Add(this.quantitySiO2 = new cSiO2(this));
            sensorQuantities2.Add(this.quantityCu2P = new cCu2P(this));
            sensorQuantities2.Add(this.quantityMn = new cMn(this));
            sensorQuantities2.Add(this.quantityNi2P = new cNi2P(this));
            sensorQuantities2.Add(this.quantityNO3M = new cNO3M(this));
            sensorQuantities2.Add(this.quantityNO2M = new cNO2M(this));
            sensorQuantities2.Add(this.quantityPO43M = new cPO43M(this));
            sensorQuantities2.Add(this.quantitySO42M = new cSO42M(this));
            sensorQuantities2.Add(this.quantitySO32M = new cSO32M(this));
            sensorQuantities2.Add(this.quantityTr = new Truebung(this));
            sensorQuantities2.Add(this.quantityZn2P = new cZn2P(this));

            // Configurations are registered only after every field is assigned, because the fields
            // are still null before that. This first group offers each transmission on its own.
            this.AddConfiguration(this.quantityT445);
            this.AddConfiguration(this.quantityT520);
            this.AddConfiguration(this.quantityT558);
            this.AddConfiguration(this.quantityT612);
            this.AddConfiguration(this.quantityT696);

            // Each transmission paired with extinction; the list starts with the transmission, the
            // kind of quantity that E reads from index 0 of the selected quantities.
            this.AddConfiguration(this.quantityT445, this.quantityE);
            this.AddConfiguration(this.quantityT520, this.quantityE);
            this.AddConfiguration(this.quantityT558, this.quantityE);
            this.AddConfiguration(this.quantityT612, this.quantityE);
            this.AddConfiguration(this.quantityT696, this.quantityE);

            // Each derived value is tied to one fixed transmission plus extinction, e.g. ammonium
            // to 696 nm and zinc to 612 nm; channel 2 of GetCASSYQuantityFromOldIndexes repeats
            // this same pairing, so the two must change together.
            this.AddConfiguration(this.quantityT696, this.quantityE, this.quantityNH4P);
            this.AddConfiguration(this.quantityT520, this.quantityE, this.quantityCl);
            this.AddConfiguration(this.quantityT445, this.quantityE, this.quantityClM);
            this.AddConfiguration(this.quantityT558, this.quantityE, this.quantityFe);
            this.AddConfiguration(this.quantityT558, this.quantityE, this.quantityGH);
            this.AddConfiguration(this.quantityT520, this.quantityE, this.quantityKP);
            this.AddConfiguration(this.quantityT696, this.quantityE, this.quantitySiO2);
            this.AddConfiguration(this.quantityT558, this.quantityE, this.quantityCu2P);
            this.AddConfiguration(this.quantityT445, this.quantityE, this.quantityMn);
            this.AddConfiguration(this.quantityT445, this.quantityE, this.quantityNi2P);
            this.AddConfiguration(this.quantityT520, this.quantityE, this.quantityNO3M);
            this.AddConfiguration(this.quantityT520, this.quantityE, this.quantityNO2M);
            this.AddConfiguration(this.quantityT696, this.quantityE, this.quantityPO43M);
            this.AddConfiguration(this.quantityT520, this.quantityE, this.quantitySO42M);
            this.AddConfiguration(this.quantityT445, this.quantityE, this.quantitySO32M);
            this.AddConfiguration(this.quantityT696, this.quantityE, this.quantityTr);
            this.AddConfiguration(this.quantityT612, this.quantityE, this.quantityZn2P);

        }

        /// <summary>
        /// Gets the input quantity representing transmission at 445 nm.
        /// </summary>
        public CASSYQuantity QuantityT445 { get { return this.quantityT445; } }


        /// <summary>
        /// Gets the input quantity representing transmission at 520 nm.
        /// </summary>
        public CASSYQuantity QuantityT520 { get { return this.quantityT520; } }


        /// <summary>
        /// Gets the input quantity representing transmission at 558 nm.
        /// </summary>
        public CASSYQuantity QuantityT558 { get { return this.quantityT558; } }


        /// <summary>
        /// Gets the input quantity representing transmission at 612 nm.
        /// </summary>
        public CASSYQuantity QuantityT612 { get { return this.quantityT612; } }


        /// <summary>
        /// Gets the input quantity representing transmission at 696 nm.
        /// </summary>
        public CASSYQuantity QuantityT696 { get { return this.quantityT696; } }


        /// <summary>
        /// Gets the input quantity representing the extinction E.
        /// </summary>
        public CASSYQuantity QuantityE { get { return this.quantityE; } }

        /// <inheritdoc />
        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity> SensorQuantities
        {
            // Wraps the live list in a new read-only view on each call; the view is not a copy, so
            // items added to the list later would show through.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity>(sensorQuantities); }
        }

        /// <inheritdoc />
        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity> SensorQuantities2
        {
            // Same wrapping as SensorQuantities, over the list of derived values.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity>(sensorQuantities2); }
        }

        /// <inheritdoc />
        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            // Built by GetCASSYTypesCollection from the mobile sensor collection plus
            // CASSYTypes.UmiC.
            get { return GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiC); }
        }

        internal override double DefaultOscilloscopeInterval
        {
            get { return 1.0; }
        }
       


        #region T

        /// <summary>
        /// Base for the five transmission quantities; subclasses only add a wavelength comment and
        /// a range. Readings are averaged, and taring scales the reading toward 100 % instead of
        /// shifting it to zero.
        /// </summary>
        private class T524069 : CASSYQuantity, IMeasurement, ICalibration, ITare
        {
            /// <inheritdoc />
            public Tare Tare
            {
                // Declares the 100 % tare that DoTare carries out below.
                get { return Tare.To100Percent; }
            }

            /// <inheritdoc />
            public void DoTare()
            {
                // special case:
                if (this.ValueValid && this.MeasuredValue > 0.0)
                {
                    // Sets the factor so the current reading maps to exactly 100 %: a measured 80
                    // gives Factor 1.25, and 80 × 1.25 = 100. An invalid or non-positive reading
                    // leaves factor and offset untouched, so there is no division by zero.
                    this.Factor = 100.0 / this.MeasuredValue;
                    // The offset is cleared so that the 100 % point depends only on the factor.
                    this.Offset = 0.0;
                }
            }

            /// <inheritdoc />
            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }

            public T524069(CASSYIO input, string comment) :
                base(input, Resources.QuantityTransmission, "T", comment)
            {
                this.Measurement = Measurement.Mean;
            }

            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                // Negative x values are clamped to 0 before the base conversion; y passes through
                // unchanged.
                return base.GetSensorBoxValue(xValue > 0 ? xValue : 0, yValue);
            }
        }

        /// <summary>
        /// The five wavelength classes differ only in their comment text and in the flag combined
        /// with Box1V; the remaining range arguments and the unit are the same for all.
        /// </summary>
        private class T524069_445 : T524069
        {
            public T524069_445(CASSYIO input) : base(input, "445 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 200, 0, 100, 25, 1, Units.Percent));
            }
        }

        private class T524069_520 : T524069
        {
            public T524069_520(CASSYIO input) : base(input, "520 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 200, 0, 100, 25, 1, Units.Percent));
            }
        }

        private class T524069_558 : T524069
        {
            public T524069_558(CASSYIO input) : base(input, "558 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 200, 0, 100, 25, 1, Units.Percent));
            }
        }

        private class T524069_612 : T524069
        {
            public T524069_612(CASSYIO input) : base(input, "612 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD10, 200, 0, 100, 25, 1, Units.Percent));
            }
        }

        private class T524069_696 : T524069
        {
            public T524069_696(CASSYIO input) : base(input, "696 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 200, 0, 100, 25, 1, Units.Percent));
            }
        }

        #endregion

        #region E

        /// <summary>
        /// Extinction derived from the quantity first in the input's selection, read as a
        /// transmission in percent.
        /// </summary>
        private class E524069 : CASSYQuantity, IMeasurement, ITare
        {
            /// <inheritdoc />
            public Tare Tare
            {
                get { return Tare.ToZero; }
            }

            /// <inheritdoc />
            public void DoTare()
            {
                // Taring E is forwarded to the selected transmission: scaling that to 100 % makes
                // E zero, matching Tare.ToZero. The cast gives null for a quantity without ITare;
                // the T classes here implement it.
                var sq = this.Input.SelectedQuantities[0] as ITare;
                sq.DoTare();

            }

            /// <inheritdoc />
            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }

            public E524069(CASSYIO input) : 
                base(input, Resources.QuantityExtinction, "E")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 2, 0.5, 3, Units.None));
                this.Measurement = Measurement.Mean;
            }

            internal override void SetMeasuredValue()
            {
                // E = −log10(T / 100): T of 100 % gives 0, 10 % gives 1, 1 % gives 2, 50 % about
                // 0.301, and 125 % about −0.097. An invalid, zero or negative transmission gives
                // NaN, since the logarithm is undefined there.
                var relToMax = this.Input.SelectedQuantities[0];
                if (relToMax.ValueValid && relToMax.Value > 0)
                    this.MeasuredValue = -Math.Log10(relToMax.Value / 100.0);
                else
                    this.MeasuredValue = double.NaN;
            }
        }

        #endregion

        #region c,GH

        /// <summary>
        /// Base for derived values: each subclass supplies GetValue and one range with its unit.
        /// Typing the input as Box524069 lets SetMeasuredValue read the box's QuantityE directly.
        /// </summary>
        private abstract class c524069 : CASSYQuantity<Box524069>, IRange, IMeasurement, ICalibration, ITare
        {
            /// <summary>
            /// Maps extinction x to the derived value; the subclasses use a·x + b·x², except
            /// hardness, which uses a·x alone.
            /// </summary>
            protected abstract double GetValue(double x);

            /// <inheritdoc />
            public Tare Tare
            {
                get { return Tare.ToZero; }
            }

            /// <inheritdoc />
            public void DoTare()
            {
                // Same forwarding as E524069.DoTare: zeroing works through the selected
                // transmission's tare to 100 %.
                var sq = this.Input.SelectedQuantities[0] as ITare;
                sq.DoTare();

            }

            /// <inheritdoc />
            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }

            public c524069(Box524069 input, string name, string symbol, string comment) :
                base(input, name, symbol, comment)
            {
                this.Measurement = Measurement.Mean;
            }

            internal override void SetMeasuredValue()
            {
                // Reads the box's extinction, not SelectedQuantities, so a result exists only
                // while E is valid. For ammonium at E = 0.5: 2.19252·0.5 + 0.92269·0.25 ≈ 1.327.
                if (this.Input.QuantityE.ValueValid)
                {
                    var v = GetValue(this.Input.QuantityE.Value);
                    // Negative results are clamped to 0, e.g. ammonium at E = −0.01 gives about
                    // −0.0218, which becomes 0.
                    if (v < 0)
                        v = 0;


                    this.MeasuredValue = v;
                }
                else
                    this.MeasuredValue = double.NaN;
            }
        }

        /// <summary>
        /// Each derived class pairs a range with a polynomial; the transmission it goes with is set
        /// in the Box524069 constructor, not here.
        /// </summary>
        private class cNH4P : c524069
        {
            public cNH4P(Box524069 input) : base(input, Resources.QuantityAmmonium, "c", "NH_4^+^, 696 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 3, 1, 2, Units.Milli + Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                // At E = 1 this gives 2.19252 + 0.92269 = 3.11521.
                return 2.19252 * x + 0.92269 * x * x;
            }

            
        }

        private class cCl : c524069
        {
            public cCl(Box524069 input) : base(input, Resources.QuantityChlorine, "c", "Cl, 520 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 3, 1, 2, Units.Milli+Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                // At E = 0.2 this gives 0.759258 + 0.187952 ≈ 0.947.
                return 3.79629 * x + 4.69881 * x * x;
            }
        }

        private class cClM : c524069
        {
            public cClM(Box524069 input) : base(input, Resources.QuantityChloride, "c", "Cl^-^, 455 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 25, 10, 1, Units.Milli + Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                // At E = 0.1 this gives 5.41777 + 0.849172 ≈ 6.267.
                return 54.1777 * x + 84.9172 * x * x;
            }
        }

        private class cFe : c524069
        {
            public cFe(Box524069 input) : base(input, Resources.QuantityIron, "c", "Fe, 558 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 3, 1, 2, Units.Milli + Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                // At E = 1 this gives 1.93769 + 0.94785 = 2.88554.
                return 1.93769 * x + 0.94785 * x * x;
            }
        }

        private class Haerte : c524069
        {
            public Haerte(Box524069 input) : base(input, Resources.QuantityHardness, "GH", "GH, 558 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 0.45, 0.1, 3, Units.Milli + Units.MolPerLiter));
            }

            protected override double GetValue(double x)
            {
                // The only linear formula here; E = 0.3 gives about 0.323.
                return 1.07638 * x;
            }
        }

        private class cKP : c524069
        {
            public cKP(Box524069 input) : base(input, Resources.QuantityPotassium, "c", "K^+^, 520 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 30, 10, 1, Units.Milli + Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                // At E = 0.5 this gives 15.3693 + 17.2406 ≈ 32.61.
                return 30.7386 * x + 68.9623 * x * x;
            }
        }

        private class cSiO2 : c524069
        {
            public cSiO2(Box524069 input) : base(input, Resources.QuantitySilicicAcid, "c", "SiO_2_, 696 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 6, 2, 2, Units.Milli + Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                // At E = 1 this gives 5.45451 + 1.17941 = 6.63392.
                return 5.45451 * x + 1.17941 * x * x;
            }
        }

        private class cCu2P : c524069
        {
            public cCu2P(Box524069 input) : base(input, Resources.QuantityCopper, "c", "Cu^2^^+^, 558 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 5, 1, 2, Units.Milli + Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                return 8.70392 * x + 1.66783 * x * x;
            }
        }

        private class cMn : c524069
        {
            public cMn(Box524069 input) : base(input, Resources.QuantityManganese, "c", "Mn, 455 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 4, 1, 2, Units.Milli + Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                return 5.37808 * x + 0.2456 * x * x;
            }
        }

        private class cNi2P : c524069
        {
            public cNi2P(Box524069 input) : base(input, Resources.QuantityNickel, "c", "Ni^2^^+^, 455 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 4, 1, 2, Units.Milli + Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                return 4.83289 * x + 3.7269 * x * x;
            }
        }

        private class cNO3M : c524069
        {
            public cNO3M(Box524069 input) : base(input, Resources.QuantityNitrate, "c", "NO_3^-^, 520 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 3, 1, 2, Units.Milli + Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                return 3.39178 * x + 0.7396 * x * x;
            }
        }

        private class cNO2M : c524069
        {
            public cNO2M(Box524069 input) : base(input, Resources.QuantityNitrite, "c", "NO_2^-^, 520 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 2, 0.5, 2, Units.Milli + Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                return 1.55033 * x + 0.31147 * x * x;
            }
        }

        private class cPO43M : c524069
        {
            public cPO43M(Box524069 input) : base(input, Resources.QuantityPhosphate, "c", "PO_4^3^^-^, 696 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 7, 2, 2, Units.Milli + Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                // At E = 1 this gives 6.07544 + 0.33036 = 6.4058.
                return 6.07544 * x + 0.33036 * x * x;
            }
        }

        private class cSO42M : c524069
        {
            public cSO42M(Box524069 input) : base(input, Resources.QuantitySulphate, "c", "SO_4^2^^-^, 520 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 500, 100, 0, Units.Milli + Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                // At E = 0.5 this gives 297.346 + 250.805 ≈ 548.15.
                return 594.692 * x + 1003.22 * x * x;
            }
        }

        private class cSO32M : c524069
        {
            public cSO32M(Box524069 input) : base(input, Resources.QuantitySulphite, "c", "SO_3^2^^-^, 455 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 10, 5, 2, Units.Milli + Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                return 19.8895 * x + 5.11576 * x * x;
            }
        }

        private class Truebung : c524069
        {
            public Truebung(Box524069 input) : base(input, Resources.QuantityTurbidity, "Tr", "Tr, 696 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 2000, 500, 0, Units.FormazineAttenuationUnits));
            }

            protected override double GetValue(double x)
            {
                // At E = 0.2 this gives 851.256 + 74.282 ≈ 925.54.
                return 4256.28 * x + 1857.06 * x * x;
            }
        }

        private class cZn2P : c524069
        {
            public cZn2P(Box524069 input) : base(input, Resources.QuantityZinc, "c", "Zn^2^^+^, 612 nm")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 0.4, 0.1, 3, Units.Milli + Units.GramPerLiter));
            }

            protected override double GetValue(double x)
            {
                // At E = 0.1 this gives 0.129537 + 0.031291 ≈ 0.1608.
                return 1.29537 * x + 3.12909 * x * x;
            }
        }

        #endregion


        /// <summary>
        /// Draws the box with the shared standard layout and the DefaultSensorS graphic, and
        /// returns the rectangle that DrawStandardBox gives back.
        /// </summary>
        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }

        /// <inheritdoc />
        protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex)
        {
            // Translates indexes in the older numbering into quantity objects; only the channel
            // and quantity index decide the result.
            switch (channelIndex)
            {
                case 0:
                    // Messwerte
                    switch (quantityIndex)
                    {
                        // Channel 0: indexes 0–4 are the transmissions in rising wavelength, and
                        // 5–21 are the derived values in constructor order.
                        case 0: return this.QuantityT445;
                        case 1: return this.QuantityT520;
                        case 2: return this.QuantityT558;
                        case 3: return this.QuantityT612;
                        case 4: return this.QuantityT696;
                        case 5: return this.quantityNH4P;
                        case 6: return this.quantityCl;
                        case 7: return this.quantityClM;
                        case 8: return this.quantityFe;
                        case 9: return this.quantityGH;
                        case 10: return this.quantityKP;
                        case 11: return this.quantitySiO2;
                        case 12: return this.quantityCu2P;
                        case 13: return this.quantityMn;
                        case 14: return this.quantityNi2P;
                        case 15: return this.quantityNO3M;
                        case 16: return this.quantityNO2M;
                        case 17: return this.quantityPO43M;
                        case 18: return this.quantitySO42M;
                        case 19: return this.quantitySO32M;
                        case 20: return this.quantityTr;
                        case 21: return this.quantityZn2P;
                    }
                    break;
                case 1:
                    // Channel 1 returns the extinction for any quantity index.
                    return this.QuantityE;
                case 2:
                    // Abgeleitete Größen
                    switch (quantityIndex)
                    {
                        // Channel 2: indexes 5–21 return the transmission each derived value is
                        // configured with, e.g. 5 (ammonium) gives 696 nm and 21 (zinc) gives 612
                        // nm; indexes 0–4 fall through.
                        case 5: return this.QuantityT696;
                        case 6: return this.QuantityT520;
                        case 7: return this.QuantityT445;
                        case 8: return this.QuantityT558;
                        case 9: return this.QuantityT558;
                        case 10: return this.QuantityT520;
                        case 11: return this.QuantityT696;
                        case 12: return this.QuantityT558;
                        case 13: return this.QuantityT445;
                        case 14: return this.QuantityT445;
                        case 15: return this.QuantityT520;
                        case 16: return this.QuantityT520;
                        case 17: return this.QuantityT696;
                        case 18: return this.QuantityT520;
                        case 19: return this.QuantityT445;
                        case 20: return this.QuantityT696;
                        case 21: return this.QuantityT612;
                    }
                    break;

            }

            // Reached for channels other than 0–2 and for quantity indexes that no case matches.
            return null;
		}
	}
}
