/*
 * Shows this cell only while the IOrigin quantity's displayed range spans zero, and checks again
 * each time that range changes.
 */
using WELVAVEX.Api.IOs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OriginCell : QuantitySetting<IOrigin>
    {
        public OriginCell()
        {
            InitializeComponent();
        }

        protected override void OnQuantityChanged(IOrigin oldValue, IOrigin newValue)
        {
            if (oldValue != null)
                oldValue.RangeChanged -= Quantity_RangeChanged;

            if (newValue != null)
            {
                newValue.RangeChanged += Quantity_RangeChanged;
                // Visibility is set as soon as a quantity is assigned; a null new value leaves it
                // as it was.
                SetVisibilityByRange();
            }
        }

        void Quantity_RangeChanged(object sender, System.EventArgs e) => SetVisibilityByRange();

        void SetVisibilityByRange()
        {
            var minMax = Quantity.Range.GetDisplayedMin(Quantity.Measurement, Origin.Center);
            var maxMax = Quantity.Range.GetDisplayedMax(Quantity.Measurement, Origin.Center);
            // Both bounds must lie strictly on opposite sides of zero: a range from -5 to 10 shows
            // the cell, while 0 to 10 hides it.
            IsVisible = (minMax < 0) && (maxMax > 0);
        }
    }
}
