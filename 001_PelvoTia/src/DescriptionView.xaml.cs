/*
 * Shows a lab document's HTML description in a web view and hides the whole view when the document
 * has no description. It is driven by either File, which wraps the file in a new Document and
 * loads it once, or Document, which loads it and listens to its PropertyChanged so a later
 * HasDescription change reloads the HTML. Replacing Document detaches from the previous one, and
 * clearing it blanks the web view.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace PelvoTia
{
	/// <summary>
	/// View showing the HTML description of a lab document.
	/// </summary>
	public partial class DescriptionView : ContentView
	{
        /// <summary>
        /// One empty source is reused to blank the web view, both in the constructor and when
        /// Document is set to null.
        /// </summary>
        HtmlWebViewSource emptyHtml = new HtmlWebViewSource { Html = "" };

        public DescriptionView ()
		{
			InitializeComponent ();
            web.Source = emptyHtml;
            HideLoadingAnimation();
        }

        #region bindable properties

        /// <summary>
        /// Backing store for File
        /// </summary>
        public static readonly BindableProperty FileProperty = BindableProperty.Create("File", typeof(MobileLabFile), typeof(DescriptionView), default(MobileLabFile), BindingMode.OneWay, null, OnFileChanged);

        /// <summary>
        /// The file with which we wish to associate this control.
        /// </summary>
        public MobileLabFile File
        {
            get
            {
                return (MobileLabFile)GetValue(FileProperty);
            }
            set
            {
                // The equality check means assigning the same file again raises no PropertyChanged
                // from this setter.
                if (File != value)
                {
                    SetValue(FileProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Backin store for Document
        /// </summary>
        public static readonly BindableProperty DocumentProperty = BindableProperty.Create("Document", typeof(Document), typeof(DescriptionView), null, BindingMode.OneWay, null, OnDocumentChanged);

        /// <summary>
        /// The Document with which we wish to associate this control.
        /// </summary>
        public Document Document
        {
            get
            {
                return (Document)GetValue(DocumentProperty);
            }
            set
            {
                if (Document != value)
                {
                    SetValue(DocumentProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        private static void OnFileChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DescriptionView)bindable).OnFileChanged((MobileLabFile)oldValue, (MobileLabFile)newValue);
        }

        private static void OnDocumentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DescriptionView)bindable).OnDocumentChanged((Document)oldValue, (Document)newValue);
        }

        /// <summary>
        /// A Document built here is not subscribed to, so its later changes do not reload the view;
        /// a null file keeps the current content.
        /// </summary>
        private void OnFileChanged(MobileLabFile oldValue, MobileLabFile newValue)
        {
            if (newValue != null)
            {
                Document document = new Document(newValue);
                LoadDocument(document);
            }
        }

        private void OnDocumentChanged(Document oldValue, Document newValue)
        {
            if(oldValue != null)
            {
                // Detaching first stops a replaced document from reloading this view through its
                // events.
                oldValue.PropertyChanged -= document_PropertyChanged;
            }

            if (newValue != null)
            {
                Document document = newValue;
                LoadDocument(document);
                newValue.PropertyChanged += document_PropertyChanged;
            }
            else
            {
                web.Source = emptyHtml;
            }
        }

        void document_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                // A null property name signals that every property may have changed, so it is
                // handled like a HasDescription change.
                case null:
                case "HasDescription":
                    LoadDocument((Document)sender);
                    break;

                default:
                    break;
            }
        }

        #endregion

        void LoadDocument(Document doc)
        {
            if(doc.HasDescription)
            {
                IsVisible = true;
                web.Source = new HtmlWebViewSource { Html = doc.HtmlText };
                // Showing new content also ends any loading animation by restoring the web view's
                // opacity.
                HideLoadingAnimation();
            }
            else
            {
                // Only the view is hidden; the web view keeps whatever HTML it showed last.
                IsVisible = false;
            }
        }

		#region page design management

		public void ShowLoadingAnimation()
		{
			loading.IsVisible = true;
			loading.IsRunning = true;
            // Opacity 0 hides the web view while it keeps its place in the layout.
            web.Opacity = 0;
		}

		public void HideLoadingAnimation()
		{
            web.Opacity = 1;
			loading.IsRunning = false;
		}

		#endregion

	}
}
