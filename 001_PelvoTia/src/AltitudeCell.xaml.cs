/*
 * Exposes the bound IAltitude's altitude as a bindable Altitude property and raises its change
 * notification when the quantity is swapped or reports an altitude change.
 */
using WELVAVEX.Api.IOs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AltitudeCell : QuantitySetting<IAltitude>
	{
		public AltitudeCell()
		{
            InitializeComponent();
        }

		public double Altitude
		{
			get 
			{
				// Without a quantity the getter reports 0.
				if (Quantity == null)
					return 0;
				else
					return Quantity.Altitude;
			}
			set
			{
				// Writes are dropped when no quantity is attached or the value is unchanged, so no
				// redundant notification fires.
				if (Quantity != null && value != Quantity.Altitude)
				{
					Quantity.Altitude = value;
					OnPropertyChanged ("Altitude");
				}
			}
		}		
        
		protected override void OnQuantityChanging(IAltitude oldValue, IAltitude newValue)
		{
            // Unsubscribing stops a replaced quantity from still notifying this cell.
            if (oldValue != null) 
				oldValue.AltitudeChanged -= Quantity_AltitudeChanged;

			if (newValue != null)
			{
				newValue.AltitudeChanged += Quantity_AltitudeChanged;
				OnPropertyChanged ("Altitude");
			}
		}

        void Quantity_AltitudeChanged (object sender, System.EventArgs e)
		{
			OnPropertyChanged ("Altitude");
		}
        
	}	
}
