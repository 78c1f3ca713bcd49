/*
 * Sets a thinner margin and a resource-defined red border when activated, or a wider margin and
 * gray border otherwise, then runs the inherited animation.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]

	public partial class MenuButton : IconButton
	{
		public MenuButton ()
		{
			InitializeComponent ();
		}

		protected override async Task Animate()
		{
			if (Activated)
			{
				ButtonMargin = 3;
				// The application resources must hold a Color under the key LDred, or this cast
				// fails.
				BorderColor = (Color)Application.Current.Resources["LDred"];
			}
			else
			{
				ButtonMargin = 5;
				BorderColor = Color.Gray;
			}

			// Runs after both properties are set, so the base animation sees the new values.
			await base.Animate();
		}
	}
}
