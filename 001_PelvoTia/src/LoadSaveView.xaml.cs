using Xamarin.Forms;
using System.Windows.Input;
using CassyDisplayInterfaces;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
	public partial class LoadSaveView : ContentView
	{
		/// <summary>
		/// The default ShareParameters object is created once when the property is registered, so
		/// every view that never sets Parameters shares that one instance.
		/// </summary>
		public static readonly BindableProperty ParametersProperty =
			BindableProperty.Create("Parameters", typeof(ShareParameters), typeof(LoadSaveView), new ShareParameters(), BindingMode.TwoWay, propertyChanged: OnParametersChanged);
		
		public static readonly BindableProperty DocumentProperty =
			BindableProperty.Create("Document", typeof(Document), typeof(LoadSaveView), null, BindingMode.TwoWay, propertyChanged: OnDocumentChanged);

		public static readonly BindableProperty SaveCommandProperty =
			BindableProperty.Create("SaveCommand", typeof(ICommand), typeof(LoadSaveView), default(ICommand), BindingMode.TwoWay);

		public static readonly BindableProperty LoadCommandProperty =
			BindableProperty.Create("LoadCommand", typeof(ICommand), typeof(LoadSaveView), default(ICommand), BindingMode.TwoWay, propertyChanged: OnLoadCommandChanged);

		/// <summary>
		/// Saving starts disabled until a binding sets this to true.
		/// </summary>
		public static readonly BindableProperty IsSaveEnabledProperty =
			BindableProperty.Create("IsSaveEnabled", typeof(bool), typeof(LoadSaveView), false, BindingMode.TwoWay);

		public LoadSaveView()
		{
			InitializeComponent();

			// The search runs only when the user confirms the search box, not on each keystroke.
			filterBar.SearchCompleted += (sender2, eventArgs) => DoSearch();
		}
	}
}
