/*
 * Compiled XAML class deriving from QuantitySetting<IToggle>; its constructor just loads the
 * markup through InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WELVAVEX.Api.IOs;

namespace PelvoTia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ToggleCell : QuantitySetting<IToggle>
	{
		public ToggleCell()
		{
			InitializeComponent();
		}
	}
}
