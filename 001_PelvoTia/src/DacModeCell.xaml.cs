/*
 * Lets the user choose which measured signal drives the DAC output and at what gain.
 * OnQuantityChanged rebuilds the input picker from the channels that are currently selected, and
 * then rebuilds the gain picker with labels scaled to the unit of the chosen input. When either
 * picker changes, the new setting is written back through SetDacMode, and a new input also
 * refreshes the gain labels. The dacInputs list and the input picker's items are kept
 * index-aligned, so a selected index maps directly to a DacInput.
 */
using System;
using System.Collections.Generic;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class DacModeCell : QuantitySetting<IDacMode>
    {

        /// <summary>
        /// Entry n is the DacInput shown at input picker index n. SetInputPickerValues clears and
        /// fills both together so they stay aligned.
        /// </summary>
        List<DacInput> dacInputs = new List<DacInput>();
        /// <summary>
        /// Indexed by gainPicker.SelectedIndex, in the same order as the three gain items added in
        /// SetGainPickerValues.
        /// </summary>
        readonly DacOutputGain[] gains =
        {
            DacOutputGain.Gain1, DacOutputGain.Gain10, DacOutputGain.Gain100
        };

        public DacModeCell()
        {
            InitializeComponent();
        }

        protected override void OnQuantityChanged(IDacMode oldValue, IDacMode newValue)
        {
            // A null value leaves both pickers as they are.
            if (newValue != null)
            {
                SetInputPickerValues(newValue);
            }
        }

        void inputPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A negative index means nothing is selected, so it can't be mapped into dacInputs.
            if (Quantity == null || inputPicker.SelectedIndex < 0)
            {
                return;
            }

            // Only the input changes here, and the current gain is kept. The gain labels are
            // rebuilt after SetDacMode because they read Quantity.DacInput, whose unit may have
            // changed.
            Quantity.SetDacMode(dacInputs[inputPicker.SelectedIndex], Quantity.DacOutputGain);
            SetGainPickerValues(Quantity);
        }

        void gainPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Quantity == null || gainPicker.SelectedIndex < 0)
            {
                return;
            }

            // Only the gain changes here, and the current input is kept.
            Quantity.SetDacMode(Quantity.DacInput, gains[gainPicker.SelectedIndex]);
        }

        void SetInputPickerValues(IDacMode dacMode)
        {
            dacInputs.Clear();
            inputPicker.Items.Clear();
            if (dacMode.U.Selected)
            {
                dacInputs.Add(DacInput.U);
                inputPicker.Items.Add(string.Format("{0} {1}(t)", dacMode.U.Name, dacMode.U.Symbol));
            }
            if (dacMode.I.Selected)
            {
                dacInputs.Add(DacInput.I);
                inputPicker.Items.Add(string.Format("{0} {1}(t)", dacMode.I.Name, dacMode.I.Symbol));
            }
            if (dacMode.P.Selected)
            {
                dacInputs.Add(DacInput.P);
                inputPicker.Items.Add(string.Format("{0} {1}(t)", dacMode.P.Name, dacMode.P.Symbol));
            }

            // Sum and difference are offered only when both voltage channels are selected and
            // share the same range index. The product further down needs only both channels
            // selected.
            if (dacMode.U.Selected && dacMode.U2.Selected && dacMode.U.RangeIndex == dacMode.U2.RangeIndex)
            {
                dacInputs.Add(DacInput.UplusU);
                inputPicker.Items.Add(string.Format("{0} {1}(t)+{2}(t)", dacMode.U.Name, dacMode.U.Symbol, dacMode.U2.Symbol));
                dacInputs.Add(DacInput.UminusU);
                inputPicker.Items.Add(string.Format("{0} {1}(t)-{2}(t)", dacMode.U.Name, dacMode.U.Symbol, dacMode.U2.Symbol));
            }
            if (dacMode.I.Selected && dacMode.I2.Selected && dacMode.I.RangeIndex == dacMode.I2.RangeIndex)
            {
                dacInputs.Add(DacInput.IplusI);
                inputPicker.Items.Add(string.Format("{0} {1}(t)+{2}(t)", dacMode.I.Name, dacMode.I.Symbol, dacMode.I2.Symbol));
                dacInputs.Add(DacInput.IminusI);
                inputPicker.Items.Add(string.Format("{0} {1}(t)-{2}(t)", dacMode.I.Name, dacMode.I.Symbol, dacMode.I2.Symbol));
            }
            if (dacMode.U.Selected && dacMode.U2.Selected)
            {
                dacInputs.Add(DacInput.UU);
                inputPicker.Items.Add(string.Format("{0} {1}(t)*{2}(t)", dacMode.U.Name, dacMode.U.Symbol, dacMode.U2.Symbol));
            }
            if (dacMode.I.Selected && dacMode.I2.Selected)
            {
                dacInputs.Add(DacInput.II);
                inputPicker.Items.Add(string.Format("{0} {1}(t)*{2}(t)", dacMode.I.Name, dacMode.I.Symbol, dacMode.I2.Symbol));
            }

            // If the stored input is not among the rebuilt entries, for example because its
            // channel is no longer selected, the first entry is chosen.
            var index = dacInputs.IndexOf(dacMode.DacInput);
            inputPicker.SelectedIndex = (index >= 0) ? index : 0;

            SetGainPickerValues(dacMode);
        }

        void SetGainPickerValues(IDacMode dacMode)
        {
            // An empty unit remains only when DacInput matches none of the cases below. In that
            // case the gain picker is disabled and shows bare factors.
            string unit = "";
            switch (dacMode.DacInput)
            {
                case DacInput.U:
                case DacInput.UplusU:
                case DacInput.UminusU:
                    unit = Units.Volt;
                    break;
                case DacInput.I:
                case DacInput.IplusI:
                case DacInput.IminusI:
                    unit = Units.Ampere;
                    break;
                case DacInput.P:
                    unit = Units.Watt;
                    break;
                case DacInput.UU:
                    unit = Units.Volt+ "^2";
                    break;
                case DacInput.II:
                    unit = Units.Ampere+ "^2";
                    break;
            }

            gainPicker.Items.Clear();
            if (string.IsNullOrEmpty(unit))
            {
                gainPicker.IsEnabled = false;
                gainPicker.Items.Add("x 1");
                gainPicker.Items.Add("x 10");
                gainPicker.Items.Add("x 100");
            }
            else
            {
                gainPicker.IsEnabled = true;
                double gain = dacMode.Gain1;
                // Very small gains are shown per kilo-unit. For example, Gain1 = 0.0005 for U
                // becomes 0.5 V/kV. Squared units scale by 10^6 instead, so 0.0000005 for UU also
                // becomes 0.5.
                if (gain < 0.0009)
                {
                    if (dacMode.DacInput == DacInput.UU ||
                        dacMode.DacInput == DacInput.II)
                        gain *= 1000000;
                    else
                        gain *= 1000;
                    unit = Units.Kilo + unit;
                }
                // The x 10 and x 100 labels multiply the base gain. A base of 0.5 gives labels of
                // 5 and 50.
                gainPicker.Items.Add(string.Format("x 1 ({0} V/{1})", gain, unit));
                gainPicker.Items.Add(string.Format("x 10 ({0} V/{1})", 10 * gain, unit));
                gainPicker.Items.Add(string.Format("x 100 ({0} V/{1})", 100 * gain, unit));
            }

            // Any value other than Gain10 or Gain100 selects index 0.
            switch (dacMode.DacOutputGain)
            {
                case DacOutputGain.Gain10:
                    gainPicker.SelectedIndex = 1;
                    break;
                case DacOutputGain.Gain100:
                    gainPicker.SelectedIndex = 2;
                    break;
                default:
                    gainPicker.SelectedIndex = 0;
                    break;
            }
        }
    }
}
