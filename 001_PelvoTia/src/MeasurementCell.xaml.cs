/*
 * Refills a picker with measurement mode choices whenever the bound measurement changes, adding
 * modes that depend on which interfaces the new value implements.
 */
using WELVAVEX.Api.IOs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurementCell : QuantitySetting<IMeasurement>
    {
        public MeasurementCell()
        {
            InitializeComponent();
        }

        protected override void OnQuantityChanging(IMeasurement oldValue, IMeasurement newValue)
        {
            // Clearing first keeps earlier choices from carrying over, and a null value leaves the
            // picker empty.
            measurementPicker.Items.Clear();

            if (newValue != null)
            {
                measurementPicker.Items.Add(Languages.Measurement_Normal);
                measurementPicker.Items.Add(Languages.Measurement_Mean);

                if (newValue is IRmsMeasurement)
                {
                    measurementPicker.Items.Add(Languages.Measurement_Rms);
                    measurementPicker.Items.Add(Languages.Measurement_AC);
                }
                // This check is separate from the one above, so a value of both kinds gets all
                // five entries, with Peak last.
                if (newValue is IHearThreshold)
                {
                    measurementPicker.Items.Add(Languages.Measurement_Peak);
                }
            }
        }
    }
}
