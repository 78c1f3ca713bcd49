/*
 * Shows a row of action buttons for the bound quantity and passes each tap to whichever device
 * interface the quantity implements. When the quantity changes, the tare and mirror labels are
 * chosen from its current mode, and fixed labels are set for the altitude and air-pressure resets.
 * Each click handler casts the quantity to a single interface, so a tap throws if the quantity
 * lacks it. Taring runs on a background task while the button animates.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PelvoTia
{
    public partial class InputButtonsCell : QuantitySetting<WELVAVEX.Api.IOs.ICASSYQuantity>
    {
        public InputButtonsCell()
        {
            InitializeComponent();
        }

        protected override void OnQuantityChanged(WELVAVEX.Api.IOs.ICASSYQuantity oldValue, WELVAVEX.Api.IOs.ICASSYQuantity newValue)
        {
            // A null quantity leaves every label showing its previous text.
            if (newValue != null)
            {
                if (newValue is WELVAVEX.Api.IOs.ITare)
                {
                    switch ((newValue as WELVAVEX.Api.IOs.ITare).Tare)
                    {
                        case WELVAVEX.Api.IOs.Tare.ToZero:
                            tareButton.Text = "→ 0 ←";
                            break;
                        case WELVAVEX.Api.IOs.Tare.To100Percent:
                            tareButton.Text = "→ 100 % ←";
                            break;
                        case WELVAVEX.Api.IOs.Tare.To370Ppm:
                            // Formats with the first culture from the localize service so the
                            // decimal separator matches it. 0.037 % equals 370 ppm.
                            tareButton.Text = string.Format(DependencyService.Get<ILocalize>().GetCurrentCultureInfo()[0], "→ {0} % ←", 0.037);
                            break;
                        default:
                            tareButton.Text = string.Empty;
                            break;
                    }
                }

                if (newValue is WELVAVEX.Api.IOs.IMirror)
                {
                    switch ((newValue as WELVAVEX.Api.IOs.IMirror).Mirror)
                    {
                        case WELVAVEX.Api.IOs.Mirror.MirrorS:
                            mirrorButton.Text = "s ↔ -s";
                            break;
                        case WELVAVEX.Api.IOs.Mirror.MirrorA:
                            mirrorButton.Text = "a ↔ -a";
                            break;
                        // Other mirror modes keep whatever label the button already had.
                        default:
                            break;
                    }
                }

                altitudeButton.Text = "h → 0 " + WELVAVEX.Api.Units.Meter;
                airPressureButton.Text = "p → 1013 " + WELVAVEX.Api.Units.Hecto + WELVAVEX.Api.Units.Pascal;
            }
        }

        private void MirrorButton_Clicked(object sender, EventArgs e)
        {
            ((WELVAVEX.Api.IOs.IMirror)Quantity).DoMirror();
        }

        private void BoxLedButton_Clicked(object sender, EventArgs e)
        {
            ((WELVAVEX.Api.IOs.IBoxLed)Quantity).DoBoxLed();
        }

        private void CollisionButton_Clicked(object sender, EventArgs e)
        {
            ((WELVAVEX.Api.IOs.ICollision)Quantity).CollisionComplete = true;
        }

        private void altitudeButton_Clicked(object sender, EventArgs e)
        {
            ((WELVAVEX.Api.IOs.IAltitude)Quantity).Altitude = 0.0;
        }

        private void airPressureButton_Clicked(object sender, EventArgs e)
        {
            ((WELVAVEX.Api.IOs.IAirPressure)Quantity).AirPressure = 1013.25;
        }

        private async void TareButton_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            // Unhooking the handler stops repeated taps from starting a second tare while one is
            // still running.
            button.Clicked -= TareButton_Clicked;

            var task = Task.Run(() =>
            {
                ((WELVAVEX.Api.IOs.ITare)Quantity).DoTare();
            });

            int padLength = 4;
            // Drops the arrow and space on each side, so "→ 0 ←" yields "0".
            var text = button.Text.Substring(2, button.Text.Length - 4);
            while (!task.IsCompleted)
            {
                button.Text = "→" + new string(' ', padLength) + text + new string(' ', padLength) + "←";
                // The padding runs 4, 3, 2, 1, 0, then wraps to 3, because -1 + 4 = 3. Each 200 ms
                // step moves the arrows closer to the text.
                padLength = (--padLength + 4) % 4;

                await Task.Delay(200);
            }

            // Restores the compact label and re-enables tapping once the tare finishes.
            button.Text = "→ " + text + " ←";
            button.Clicked += TareButton_Clicked;
        }
    }
}
