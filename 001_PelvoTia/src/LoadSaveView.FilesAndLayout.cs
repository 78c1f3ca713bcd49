/*
 * Keeps the view's document lists, layout and buttons in step with the files and the current
 * screen. AddFiles merges a list of files, flat or grouped by folder, into the displayed document
 * list, reusing and dropping entries as needed. The save and create handlers hand Parameters to
 * the save command and then patch the files collection. Size changes switch between a one-column
 * list/description view and a two-column view, with twoColumnView recording the current mode. The
 * bindable-property callbacks keep CanLoadSettings and CanSaveDescription in sync with the bound
 * command and document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    public partial class LoadSaveView : ContentView
    {
        /// <summary>
        /// Returns the Document created for updateFile, if any; a non-null tasks list collects each
        /// new document's ReadTask so callers can await the reads.
        /// </summary>
        async Task<Document> AddFiles(IList documentList, IList fileList, Action increment, IList<Task> tasks, string updateFile = null)
        {
#region Implementation
            Document newDoc = null;
            // Two shapes are accepted: a flat list of documents, or a list of folder groups that
            // recurses back into this method once per group.
            if (documentList is IList<Document>)
            {
                IList<Document> documents = (IList<Document>)documentList;
                IEnumerable<MobileLabFile> mfFiles = fileList.Cast<MobileLabFile>();
                var added = new List<Document>();
                foreach (var file in mfFiles)
                {
                    // Matching joins directory and name with no separator, so "Data" + "a.txt" is
                    // compared as "Dataa.txt".
                    Document doc = documents.FirstOrDefault(x => (x.DirectoryName + x.FileName == file.DirectoryName + file.FileName));
                    // updateFile is compared with the separator-joined path, e.g. "Data/a.txt", or
                    // just "a.txt" when DirectoryName is empty. A match forces a fresh Document
                    // even if one already exists; the old one is then not in added and is dropped
                    // below.
                    if (doc == null || file.DirectoryName + (file.DirectoryName != string.Empty ? (file.Separator).ToString() : string.Empty) + file.FileName == updateFile)
                    {
                        doc = Document.Create(file, increment);
                        documentList.Add(doc);
                        if (file.DirectoryName + (file.DirectoryName != string.Empty ? (file.Separator).ToString() : string.Empty) + file.FileName == updateFile)
                            newDoc = doc;
                        if (tasks != null)
                            tasks.Add(doc.ReadTask);
                    }
                    else
                    {
                        // Reused documents still advance progress once, so each file in fileList
                        // is counted once whether new or kept.
                        if (increment != null)
                            increment();
                    }
                    added.Add(doc);
                }
                // ToList takes a snapshot so removing from documentList does not disturb the
                // enumeration. visibleDocuments is marked false before each removal.
                foreach (var droppedDocument in documents.Where(x => !added.Contains(x)).ToList())
                {
                    visibleDocuments[droppedDocument] = false;
                    documentList.Remove(droppedDocument);
                }
            }
            else if (documentList is IList<FileGroup<Document>>)
            {
                IList<FileGroup<Document>> documentGroups = (IList<FileGroup<Document>>)documentList;
                var fileGroups = fileList.Cast<IFileGroup>().ToList();
                var added = new List<FileGroup<Document>>();
                int i = 0;
                foreach (var fileGroup in fileGroups)
                {
                    // Empty folder groups are skipped, except the root group with an empty
                    // FolderName, which is always kept.
                    if (fileGroup.Count > 0 || fileGroup.FolderName == string.Empty)
                    {
                        FileGroup<Document> documentGroup = documentGroups.FirstOrDefault(x => x.FolderName == fileGroup.FolderName);
                        if (documentGroup == null)
                        {
                            documentGroup = new FileGroup<Document>() { FolderName = fileGroup.FolderName };
                            // i counts only kept groups, so a new group is inserted at the same
                            // position it has among the kept file groups.
                            documentList.Insert(i, documentGroup);
                        }
                        // When several groups return a document, the last one wins.
                        Document doc = await AddFiles(documentGroup, fileGroup, increment, tasks, updateFile);
                        if (doc != null)
                            newDoc = doc;
                        added.Add(documentGroup);
                        i++;
                    }
                }
                foreach (var droppedGroup in documentGroups.Where(x => !added.Contains(x)).ToList())
                {
                    documentList.Remove(droppedGroup);
                }
            }
            return newDoc;
#endregion
        }
        #region External Methods

        void removeFilterClicked(object sender, EventArgs e)
        {
            FilterText = string.Empty;
        }

        async void save_Clicked(object sender, EventArgs e)
        {
            // Progress starts at 0, the save command adds to it through Parameters.Increment, and
            // it is set to 1 once saving and sharing finish.
            Progress = 0;
            Parameters.Success = null;
            Parameters.Increment = x => Progress += x;
            // The button stays disabled until the whole save, including the sharing step,
            // completes, so it cannot be pressed twice.
            var button = (Button)sender;
            button.IsEnabled = false;
            if (descSwitch.IsToggled)
            {
                Parameters.SaveDescription = true;
            }
            else
            {
                Parameters.SaveDescription = false;
            }

            // Only a CommandAsync is awaited; a plain ICommand runs through Execute without
            // awaiting, and the flow then continues straight to the IsSharing wait.
            if (SaveCommand is CommandAsync)
            { 
                await ((CommandAsync)SaveCommand).ExecuteAsync(Parameters);
            }
            else
            {
                SaveCommand.Execute(Parameters);
            }
            await Parameters.IsSharing;
            Progress = 1;
            // Success stays null unless the command sets it, so only an explicit true updates the
            // local file list.
            if (Parameters.Success == true)
            {
                // The saved file replaces any entry with the same FilePath in its folder's group,
                // or starts a new group when no group has that folder name.
                var list = files.OfType<IFileGroup>().FirstOrDefault(x => x.FolderName == Parameters.File.DirectoryName);
                if (list != null)
                {
                    var oldFile = list.OfType<MobileLabFile>().FirstOrDefault(x => x.FilePath == Parameters.File.FilePath);
                    list.Remove(oldFile);
                    list.Add(Parameters.File);
                }
                else
                {
                    list = new FileGroup<MobileLabFile>() { FolderName = Parameters.File.DirectoryName };
                    list.Add(Parameters.File);
                    files.Add(list);
                }
                UpdateFilesList(Parameters.FileName, true);
            }
            button.IsEnabled = true;
            hideSaveDialogue();
        }

        async void create_Clicked(object sender, EventArgs e)
        {
            // Keeps only the file name after the last '/' or '\\' and puts it under the new
            // folder, e.g. "Old/test.csv" with NewFolderName "New" becomes "New/test.csv".
            Parameters.FileName = NewFolderName + "/" + Parameters.FileName.Split('/', '\\').Last();
            await UpdateFolderList();
            creatingFolder = false;
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Phones always use the single-column layout and a full-width save overlay with no margin.
        /// </summary>
        protected void SmartphoneLayoutAdaption()
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                saveOverlayLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                saveOverlayLayout.Margin = new Thickness(0, 0, 0, 0);
                InitOneColumnView();
            }
        }

        /// <summary>
        /// On non-phone devices portrait means one column and landscape two; phones keep the
        /// one-column view set by SmartphoneLayoutAdaption.
        /// </summary>
        protected void OnSizeChanged(object s, EventArgs e)
        {
            if (Width < Height)
            {
                savePathLayout.Orientation = StackOrientation.Vertical;
                if (Device.Idiom != TargetIdiom.Phone)
                {
                    InitOneColumnView();
                }
            }
            else
            {
                savePathLayout.Orientation = StackOrientation.Horizontal;
                if (Device.Idiom != TargetIdiom.Phone)
                {
                    InitTwoColumnView();
                }
            }

            if ((Device.Idiom == TargetIdiom.Phone) && (Width < Height))
            {
                SetSingleLoadButton(true);
            }
            else
            {
                // The three buttons' measured widths plus 20 give the room needed. For example,
                // widths of 100, 120 and 80 need 320, and a 600-wide two-column view offers only
                // 300, so the single load button is used.
                double minButtonWidth = loadSettingsButton.Measure(Width, Height, MeasureFlags.IncludeMargins).Request.Width + loadValuesButton.Measure(Width, Height, MeasureFlags.IncludeMargins).Request.Width + backButton.Measure(Width, Height, MeasureFlags.IncludeMargins).Request.Width + 20;
                double availableWidth = twoColumnView ? Width / 2 : Width;
                SetSingleLoadButton(availableWidth < minButtonWidth);
            }
        }

        protected void InitTwoColumnView()
        {
            // The flag guard makes repeated size changes cheap: the layout is rebuilt only when
            // the mode actually changes.
            if (!twoColumnView)
            {
                twoColumnView = true;
                if (descButtonsLayout.Children.Contains(backButton))
                {
                    descButtonsLayout.Children.Remove(backButton);
                }
                listDescGrid.ColumnDefinitions[0].Width = (GridLength)Resources["DefaultColWidth"];
                listDescGrid.ColumnDefinitions[1].Width = (GridLength)Resources["DefaultColWidth"];
                listLayout.IsVisible = true;
                listButtonsLayout.IsVisible = true;
                descButtonsLayout.IsVisible = true;
                withDescLayout.Opacity = 1;
                withoutDescLayout.Opacity = 1;
                listDescGrid.ColumnSpacing = 5;
                // Re-shows the selection after the list column regains its width.
                ScrollToDoc(SelectedDocument, false);
            }
        }

        protected void InitOneColumnView()
        {
            if (twoColumnView)
            {
                twoColumnView = false;
                // The back button is added at grid cell (0, 0) only in one-column mode, where it
                // is the way back from the description to the list.
                if (!descButtonsLayout.Children.Contains(backButton))
                {
                    backButton.Clicked += OnBackButtonClicked;
                    descButtonsLayout.Children.Add(backButton, 0, 0);
                }
                listDescGrid.ColumnSpacing = 0;
                SwitchViewToList();
            }
        }

        void OnBackButtonClicked(object s, EventArgs e)
        {
            SwitchViewToList();
        }

        /// <summary>
        /// In two-column mode both panes stay visible, so this and SwitchViewToDesc do nothing.
        /// </summary>
        protected void SwitchViewToList()
        {
            if (twoColumnView)
            {
                return;
            }
            // Leaving the description clears the selection, and the description column collapses
            // to zero width.
            SelectedDocument = null;
            listDescGrid.ColumnDefinitions[0].Width = (GridLength)Resources["DefaultColWidth"];
            listDescGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Absolute);
            listLayout.IsVisible = true;
            listButtonsLayout.IsVisible = true;
            descButtonsLayout.IsVisible = false;
            withDescLayout.Opacity = 0;
            withoutDescLayout.Opacity = 0;
        }

        protected void SwitchViewToDesc()
        {
            if (twoColumnView)
            {
                return;
            }
            listDescGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Absolute);
            listDescGrid.ColumnDefinitions[1].Width = (GridLength)Resources["DefaultColWidth"];
            listLayout.IsVisible = false;
            listButtonsLayout.IsVisible = false;
            descButtonsLayout.IsVisible = true;
            withDescLayout.Opacity = 1;
            withoutDescLayout.Opacity = 1;

            // Any result from an earlier save is cleared when the description is shown.
            Parameters.Success = null;
        }

        protected void SetSingleLoadButton(bool single)
        {
            // In single mode the values button is hidden. The settings button then shows only when
            // CanLoadValues is false, and the submenu button, which offers both loads, shows only
            // when it is true.
            if (single)
            {
                loadValuesButton.IsVisible = false;
                loadSettingsButton.SetBinding(IsVisibleProperty, new Binding("CanLoadValues", converter: new InverseBoolConverter()));
                loadSubmenuButton.SetBinding(IsVisibleProperty, "CanLoadValues");
            }
            else
            {
                loadSettingsButton.IsVisible = true;
                loadValuesButton.IsVisible = true;
                loadSubmenuButton.IsVisible = false;
            }
        }

        async void OnLoadSubmenuButtonClicked(object s, EventArgs e)
        {
            string action = await Application.Current.MainPage.DisplayActionSheet(Localization.Translate("Load"), Localization.Translate("Cancel"), null, Localization.Translate("LoadSettings"), Localization.Translate("LoadValues"));
            // The action sheet returns the chosen button's translated text, so it is compared
            // against the same translations. Cancel or dismissal matches neither branch.
            if (action == Localization.Translate("LoadSettings"))
            {
                loadSettings_Clicked(s, e);
            }
            else if (action == Localization.Translate("LoadValues"))
            {
                loadValues_Clicked(s, e);
            }
        }


        void OnGroupTitleTapped(object s, EventArgs e)
        {
            // The folder picker opens only when Documents holds more than one entry.
            if (Documents.Count > 1)
            {
                ShowFolderList();
            }
        }

        void OnFolderListOverlayTapped(object s, EventArgs e)
        {
            HideFolderList();
        }

        protected void ShowFolderList()
        {
            folderListOverlay.IsVisible = true;
        }

        protected void HideFolderList()
        {
            folderListOverlay.IsVisible = false;
        }

        /// <summary>
        /// This is async void, so callers do not wait for the delay or the scroll. The delay
        /// applies on every platform except Android and defaults to 0 ms. UWP always scrolls
        /// without animation, and any exception from ScrollTo is ignored.
        /// </summary>
        protected async void ScrollToDoc(Document doc, bool animated, int iOSDelay = 0)
        {
            if (doc != null)
            {
                if (Device.RuntimePlatform != Device.Android)
                    await Task.Delay(iOSDelay);
                if (Device.RuntimePlatform == Device.UWP)
                    animated = false;
                try
                {
                    docListView.ScrollTo(doc, ScrollToPosition.MakeVisible, animated);
                }
                catch { }
            }
        }

        //Returns whether the event was consumed
        public bool DeviceBackButtonPressed()
        {
            // Checks run from the topmost layer down: save dialog, folder list, then description
            // view. Each call closes at most one of them.
            if (saveOverlay.IsVisible)
            {
                hideSaveDialogue();
                return true;
            }
            else if (folderListOverlay.IsVisible)
            {
                HideFolderList();
                return true;
            }
            else if (ViewIsDesc)
            {
                SwitchViewToList();
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Static bridge from the bindable-property callback to the instance handler.
        /// </summary>
        static void OnLoadCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((LoadSaveView)bindable).OnLoadCommandChanged((ICommand)oldValue, (ICommand)newValue);
        }
        void OnLoadCommandChanged(ICommand oldValue, ICommand newValue)
        {
            // Unhooking the old command stops its CanExecuteChanged from updating this view once
            // it is replaced.
            if (oldValue != null)
            {
                oldValue.CanExecuteChanged -= LoadCommand_CanExecuteChanged;
            }

            if (newValue != null)
            {
                newValue.CanExecuteChanged += LoadCommand_CanExecuteChanged;
                // Evaluates CanExecute right away so CanLoadSettings matches the new command
                // without waiting for its first event.
                LoadCommand_CanExecuteChanged(LoadCommand, EventArgs.Empty);
            }
            
        }

        void LoadCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            // CanExecute is queried with a null parameter.
            CanLoadSettings = ((ICommand)sender).CanExecute(null);
        }


        static void OnDocumentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((LoadSaveView)bindable).OnDocumentChanged((Document)oldValue, (Document)newValue);
        }
        void OnDocumentChanged(Document oldValue, Document newValue)
        {
            // A null document hides the loading indicator and leaves CanSaveDescription unchanged.
            if (newValue != null)
            {
                CanSaveDescription = newValue.HasDescription;
            }
            else
            {
                loading.IsVisible = false;
            }
        }
    }
}
