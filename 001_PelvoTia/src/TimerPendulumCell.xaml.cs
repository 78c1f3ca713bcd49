/*
 * Settings cell for an ITimerPendulum quantity that adds nothing beyond loading its compiled XAML
 * layout.
 */
using WELVAVEX.Api.IOs;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class TimerPendulumCell : QuantitySetting<WELVAVEX.Api.IOs.ITimerPendulum>
	{
		public TimerPendulumCell ()
		{
			InitializeComponent ();
		}
	}
}
