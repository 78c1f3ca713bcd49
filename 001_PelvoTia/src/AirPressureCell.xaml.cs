/*
 * Exposes the air pressure of the current IAirPressure quantity as a property that reads 0 and
 * ignores writes while no quantity is set. When the quantity is replaced, the change handler moves
 * from the old quantity to the new one, so changes made elsewhere still raise AirPressure
 * notifications.
 */
using System;
using Xamarin.Forms;
using WELVAVEX.Api.IOs;

namespace PelvoTia
{
    public partial class AirPressureCell : QuantitySetting<IAirPressure>
    {
        public AirPressureCell()
        {
            InitializeComponent();
        }

        public double AirPressure
        {
            get
            {
                if (Quantity != null)
                    return Quantity.AirPressure;
                return 0;
            }
            set
            {
                // Skipping equal values means a write that matches the stored value raises no
                // notification.
                if (Quantity != null && value != Quantity.AirPressure)
                {
                    Quantity.AirPressure = value;
                    OnPropertyChanged("AirPressure");
                }
            }
        }

        protected override void OnQuantityChanging(IAirPressure oldValue, IAirPressure newValue)
        {
            // Detaching first keeps a replaced quantity from still raising notifications on this
            // cell.
            if (oldValue != null)
                oldValue.AirPressureChanged -= Quantity_AirPressureChanged;
            if (newValue != null)
            {
                newValue.AirPressureChanged += Quantity_AirPressureChanged;
                 OnPropertyChanged("AirPressure");
            }
        }

        private void Quantity_AirPressureChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("AirPressure");
        }
    }
}
