/*
 * Cell for an ISourceRateSound quantity: it hides unless CASSY is an IRateSound, and labels itself
 * by whether CASSY is an ISource.
 */
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class SourceRateSoundCell : QuantitySetting<ISourceRateSound>
	{
		public SourceRateSoundCell ()
		{
			InitializeComponent ();
		}

		protected override void OnQuantityChanged (ISourceRateSound oldValue, ISourceRateSound newValue)
		{
			if (newValue != null) {
                IsVisible = newValue.CASSY is IRateSound;
				// Text is computed from Quantity and has no setter, so this tells bindings to read
				// it again.
				OnPropertyChanged ("Text");
			}
		}

		public string Text {
			get {
				if (Quantity == null)
					return string.Empty;

				if (Quantity.CASSY is ISource)
					return Languages.VoltagePulse;

				return Languages.AcousticSignal;
			}
		}
	}
}
