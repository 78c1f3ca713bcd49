using WELVAVEX.Api;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
	public partial class AboutView : ContentView
	{
		static string version;

		static AboutView()
		{
			version = DependencyService.Get<IVersion>().VersionString;
		}

		public string Version
		{
			get
			{
				return Languages.Version + ": " + version;
			}
		}

		public string ApiVersion
		{
			get
			{
				return "WELVAVEX.Api Version: " + ApiRevision.Get();
			}
		}

		public string Copyright
		{
			get
			{
				return "© by Example Instruments Ltd, 2016-" + DateTime.Now.Year;
			}
		}

		public bool ShowAbout
		{
			get
			{
				return showAbout;
			}
			private set
			{
				showAbout = value;
				OnPropertyChanged(nameof(ShowAbout));
			}
		}
		private bool showAbout = true;

		public AboutView()
		{
			InitializeComponent();

			// Set the titel text.
			title.FormattedText = new FormattedString()
			{
				Spans =
				{
					new Span(){ Text = "PelvoTia ", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))},
					new Span() {Text = Version}
				}
			};

			if (Device.Idiom != TargetIdiom.Tablet)
			{
				title.FormattedText.Spans.Add(new Span() { Text = "    " + Copyright });
			}

			// Handle navigation events of the web view. The about text contains links to external
			// web sites and a mail-to link. We want these external links to open in the system
			// browser or email program.
			web.Navigating += (object s, WebNavigatingEventArgs e) =>
			{
				// Matches http and https; both these and mailto links are cancelled so the web
				// view stays on the about page.
				if (e.Url.StartsWith("http") || e.Url.StartsWith("mailto"))
				{
					try
					{
						// A URL that cannot be parsed or opened is ignored.
						Device.OpenUri(new Uri(e.Url));
					}
					catch (Exception)
					{ }
					e.Cancel = true;
				}
			};
			// Handle size changes to decide if the title should be shown.
			this.SizeChanged += OnSizeChanged;
			LoadHtml();
		}

		/// <summary>
		/// Loads the HTML content of the about view
		/// </summary>
		private void LoadHtml()
		{
			var localize = DependencyService.Get<ILocalize>();
			CultureInfo[] cultures = localize.GetCurrentCultureInfo();
			Assembly assembly = typeof(App).GetTypeInfo().Assembly;
			Stream stream = null;
			// Tries each culture in order and stops at the first one with a localized page.
			for (int i = 0; i < cultures.Length && stream == null; i++)
			{
				stream = assembly.GetManifestResourceStream("PelvoTia.Resources.about.about-" + cultures[i].TwoLetterISOLanguageName + ".html");
			}

			// If no culture matched, stream is still null here and the reader constructor fails.
			using (stream)
			{
				using (StreamReader reader = new StreamReader(stream))
				{
					string content = reader.ReadToEnd();
					Regex removalRegex;
					switch (Device.RuntimePlatform)
					{
						case Device.iOS:
							// Removes whole tags marked for other platforms and strips the
							// own-platform marker, leaving those tags in place.
							removalRegex = new Regex("<[^>]*os=\"(android|windows)\"[^>]*>|os=\"ios\"");
							break;
						case Device.Android:
							removalRegex = new Regex("<[^>]*os=\"(ios|windows)\"[^>]*>|os=\"android\"");
							break;
						case Device.UWP:
							removalRegex = new Regex("<[^>]*os=\"(android|ios)\"[^>]*>|os=\"windows\"");
							break;
						// Any other platform gets the Android variant.
						default:
							removalRegex = new Regex("<[^>]*os=\"(ios|windows)\"[^>]*>|os=\"android\"");
							break;
					}
					content = removalRegex.Replace(content, "");
					web.Source = new HtmlWebViewSource() { Html = content };
				}
			}
		}

		/// <summary>
		/// Reloads the page whenever the view is attached, so a changed language is picked up.
		/// </summary>
		protected override void OnParentSet()
		{
			base.OnParentSet();
			if (Parent != null)
			{
				LoadHtml();
			}
		}

		/// <summary>
		/// Handle tapped event of the title text.<br/>
		/// Toggle the version number and the api version number in the text.
		/// </summary>
		private void Title_Tapped(object sender, EventArgs e)
		{
			// Span 1 holds the version text; the compare works because Version returns an equal
			// string each time.
			if (title.FormattedText.Spans[1].Text == Version)
			{
				title.FormattedText.Spans[1].Text = ApiVersion;
			}
			else
			{
				title.FormattedText.Spans[1].Text = Version;
			}
		}

		protected void OnSizeChanged(object s, EventArgs e)
		{
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				// Tablets show the title only in portrait; other devices only when the view is
				// taller than ten title heights.
				ShowAbout = Height > Width;
			}
			else
			{
				ShowAbout = Height > 10 * title.Height;
			}
		}
	}
}
