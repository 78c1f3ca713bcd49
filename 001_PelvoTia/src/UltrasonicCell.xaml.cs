/*
 * Same pattern for QuantitySetting<IUltrasonic>: compiled XAML, with the constructor only building
 * the markup-defined content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WELVAVEX.Api.IOs;

namespace PelvoTia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UltrasonicCell : QuantitySetting<IUltrasonic>
	{
		public UltrasonicCell()
		{
			InitializeComponent();
		}
	}
}
