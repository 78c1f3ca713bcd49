/*
 * A Xamarin.Forms cell exposes the bound quantity's measured value for editing, writing it back
 * only to IEditValue quantities and re-notifying MeasuredValue when entry completes or the bound
 * quantity changes.
 */
using WELVAVEX.Api.IOs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditValueCell : QuantitySetting<CASSYQuantitiyNotifyer>
    {

        public EditValueCell()
        {
            InitializeComponent();

        }

        public double MeasuredValue
        {
            get
            {

                // With no bound quantity the getter yields 0.
                if (Quantity != null)
                    return Quantity.Quantity.MeasuredValue;
                else
                    return 0;
            }
            set
            {
                // Any other assignment is silently ignored.
                if (Quantity != null && Quantity.Quantity is IEditValue)
                    Quantity.Quantity.MeasuredValue = value;
            }
        }

        void value_Completed(object sender, EventArgs e)
        {
            OnPropertyChanged("MeasuredValue");
        }

        protected override void OnQuantityChanged(CASSYQuantitiyNotifyer oldValue, CASSYQuantitiyNotifyer newValue)
        {
            OnPropertyChanged("MeasuredValue");
        }
    }
}
