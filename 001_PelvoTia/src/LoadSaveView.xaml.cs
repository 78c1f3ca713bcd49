using Xamarin.Forms;
using System.Windows.Input;
using Xamarin.Forms.Xaml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PelvoTia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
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
			filterBar.SearchCompleted += (sender, eventArgs) => DoSearch();

			docListView.GroupHeaderTemplate = CreateGroupHeaderTemplate();
			docListView.ItemTemplate = new DataTemplate(new DocumentCellTemplate(this).LoadDataTemplate);
			folderListView.ItemTemplate = CreateFolderItemTemplate();
			// Documents on screen are read first (see MobileLabFile.ForceRead).
			docListView.ItemAppearing += (s, e) =>
			{
				var document = e.Item as Document;
				if (document != null)
				{
					visibleDocuments[document] = true;
					document.ForceRead();
				}
			};
			docListView.ItemDisappearing += (s, e) =>
			{
				if (e.Item is Document)
					visibleDocuments[(Document)e.Item] = false;
			};
			SizeChanged += OnSizeChanged;
			SmartphoneLayoutAdaption();
		}

		private sealed partial class DocumentCellTemplate
		{
			readonly LoadSaveView root;

			internal DocumentCellTemplate(LoadSaveView root)
			{
				this.root = root;
			}
		}

		/// <summary>
		/// Files of the storage as listed last: groups (IFileGroup) of MobileLabFile.
		/// </summary>
		IList files = new List<object>();
		readonly Dictionary<Document, bool> visibleDocuments = new Dictionary<Document, bool>();
		bool twoColumnView = true;
		string filterText = string.Empty;
		string newFolderName = string.Empty;
		double progress;
		Document selectedDocument;
		bool canLoadSettings;
		bool canSaveDescription;

		public ShareParameters Parameters
		{
			get { return (ShareParameters)GetValue(ParametersProperty); }
			set { SetValue(ParametersProperty, value); }
		}

		/// <summary>
		/// The document that is open.
		/// </summary>
		public Document Document
		{
			get { return (Document)GetValue(DocumentProperty); }
			set { SetValue(DocumentProperty, value); }
		}

		public ICommand SaveCommand
		{
			get { return (ICommand)GetValue(SaveCommandProperty); }
			set { SetValue(SaveCommandProperty, value); }
		}

		public ICommand LoadCommand
		{
			get { return (ICommand)GetValue(LoadCommandProperty); }
			set { SetValue(LoadCommandProperty, value); }
		}

		public bool IsSaveEnabled
		{
			get { return (bool)GetValue(IsSaveEnabledProperty); }
			set { SetValue(IsSaveEnabledProperty, value); }
		}

		/// <summary>
		/// The listed documents, grouped by folder.
		/// </summary>
		public ObservableCollection<FileGroup<Document>> Documents { get; } = new ObservableCollection<FileGroup<Document>>();

		/// <summary>
		/// Folders to save in: those of the listed files and the one of the file name.
		/// </summary>
		public List<string> Folders { get; private set; } = new List<string>();

		/// <summary>
		/// Folder part of the file name to save under; setting it keeps the name itself.
		/// </summary>
		public string SaveFolder
		{
			get
			{
				var name = Parameters.FileName;
				int i = name.LastIndexOfAny(new[] { '/', '\\' });
				return i < 0 ? string.Empty : name.Substring(0, i);
			}
			set
			{
				// A picker that loses its items sets null; the name keeps its folder then.
				if (value != null && value != SaveFolder)
					Parameters.FileName = (value == string.Empty ? string.Empty : value + "/") + Parameters.FileName.Split('/', '\\').Last();
			}
		}

		/// <summary>
		/// The storages to list and save in: the local one, and WebDAV while the settings enable it.
		/// </summary>
		List<StorageOptions> StorageChoices
		{
			get { return new[] { FileCreator.DefaultStorageOption, StorageOptions.WebDav }.Where(x => x != StorageOptions.WebDav || Settings.Current.WebDavEnabled).ToList(); }
		}

		public List<string> Storages
		{
			get { return StorageChoices.Select(x => Localization.Translate(x == StorageOptions.WebDav ? "WebDAV" : "%DEVICETYPE%")).ToList(); }
		}

		/// <summary>
		/// Position of the storage of Parameters in Storages; choosing another lists its files.
		/// </summary>
		public int StorageIndex
		{
			get { return StorageChoices.IndexOf(Parameters.StorageOption); }
			set
			{
				if (value >= 0 && value < StorageChoices.Count && StorageChoices[value] != Parameters.StorageOption)
				{
					Parameters.StorageOption = Settings.Current.Storage = StorageChoices[value];
					UpdateFilesList(null, false);
				}
			}
		}

		/// <summary>
		/// Part of the file names to list. Clearing it lists all files at once; other changes
		/// wait for the search to be confirmed.
		/// </summary>
		public string FilterText
		{
			get { return filterText; }
			set
			{
				value = value ?? string.Empty;
				if (value != filterText)
				{
					filterText = value;
					OnPropertyChanged();
					if (value == string.Empty)
						DoSearch();
				}
			}
		}

		/// <summary>
		/// Progress of saving, 0 to 1.
		/// </summary>
		public double Progress
		{
			get { return progress; }
			set
			{
				progress = value;
				OnPropertyChanged();
			}
		}

		public string NewFolderName
		{
			get { return newFolderName; }
			set
			{
				newFolderName = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The document whose description is shown; selecting one in the one-column layout
		/// shows its description.
		/// </summary>
		public Document SelectedDocument
		{
			get { return selectedDocument; }
			set
			{
				if (value != selectedDocument)
				{
					selectedDocument = value;
					OnPropertyChanged();
					OnPropertyChanged(nameof(CanLoadValues));
					if (value != null)
						SwitchViewToDesc();
				}
			}
		}

		public bool CanLoadSettings
		{
			get { return canLoadSettings; }
			set
			{
				canLoadSettings = value;
				OnPropertyChanged();
				OnPropertyChanged(nameof(CanLoadValues));
			}
		}

		public bool CanLoadValues
		{
			get { return CanLoadSettings && SelectedDocument != null && SelectedDocument.HasValues; }
		}

		public bool CanSaveDescription
		{
			get { return canSaveDescription; }
			set
			{
				canSaveDescription = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// True while the one-column layout shows a description instead of the list.
		/// </summary>
		public bool ViewIsDesc
		{
			get { return !twoColumnView && !listLayout.IsVisible; }
		}

		bool creatingFolder
		{
			get { return newFolderLayout.IsVisible; }
			set { newFolderLayout.IsVisible = value; }
		}

		static void OnParametersChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var view = (LoadSaveView)bindable;
			if (oldValue != null)
				((ShareParameters)oldValue).PropertyChanged -= view.Parameters_PropertyChanged;
			if (newValue != null)
				((ShareParameters)newValue).PropertyChanged += view.Parameters_PropertyChanged;
			view.OnPropertyChanged(nameof(SaveFolder));
		}

		void Parameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ShareParameters.FileName))
				OnPropertyChanged(nameof(SaveFolder));
		}

		/// <summary>
		/// The files are listed again whenever the view is shown.
		/// </summary>
		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == nameof(IsVisible) && IsVisible && Parameters != null)
			{
				// The storage chosen last, unless WebDAV has been turned off in the settings meanwhile.
				Parameters.StorageOption = StorageChoices.Contains(Settings.Current.Storage) ? Settings.Current.Storage : FileCreator.DefaultStorageOption;
				OnPropertyChanged(nameof(Storages));
				OnPropertyChanged(nameof(StorageIndex));
				UpdateFilesList(null, false);
			}
		}

		void DoSearch()
		{
			UpdateFilesList(null, true);
		}

		/// <summary>
		/// Lists the .labm files of the chosen storage again, or with cached only those listed
		/// last, keeping those whose name contains FilterText. The document of updateFile (folder
		/// and name) is read again and selected.
		/// </summary>
		async void UpdateFilesList(string updateFile, bool cached)
		{
			try
			{
				if (!cached)
					files = await FileCreator.GetFiles(Parameters.StorageOption, ".labm", true);
				var filtered = new List<FileGroup<MobileLabFile>>();
				foreach (IFileGroup group in files)
				{
					var matching = new FileGroup<MobileLabFile> { FolderName = group.FolderName };
					foreach (MobileLabFile file in group)
						if (file.FileName.IndexOf(FilterText, StringComparison.CurrentCultureIgnoreCase) >= 0)
							matching.Add(file);
					filtered.Add(matching);
				}
				var document = await AddFiles(Documents, filtered, null, null, updateFile);
				if (document != null)
				{
					SelectedDocument = document;
					ScrollToDoc(document, true);
				}
				await UpdateFolderList();
			}
			catch (Exception e)
			{
				if (Parameters.StorageOption == StorageOptions.WebDav)
					WebDavImplementation.MessageOnException(e);
				else
					Message.Add(Languages.LoadError);
			}
		}

		Task UpdateFolderList()
		{
			var folders = files.OfType<IFileGroup>().Select(x => x.FolderName).ToList();
			if (!folders.Contains(SaveFolder))
				folders.Add(SaveFolder);
			folders.Sort();
			Folders = folders;
			OnPropertyChanged(nameof(Folders));
			OnPropertyChanged(nameof(SaveFolder));
			return Task.CompletedTask;
		}

		void hideSaveDialogue()
		{
			saveOverlay.IsVisible = false;
			creatingFolder = false;
		}

		void saveDialogue_Clicked(object sender, EventArgs e)
		{
			Progress = 0;
			saveOverlay.IsVisible = true;
			UpdateFolderList();
		}

		void cancelSave_Clicked(object sender, EventArgs e)
		{
			hideSaveDialogue();
		}

		void newFolder_Clicked(object sender, EventArgs e)
		{
			creatingFolder = true;
		}

		void folderList_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			var group = e.Item as FileGroup<Document>;
			HideFolderList();
			if (group != null && group.Count > 0)
				docListView.ScrollTo(group[0], group, ScrollToPosition.Start, true);
		}

		/// <summary>
		/// The document of a row's context action, or else the selected one.
		/// </summary>
		Document DocumentOf(object sender)
		{
			return ((sender as MenuItem)?.CommandParameter as Document) ?? SelectedDocument;
		}

		void loadSettings_Clicked(object sender, EventArgs e)
		{
			Load(DocumentOf(sender), true);
		}

		void loadValues_Clicked(object sender, EventArgs e)
		{
			Load(DocumentOf(sender), false);
		}

		void Load(Document document, bool settingsOnly)
		{
			var parameters = new LoadCommandParameters { SettingsOnly = settingsOnly, Document = document };
			if (document != null && LoadCommand != null && LoadCommand.CanExecute(parameters))
				LoadCommand.Execute(parameters);
		}

		async void delete_Clicked(object sender, EventArgs e)
		{
			var document = DocumentOf(sender);
			if (document != null && await document.Delete())
			{
				if (SelectedDocument == document)
					SelectedDocument = null;
				UpdateFilesList(null, false);
			}
		}
	}
}
