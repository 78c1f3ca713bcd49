/*
 * Backs the main measuring screen. It connects to and disconnects from a chosen device, follows
 * which input quantities are selected so that it can fill the per-socket display groups, and saves
 * or shares measurements as labm, txt, csv or png. It also loads labm documents and zip packages,
 * and closes the device while the app sleeps. State flows through shared fields: OpenCassy,
 * OpenDocument and the loadingXml flag tie device handling, input changes and document loading
 * together. UI updates go through PropertyChanged and MessagingCenter "toggle menu" messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using WELVAVEX.Communication;
using System.Collections.ObjectModel;
using System.IO;
using System.Collections.Specialized;
using System.Xml;
using Xamarin.Forms;
using System.Windows.Input;
using Plugin.Settings;
using System.Threading.Tasks;
using System.Xml.Serialization;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using System.Net;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.IO.Compression;
using WebDAVClient.Model;

namespace PelvoTia
{
    public class ViewModel : INotifyPropertyChanged
    {
        public const uint timeoutRetries = 1;
        private WELVAVEX.Api.IOs.CASSYIOsNotifyer inputs;
        public Worker Worker { get; private set; }
        public ObservableCollection<ChannelValueRow> TestRows { get; private set; }

        public ViewModel()
        {
            System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
            timer.Start();

            // The own-PropertyChanged hook lets LoadCommand re-evaluate its CanExecute whenever
            // IsMeasuring is raised.
            this.PropertyChanged += ViewModel_PropertyChanged;

            // The big-value collection holds at most one entry; see BigValueDisplay.
            BigValueDisplayCollection = new ObservableCollection<CASSYQuantitiyNotifyer>();
            SelectedQuantities = new ObservableCollection<CASSYQuantity>();
            OnPropertyChanged("SelectedQuantities");

            StartMeasuringCommand = new Xamarin.Forms.Command(StartMeasuring);

            // Tapping a device node connects to it with a 5000 ms open timeout, or disconnects it
            // if it is already the open one; see SetSelectedCassyAsync.
            DeviceTapped = new Command<DeviceNode>(async n => await SetSelectedCassyAsync(n, 5000));

            // Only network devices reach the list, in name order; see AddToDeviceList.
            DeviceManager.Instance.DeviceAdded += (s, n) =>
            {
                AddToDeviceList(n);
            };

            DeviceManager.Instance.DeviceRemoved += (s, n) => deviceList.Remove(n);

            // Device errors and timeout changes drive the error message, the automatic close and
            // the connecting popup.
            DeviceManager.Instance.DeviceError += Instance_DeviceError;

            DeviceManager.Instance.DeviceTimeoutStatusChanged += Instance_DeviceTimeoutStatusChanged;

            threadedDevice = new WELVAVEX.Api.ThreadedDevice();

            threadedDevice.CASSYReady += (s, e) =>
            {
                OnPropertyChanged("CurrentCASSYType");
            };

            // When the device reports it closed, OpenCassy is cleared, and that also hides the
            // connecting popup.
            threadedDevice.CASSYClosed += (s, e) =>
            {
                OpenCassy = null;
            };

            // Initialization ends the connecting phase and asks the UI on the main thread to
            // switch to the displays menu.
            threadedDevice.CASSYInitialized += (s, e) =>
            {
                ShowConnectingPopup = false;
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send("Displays", "toggle menu"));
            };

            Inputs = new CASSYIOsNotifyer(threadedDevice.Inputs);

            // Inputs.CollectionChanged has two handlers: one rebuilds the display groups, the
            // other forgets the open document.
            Inputs.CollectionChanged += Inputs_CollectionChanged;

            Inputs.Cassyios.AutoDefaults = true;
            // Any change to the inputs or to their selected quantities detaches the current
            // document, unless a document is being loaded (loadingXml).
            Inputs.CollectionChanged += ResetOpenDocument;
            Inputs.QuantitySelected += ResetOpenDocument;
            // A change to the recorded time entries also detaches the document, refreshes the time
            // display and lets the UI pull new values through ReceiveUpdate, if one is set.
            Inputs.Cassyios.Times.CollectionChanged += (s, e) =>
            {
                ResetOpenDocument(this, null);
                OnPropertyChanged("TimeDisplay");
                ReceiveUpdate?.Execute(null);
            };

            // Timing starts with a measurement time of 0.0 and an interval of 0.1, in its own time
            // scale.
            Timing = new TimeParameters();
            Timing.CASSYIOs = Inputs.Cassyios;
            Timing.MeasurementTime = 0.0;
            Timing.MeasurementInterval = 0.1;
            Timing.PropertyChanged += (s, e) => OnPropertyChanged("TimeDisplay");

            // Worker runs the measurement on the threaded device with these timing settings; its
            // button event starts or stops measuring just like the UI command.
            Worker = new Worker(threadedDevice, Timing);
            Worker.PropertyChanged += Worker_PropertyChanged;
            Worker.ButtonPressed += (s, e) => StartMeasuring();

            // Tables
            InputA = new Grouping<string, CASSYQuantitiyNotifyer>() { Header = Languages.Input + " A", ShortName = "A" };
            InputB = new Grouping<string, CASSYQuantitiyNotifyer>() { Header = Languages.Input + " B", ShortName = "B" };
            InputAll = new Grouping<string, CASSYQuantitiyNotifyer>() { Header = Languages.Input + " AB", ShortName = "AB" };
            // Only the A and B groups go into ValueList; InputAll is kept apart and used for
            // threshold triggers and its own binding.
            valueList.Add(InputA);
            valueList.Add(InputB);

            CurveSettingsVM = new ChannelsCurvesViewModel(Inputs, Timing);
            // Worker and the curve settings share one curve collection, so curve edits apply to
            // the running measurement.
            Worker.Curves = CurveSettingsVM.Curves;

            QuantitiesTuples = new QuantitiesTupleList(CurveSettingsVM);

            // The share command expects a ShareParameters argument, either ShareParameters or
            // SaveParameters.
            ShareCommand = new CommandAsync(async o =>
                {
                    await Share((ShareParameters)o);
                });

            // Loading is blocked while measuring, and the check is refreshed through
            // ViewModel_PropertyChanged.
            LoadCommand = new Command<LoadCommandParameters>
                (
                o => OpenFile(o),
                o => !IsMeasuring
                );

            // "file opened" is subscribed twice, once for raw files (labm or zip) and once for
            // already wrapped documents, which load with full data and not just settings.
            MessagingCenter.Subscribe<MobileLabFile>(this, "file opened", s => FileOpened(s));
            MessagingCenter.Subscribe<Document>(this, "file opened", s => FileOpened(s, false));

            // sleeping / resuming
            MessagingCenter.Subscribe<App>(this, "app sleeping", (app) => appSleeping(app));
            // Sleep and resume messages from the App close and reopen the device; see the
            // Sleeping/Resuming region.
            MessagingCenter.Subscribe<App>(this, "app resuming", (app) => appResuming(app));

            MessagingCenter.Subscribe<ChannelsCurvesViewModel>(this, "close settings", o => SettingsVisible = false);
            MessagingCenter.Subscribe<DiagramView>(this, "open settings", o => SettingsVisible = true);

            ShareParameters = new ShareParameters { SaveToFile = false };
            SaveParameters = new ShareParameters { SaveToFile = true, FileType = ShareParameters.ShareFileType.labm };
            // Once SaveDescription is turned on while a document is open, the save name is set to
            // that document's name, so the description is saved back under the same file name.
            SaveParameters.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "SaveDescription" && ((ShareParameters)s).SaveDescription && OpenDocument != null)
                    {
                        ((ShareParameters)s).FileName = OpenDocument.FileName;
                    }
                };

            // A bool parameter sets visibility directly, and any other parameter, null included,
            // toggles it.
            ToggleSettings = new Command((v) => SettingsVisible = v is bool ? (bool)v : !SettingsVisible);

            OnPropertyChanged("Messages");
            timer.Stop();
        }

        /// <summary>
        /// Worker's oscilloscope status decides IsMeasuring and the time text, so both are raised
        /// again when it changes.
        /// </summary>
        private void Worker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OscilloscopeStatus")
            {
                OnPropertyChanged("IsMeasuring");
                OnPropertyChanged("TimeDisplay");
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsMeasuring")
            {
                ((Command)LoadCommand).ChangeCanExecute();
            }
        }

        private bool loadingXml;

        /// <summary>
        /// Handler for input and selection events. It drops the link to the loaded document once
        /// the setup differs from it, but not while LoadOpenDocument is applying that document.
        /// </summary>
        private void ResetOpenDocument(object sender, EventArgs args)
        {
            if (!loadingXml)
            {
                OpenDocument = null;
            }
        }

        #region Sleeping/Resuming
        /// <summary>
        /// The device open when sleep began, so that resume can reconnect to it; it is null when
        /// there is nothing to restore.
        /// </summary>
        private DeviceNode oldOpenCassy;
        bool isSleeping;
        /// <summary>
        /// Counts the sleeps, so that only the wait of the last one closes the device.
        /// </summary>
        int sleepCount;

        /// <summary>
        /// While a measurement runs, sleeping changes nothing. While a connection is still in
        /// progress, it is cancelled at once and not restored later. Otherwise the device closes
        /// after a 5000 ms grace period on platforms other than iOS, and right away on iOS.
        /// </summary>
        async void appSleeping(App app)
        {
            if (!IsMeasuring)
            {
                isSleeping = true;
                if (ShowConnectingPopup)
                {
                    oldOpenCassy = null;
                    await SetSelectedCassyAsync(null);
                }
                else
                {
                    // Example: sleep, resume and sleep again within 5 s give the ids 1 and 2. When
                    // the first delay ends, 1 != 2, so only the second sleep's wait may close the
                    // device.
                    int sleep = ++sleepCount;
                    if (Device.RuntimePlatform != Device.iOS) // not entering iOS Closing for sleep
                    {
                        await Task.Delay(5000);
                    }

                    // isSleeping is false if a resume came during the delay, and the device then
                    // stays open.
                    if (isSleeping && sleep == sleepCount)
                    {
                        oldOpenCassy = OpenCassy;
                        await SetSelectedCassyAsync(null);
                    }
                }
            }
        }

        /// <summary>
        /// Resume clears the sleep flag, so a pending sleep delay will not close the device. If
        /// sleep had closed a device, it reconnects to it once and then forgets it.
        /// </summary>
        async void appResuming(App app)
        {
            if (!IsMeasuring)
            {
                isSleeping = false;
                if (oldOpenCassy != null)
                {
                    await SetSelectedCassyAsync(oldOpenCassy);
                    oldOpenCassy = null;
                }
            }
        }
        #endregion Sleeping/Resuming

        /// <summary>
        /// Share uses this for png output. It passes in a holder whose Value the command fills with
        /// a task that yields the image stream, so the view must set this command before a png
        /// share.
        /// </summary>
        public Command<CommandReturnValue<Task<Stream>>> ScreenShotCommand { get; set; }
        
        /// <summary>
        /// Writes the current data to a new file of the requested type, then either keeps it
        /// (SaveToFile) or hands it to the platform share sheet. The outcome is reported through
        /// parameters.Success, parameters.File and the IsSharing task, and a failed file is
        /// deleted.
        /// </summary>
        private async Task Share(ShareParameters parameters)
        {
            // Callers can await IsSharing to learn the outcome: true after a full write, false
            // after any failure.
            var tcs = new TaskCompletionSource<bool>();
            parameters.IsSharing = tcs.Task;

            string postFileName = string.Empty;
            switch (parameters.FileType)
            {
                case ShareParameters.ShareFileType.labm:
                    postFileName = ".labm";
                    break;
                case ShareParameters.ShareFileType.txt:
                    postFileName = ".txt";
                    break;
                case ShareParameters.ShareFileType.csv:
                    postFileName = ".csv";
                    break;
                case ShareParameters.ShareFileType.png:
                    postFileName = ".png";
                    break;
                case ShareParameters.ShareFileType.none:
                default:
                    break;
            }

            // Shared files go to temporary storage, and only saved files use the chosen storage
            // option.
            var so = StorageOptions.Temp;
            if (parameters.SaveToFile)
            {
                so = parameters.StorageOption;
            }

            // An empty name gets an automatic name plus the extension. Otherwise the extension is
            // added only if it is missing, for example "run1" becomes "run1.csv" and "run1.csv"
            // stays as it is. The type "none" has no extension.
            if (parameters.FileName == string.Empty)
            {
                parameters.SetAutoFileName();
                parameters.FileName += postFileName;
            }
            else
            {
                if (!parameters.FileName.EndsWith(postFileName))
                {
                    parameters.FileName += postFileName;
                }
            }

            // From here on every exception is caught, so a failed save is never thrown to the
            // command but reported through Success and a message.
            MobileLabFile file = FileCreator.CreateFile(parameters.FileName, so);

            try
            {

                // The content is first written to the stream, and file.Write below then commits
                // it, with the Increment option, as a separate step.
                using (var stream = await file.GetWriteStream())
                {
                    if (stream == null)
                    {
                        throw new ArgumentNullException();
                    }

                    switch (parameters.FileType)
                    {
                        case ShareParameters.ShareFileType.labm:
                            using (MemoryStream memStream = new MemoryStream())
                            {
                                using (XmlWriter xmlWriter = XmlWriter.Create(memStream, new XmlWriterSettings { Indent = true }))
                                {
                                    // The device writes its part first and the curve settings
                                    // follow. WriteEndElement then closes the element that is
                                    // still open after both calls, so the labm document is
                                    // complete.
                                    threadedDevice.SaveToXml(xmlWriter, CurveSettingsVM.Channels.ValueCount);
                                    CurveSettingsVM.SaveToXml(xmlWriter);
                                    xmlWriter.WriteEndElement();
                                }

                                // SaveDescriptionToStream gets the finished XML from its start and
                                // works on the memory stream before it is copied out.
                                if (parameters.SaveDescription && OpenDocument != null)
                                {
                                    // save measurement description in labm
                                    memStream.Seek(0, SeekOrigin.Begin);
                                    OpenDocument.SaveDescriptionToStream(memStream);
                                }

                                // Rewinding is needed because writing left the position at the
                                // end, and CopyTo would copy nothing.
                                memStream.Seek(0, SeekOrigin.Begin);
                                memStream.CopyTo(stream);
                            }
                            break;

                        case ShareParameters.ShareFileType.txt:
                            string data = string.Empty;
                            data = QuantitiesTuples.ToDataLoggerString();
                            byte[] fileBytes = Encoding.UTF8.GetBytes(data);
                            stream.Write(fileBytes, 0, fileBytes.Length);
                            break;

                        case ShareParameters.ShareFileType.csv:
                            data = QuantitiesTuples.ToCSV();
                            fileBytes = Encoding.UTF8.GetBytes(data);
                            stream.Write(fileBytes, 0, fileBytes.Length);
                            break;

                        case ShareParameters.ShareFileType.png:
                            // The 1000 ms delay comes before the screenshot is requested through
                            // ScreenShotCommand.
                            await Task.Delay(1000);
                            CommandReturnValue<Task<Stream>> returnStreamTask = new CommandReturnValue<Task<Stream>>();
                            ScreenShotCommand.Execute(returnStreamTask);
                            using (Stream screenShotStream = await returnStreamTask.Value)
                            {
                                screenShotStream.CopyTo(stream);
                            }
                            break;

                        default:
                            break;
                    }

                    // A false result from Write is turned into an exception, so that it takes the
                    // same failure path as any other error.
                    if (!(await file.Write(parameters.Increment)))
                    {
                        throw new Exception();
                    }
                }

                if (!parameters.SaveToFile)
                {
                    DependencyService.Get<ISharing>().ShareFile(file, Languages.MeasuredValues);
                }

                parameters.File = file;
                parameters.Success = true;
                tcs.SetResult(true);
            }
            catch (Exception)
            {
                parameters.Success = false;
            }

            // Success is false both after a caught exception and after Write returns false. The
            // half-written file is then deleted, IsSharing completes with false and a save error
            // is shown.
            if (parameters.Success != true)
            {
                await file.Delete();
                tcs.SetResult(false);
                Message.Add(Languages.SaveError);
            }
        }

        private void OpenFile(LoadCommandParameters parameters)
        {
            FileOpened(parameters.Document, parameters.SettingsOnly);
        }

        /// <summary>
        /// Chooses the handling by file extension. labm files are wrapped in a Document and fully
        /// loaded. zip files are unpacked into storage and the number of imported files is
        /// reported. Any other extension only produces a message.
        /// </summary>
        private async void FileOpened(MobileLabFile file)
        {
            if (file.FileName.EndsWith(".labm"))
            {
                FileOpened(new Document(file), false);
            }
            else if (file.FileName.EndsWith(".zip"))
            {
                // The read stream is awaited through .Result, so this call blocks until the stream
                // is ready.
                using (Stream zipStream = file.GetReadStream().Result)
                {
                    if (zipStream != null)
                    {
                        // The count includes a -1 only for official example packages; a user zip
                        // passes officialExamples as false and always returns the number of files
                        // copied.
                        Message.Add(Message.Create(await LoadPackedFiles(zipStream) + " " + Languages.FilesImported));
                    }
                    else
                    {
                        Message.Add(Message.Create(Languages.LoadError));
                    }
                }
            }
            else
            {
                Message.Add(Message.Create(Languages.IncompatibleFileFormat));
            }
        }

        /// <summary>
        /// First checks the file by reading the cassy attribute of the root element, and compares
        /// it with the device type that is currently open. A mismatch asks the user before anything
        /// is loaded. While measuring, nothing is loaded.
        /// </summary>
        private void FileOpened(Document file, bool settingsOnly = false)
        {
            if (IsMeasuring)
            {
                Message.Add(Languages.LoadError);
                return;
            }

            // Stays 0 if the file has no readable root attribute, and reading then fails in the
            // catch below.
            int cassyTypeInFile = 0;
            // A file that is no XML has no parsed document, and reading it throws here already.
            try
            {
                using (Stream stream = file.GetReadStream())
                {
                    using (XmlReader xml = XmlReader.Create(stream))
                    {
                        xml.IsStartElement("mobilelab");
                        cassyTypeInFile = XmlConvert.ToInt32(xml.GetAttribute("cassy"));
                    }
                }
            }
            catch (Exception)
            {
                Message.Add(Message.Create(Languages.Sorry + ", \"" + file.FileName + "\" " + Languages.CouldNotBeRead, Languages.LoadError));
                return;
            }

            // OpenDocument is set before the question, so it has to be set back to null explicitly
            // if the user cancels.
            Device.BeginInvokeOnMainThread(() => 
            {
                OpenDocument = file;

                // With no device open, any type loads without a question. Example: file type 3 and
                // open type 5 ask first, while file type 5 and open type 5 load at once.
                if (OpenCassy != null && cassyTypeInFile != OpenCassy.CASSYType)
                {
                    Message message = Message.Add(Message.CreateQuestion(Languages.OtherCassyTypeInFileQuestion, Languages.OtherCassyType, Languages.Load, Languages.Cancel));
                    // On "Load" the open device is closed first, so the device type from the file
                    // can be applied without a connection.
                    message.Answered += (s, e) =>
                    {
                        Device.BeginInvokeOnMainThread(async () => 
                        {
                            if (message.Answer == true)
                            {
                                await SetSelectedCassyAsync(null);
                                LoadOpenDocument(settingsOnly);
                            }
                            else
                            {
                                OpenDocument = null;
                            }
                        });
                    };
                }
                else
                {
                    LoadOpenDocument(settingsOnly);
                }
            });
        }

        /// <summary>
        /// Applies OpenDocument: device data first, then curves (only the settings when
        /// settingsOnly). It then sets the save options from the document and sends the UI to the
        /// displays or diagram menu. It must run after OpenDocument is set.
        /// </summary>
        private async void LoadOpenDocument(bool settingsOnly)
        {
            using (Stream stream = OpenDocument.GetReadStream())
            {
                try
                {
                    using (XmlReader xml = XmlReader.Create(stream))
                    {
                        // While the flag is set, the input changes caused by loading neither
                        // detach the document (ResetOpenDocument) nor auto-select a quantity
                        // (AddCASSYIO).
                        loadingXml = true;

                        xml.IsStartElement("mobilelab");

                        await threadedDevice.LoadFromXml(xml);
                        CurveSettingsVM.LoadFromXml(xml, settingsOnly);

                        loadingXml = false;
                    }
                }
                catch (Exception)
                {
                    Message.Add(Message.Create(Languages.Sorry + ", \"" + OpenDocument.FileName + "\" " + Languages.CouldNotBeRead, Languages.LoadError));
                    OpenDocument = null;
                    return;
                }
            }

            // The device type may have changed with the loaded data, so bindings to it are
            // refreshed.
            OnPropertyChanged("CurrentCASSYType");
            SelectedMenu = null;
            // With a description, SaveDescription turns on, and the SaveParameters handler then
            // copies the document's file name as the save name. Without one, an automatic name is
            // used.
            if (OpenDocument.HasDescription)
            {
                SaveParameters.SaveDescription = true;
            }
            else
            {
                SaveParameters.SaveDescription = false;
                SaveParameters.SetAutoFileName();
            }

            if (settingsOnly)
            {
                MessagingCenter.Send("Displays", "toggle menu");
            }
            else
            {
                MessagingCenter.Send("Diagram", "toggle menu");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exposes the single big-value entry as a property; the view binds to the collection.
        /// </summary>
        public CASSYQuantitiyNotifyer BigValueDisplay
        {
            get
            {
                return BigValueDisplayCollection.FirstOrDefault();
            }

            set
            {
                // Setting null just clears the display.
                BigValueDisplayCollection.Clear();
                if (value != null)
                {
                    BigValueDisplayCollection.Add(value);
                    // The handler removes itself on first use. When the shown quantity is
                    // deselected, the display empties and the quantity keeps no reference back to
                    // this view model.
                    EventHandler remove = null;
                    remove = (s, e) =>
                    {
                        BigValueDisplayCollection.Clear();
                        value.Quantity.SelectedChanged -= remove;
                    };
                    value.Quantity.SelectedChanged += remove;
                }
            }
        }

        public ObservableCollection<CASSYQuantitiyNotifyer> BigValueDisplayCollection { get; private set; }

        /// <summary>
        /// Without a current device this gives the enum default.
        /// </summary>
        public CASSYTypes CurrentCASSYType { get { return (threadedDevice.CurrentCASSY == null ? default(CASSYTypes) : threadedDevice.CurrentCASSY.CASSYClassType); } }

        private readonly ObservableCollection<WELVAVEX.Communication.DeviceNode> deviceList = new ObservableCollection<DeviceNode>();

        public ChannelsCurvesViewModel CurveSettingsVM { get; set; }

        private string selectedMenu;

        /// <summary>
        /// Shares its backing field with SelectedMenu. Setting it raises only "CurvesMenu" and
        /// leaves SettingsVisible as it is.
        /// </summary>
        public string CurvesMenu
        {
            get
            {
                return selectedMenu;
            }
            set
            {
                if (value != selectedMenu)
                {
                    selectedMenu = value;
                    OnPropertyChanged("CurvesMenu");
                }
            }
        }

        public ThreadedDevice threadedDevice { get; set; }

        public ObservableCollection<DeviceNode> DeviceList
        {
            get
            {
                return deviceList;
            }
        }

        public ICommand DeviceTapped { get; private set; }

        public Grouping<string, CASSYQuantitiyNotifyer> InputA { get; private set; }
        public Grouping<string, CASSYQuantitiyNotifyer> InputAll { get; private set; }
        public Grouping<string, CASSYQuantitiyNotifyer> InputB { get; private set; }
        public CASSYIOsNotifyer Inputs
        {
            get
            {
                return inputs;
            }

            private set
            {
                if (inputs != value)
                {
                    inputs = value;
                    OnPropertyChanged("Inputs");
                }
            }
        }

        /// <summary>
        /// Anything other than Stopped counts as measuring, paused or waiting states included.
        /// </summary>
        public bool IsMeasuring { get { return Inputs.Cassyios.OscilloscopeStatus != OscilloscopeStates.Stopped; } }

        /// <summary>
        /// True as soon as any input has at least one selected quantity.
        /// </summary>
        public bool IsTEnabled
        {
            get { return Inputs.Cassyios.Any(x => x.SelectedQuantities.Count > 0); }
        }

        /// <summary>
        /// With a device open this is always true. Without one, it needs a selected quantity, like
        /// IsTEnabled.
        /// </summary>
        public bool IsTValid
        {
            get
            {
                if (OpenCassy == null)
                {
                    return Inputs.Cassyios.Any(x => x.SelectedQuantities.Count > 0);
                }

                return true;
            }
        }

        private bool showConnectingPopup;
        public bool ShowConnectingPopup
        {
            get
            {
                return showConnectingPopup;
            }

            private set
            {
                if (showConnectingPopup != value)
                {
                    showConnectingPopup = value;
                    OnPropertyChanged("ShowConnectingPopup");
                }
            }
        }

        private DeviceNode openCassy;
        /// <summary>
        /// Setting a different device raises OpenCassy and IsTValid. Setting null also ends the
        /// connecting popup.
        /// </summary>
        public DeviceNode OpenCassy
        {
            get
            {
                return openCassy;
            }
            set
            {
                if (openCassy != value)
                {
                    openCassy = value;
                    OnPropertyChanged("OpenCassy");
                    OnPropertyChanged("IsTValid");
                    if (openCassy == null)
                    {
                        ShowConnectingPopup = false;
                    }
                }
            }
        }

        private Document openDocument = null;
        /// <summary>
        /// Setting null also turns off SaveDescription, since there is then no description to save.
        /// </summary>
        public Document OpenDocument
        {
            get
            {
                return openDocument;
            }

            set
            {
                if (openDocument != value)
                {
                    openDocument = value;
                    OnPropertyChanged("OpenDocument");
                    OnPropertyChanged("OpenFileDescription");
                    if (openDocument == null)
                    {
                        SaveParameters.SaveDescription = false;
                    }
                }
            }
        }
        
        public bool OpenFileDescription { get { return (OpenDocument == null ? false : OpenDocument.HasDescription); } }

        public QuantitiesTupleList QuantitiesTuples { get; private set; }

        /// <summary>
        /// Choosing a menu, or null to close it, also hides the settings panel.
        /// </summary>
        public string SelectedMenu
        {
            get
            {
                return selectedMenu;
            }
            set
            {
                if (value != selectedMenu)
                {
                    selectedMenu = value;
                    SettingsVisible = false;
                    OnPropertyChanged("SelectedMenu");
                }
            }
        }

        private bool settingsVisible;

        public bool SettingsVisible
        {
            get
            {
                return settingsVisible;
            }
            set
            {
                if (value != settingsVisible)
                {
                    settingsVisible = value;
                    OnPropertyChanged("SettingsVisible");
                }
            }
        }

        public ICommand ToggleSettings { get; private set; }

        public ObservableCollection<CASSYQuantity> SelectedQuantities { get; private set; }

        public ShareParameters SaveParameters { get; private set; }

        public ShareParameters ShareParameters { get; private set; }

        public ICommand StartMeasuringCommand { get; private set; }

        public ICommand ShareCommand { get; private set; }

        public ICommand LoadCommand { get; private set; }

        public TimeParameters Timing { get; set; }

        private readonly ObservableCollection<Grouping<string, CASSYQuantitiyNotifyer>> valueList = new ObservableCollection<Grouping<string, CASSYQuantitiyNotifyer>>();

        /// <summary>
        /// In manual recording the number of time entries is shown. Otherwise a negative remaining
        /// time shows the elapsed time with "↦" while running, and no value at all in any other
        /// state. Else "⇥" follows the oscilloscope time when it is below 1, or the remaining
        /// time when it is not.
        /// </summary>
        public string TimeDisplay
        {
            get
            {
                if (Timing.MeasurementMode == MeasurementMode.SingleMeasurement)
                {
                    return " " + (new ChannelValue((double)Inputs.Cassyios.Times.Count, 0, TimeScale.None, Conversion.None)).ToString() + " ";
                }

                string valueString = string.Empty;
                string showSign1 = " ";
                string showSign2 = " ";
                string showUnit = " " + Channel.TimeScaleToUnit(Timing.MeasurementTimeScale);

                if (Inputs.Cassyios.OscilloscopeRemainingTime < 0)
                {
                    if (Inputs.Cassyios.OscilloscopeStatus == OscilloscopeStates.Run)
                    {
                        showSign1 = "↦";
                        valueString = (new ChannelValue(Inputs.Cassyios.OscilloscopeElapsedTime, 1, Timing.MeasurementTimeScale, Conversion.None)).ToString();
                    }
                    else
                    {
                        showUnit = string.Empty;
                    }
                }
                else
                {
                    showSign2 = "⇥";
                    if (Inputs.Cassyios.OscilloscopeTime < 1)
                    {
                        valueString = (new ChannelValue(Inputs.Cassyios.OscilloscopeTime, 1, Timing.MeasurementTimeScale, Conversion.None)).ToString(false, true);
                    }
                    else
                    {
                        valueString = (new ChannelValue(Inputs.Cassyios.OscilloscopeRemainingTime, 1, Timing.MeasurementTimeScale, Conversion.None)).ToString();
                    }
                }

                return showSign1 + valueString + showUnit + showSign2;
            }
        }

        public ObservableCollection<Grouping<string, CASSYQuantitiyNotifyer>> ValueList
        {
            get
            {
                return valueList;
            }
        }

        private bool disconnectRunning;
        /// <summary>
        /// Closes the open device, if there is one, and opens value when it is a different device.
        /// Passing null only closes, and passing the open device closes it without reopening. The
        /// connecting popup stays on between the close and the open.
        /// </summary>
        private async Task SetSelectedCassyAsync(DeviceNode value, int openTimeout_ms = 5000)
        {
            DeviceNode openDevice = OpenCassy;
            DeviceNode newDevice = null;
            // Example: open A, tap B → close A, open B. Open A, tap A → close A only. Nothing
            // open, tap A → open A.
            bool connectNewCassy = (value != null && (openDevice == null || (openDevice.Id != value.Id)));

            if (openDevice != null)
            {
                // While the flag is set, Instance_DeviceError ignores errors, so closing does not
                // trigger a second close with an error message. Exceptions from closing are
                // swallowed.
                disconnectRunning = true;
                try
                {
                    OpenCassy = null;
                    ShowConnectingPopup = connectNewCassy;
                    Worker.Cancel();

                    // The rest of this method continues on the calling context, so OpenCassy and
                    // ShowConnectingPopup raise PropertyChanged there.
                    await DeviceManager.Instance.CloseAsync(openDevice);
                }
                catch (Exception)
                {
                }
                disconnectRunning = false;
            }

            if (connectNewCassy)
            {
                ShowConnectingPopup = true;

                // Opening waits, polling every 100 ms, until the worker cancelled above has
                // stopped.
                while (Worker.Running)
                {
                    await Task.Delay(100);
                }

                try
                {
                    await DeviceManager.Instance.OpenAsync(value, openTimeout_ms);
                    newDevice = value;
                }
                catch (Exception)
                {
                    Message.Add(Message.Create(Languages.CommunicationErrorMessage, Languages.Error, null));
                    newDevice = null;
                    ShowConnectingPopup = false;
                }

                // OpenCassy stays null after a failed open, and its setter has already hidden the
                // popup.
                OpenCassy = newDevice;
            }
        }

        public Command ReceiveUpdate { get; set; }

        #region UI

        /// <summary>
        /// Collection events can come from other threads, so the group updates run on the main
        /// thread. Reset rebuilds all three groups from the current inputs, while Add and Remove
        /// handle only the changed inputs. Replace is ignored.
        /// </summary>
        private void Inputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Reset:
                        InputA.Clear();
                        InputB.Clear();
                        InputAll.Clear();

                        AddCASSYIO(Inputs.Cassyios);
                        break;

                    case NotifyCollectionChangedAction.Add:
                        AddCASSYIO(e.NewItems);
                        break;

                    case NotifyCollectionChangedAction.Replace:
                        break;

                    case NotifyCollectionChangedAction.Remove:
                        foreach (CASSYIO cassyIO in e.OldItems)
                        {
                            RemoveCASSYIO(cassyIO);
                        }
                        break;

                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Removes the quantity wrappers of an input from all three groups and from
        /// SelectedQuantities, and unsubscribes from its quantities so that later selection changes
        /// no longer reach the groups.
        /// </summary>
        private void RemoveCASSYIO(CASSYIO cassyio)
        {
            // The input is locked while its quantities are enumerated, and AddCASSYIO does the
            // same.
            lock (cassyio)
            {
                foreach (CASSYQuantity quantity in cassyio)
                {
                    RemoveQuantityFromInput(InputA, quantity);
                    RemoveQuantityFromInput(InputB, quantity);
                    RemoveQuantityFromInput(InputAll, quantity);

                    SelectedQuantities.Remove(quantity);

                    quantity.SelectedChanged -= quantity_SelectedChanged;
                }
            }
        }

        /// <summary>
        /// Subscribes to every quantity of the added inputs and replays the handler for quantities
        /// that are already selected, so that the groups match the current selection.
        /// </summary>
        private void AddCASSYIO(System.Collections.IList list)
        {
            foreach (CASSYIO cassyio in list)
            {
                lock (cassyio)
                {
                    foreach (CASSYQuantity quantity in cassyio)
                    {
                        quantity.SelectedChanged += quantity_SelectedChanged;
                        if (quantity.Selected)
                        {
                            quantity_SelectedChanged(quantity, EventArgs.Empty);
                        }
                    }
                }
            }


            // If inputs exist but nothing is selected, the first visible quantity of the first
            // input that has one is selected. This is skipped while loading a document, so the
            // file's own selection is kept.
            try
            {
                if (!loadingXml && Inputs.Cassyios.Count > 0)
                {
                    if (Inputs.Cassyios.All(c => c.All(q => !q.Selected)))
                    {
                        // When no quantity is visible, First throws InvalidOperationException,
                        // which the catch below turns into "select nothing".
                        Inputs.First(x => x.Any(y => y.Visible)).First(x => x.Visible).Selected = true;
                    }
                }
            }
            catch (InvalidOperationException)
            { 
            }
        }

        /// <summary>
        /// Keeps the display groups in step with one quantity's selection. A selected, visible
        /// quantity gets a wrapper in its socket group and a separate one in InputAll. Deselecting
        /// removes both. A selected but invisible quantity is not shown at all.
        /// </summary>
        private void quantity_SelectedChanged(object sender, EventArgs e)
        {
            CASSYQuantity quantity = (CASSYQuantity)sender;
            Grouping<string, CASSYQuantitiyNotifyer> group;
            // Even AB are the A side (0, and 6 for its alternative socket), odd ones the B side.
            if (quantity.Input.AB % 2 == 0)
            {
                group = InputA;
            }
            else
            {
                group = InputB;
            }

            if (quantity.Selected)
            {
                if (quantity.Visible)
                {
                    group.Add(new CASSYQuantitiyNotifyer(quantity));
                    InputAll.Add(new CASSYQuantitiyNotifyer(quantity));
                    UpdateThresholdQuantities();
                }
            }
            else
            {
                RemoveQuantityFromInput(group, quantity);
                RemoveQuantityFromInput(InputAll, quantity);
                UpdateThresholdQuantities();
            }

            OnPropertyChanged("IsTEnabled");
            OnPropertyChanged("IsTValid");
        }

        /// <summary>
        /// Called after each change to InputAll, so that threshold quantities always offer the
        /// currently shown input quantities as triggers.
        /// </summary>
        private void UpdateThresholdQuantities()
        {
            // Every threshold quantity in AB gets the same list of visible input
            // quantities as trigger candidates. With no threshold quantity shown, nothing is
            // updated.
            IThresholds[] iTQs = InputAll.Select(qn => qn.Quantity as IThresholds).Where(q => q != null).ToArray();

            if (iTQs.Any())
            {
                List<CASSYQuantity> triggerQuantities = new List<CASSYQuantity>();
                foreach (var qn in InputAll)
                {
                    var q = qn.Quantity;
                    // Only input quantities qualify as triggers, so a threshold quantity can list
                    // itself only if it is also an input.
                    if (q != null && q.Visible && q.QuantityType == QuantityType.Input)
                    {
                        triggerQuantities.Add(q);
                    }
                }

                foreach (var iTQ in iTQs)
                {
                    iTQ.TriggerQuantities = triggerQuantities.ToArray();
                }
            }
        }
        #endregion UI

        /// <summary>
        /// CANNOT_OPEN errors, and errors during a running disconnect, are ignored here. Any other
        /// communication error shows a message and closes the device.
        /// </summary>
        private async void Instance_DeviceError(object sender, WELVAVEX.Communication.CommunicationException e)
        {
            if (e.Error != WELVAVEX.Communication.CommunicationError.CANNOT_OPEN && !disconnectRunning)
            {
                Message.Add(Message.Create(Languages.CommunicationErrorMessage, Languages.Error, null));
                await SetSelectedCassyAsync(null);
            }
        }

        /// <summary>
        /// While a device is open, the connecting popup mirrors the timeout state: shown while the
        /// device times out, hidden when it answers again.
        /// </summary>
        private void Instance_DeviceTimeoutStatusChanged(object sender, bool timeoutStatus)
        {
            if (OpenCassy != null)
            {
                ShowConnectingPopup = timeoutStatus;
            }
        }

        /// <summary>
        /// Without an argument the caller's member name is used. The handler is copied to a local
        /// first, so an unsubscribe between the check and the call cannot make it null.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;

            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Finds the wrapper of the quantity in one group and removes it. Each wrapper holds only a
        /// reference to the quantity, so they are matched by that reference.
        /// </summary>
        private void RemoveQuantityFromInput(Grouping<string, CASSYQuantitiyNotifyer> input, CASSYQuantity quantity)
        {
            CASSYQuantitiyNotifyer qn = null;
            // If more than one wrapper matches, the last one is removed, one per call.
            foreach (var v in input)
            {
                if (v.Quantity == quantity)
                {
                    qn = v;
                }
            }
            input.Remove(qn);
        }

        /// <summary>
        /// Closes menus and settings, then hands the start or stop to Worker. Without an open
        /// device it opens the device menu instead.
        /// </summary>
        private void StartMeasuring()
        {
            SelectedMenu = null;
            SettingsVisible = false;

            if (OpenCassy != null)
            {
                Worker.StartStop();
                OnPropertyChanged("IsMeasuring");
            }
            else
            {
                MessagingCenter.Send("Devices", "toggle menu");
            }
        }

        /// <summary>
        /// Keeps the device list sorted by name with String.Compare, and only network devices are
        /// listed.
        /// </summary>
        private void AddToDeviceList(WELVAVEX.Communication.DeviceNode n)
        {
            if (!n.IsNetworkDev)
            {
                return;
            }

            // Example: [Alpha, Gamma] plus Beta gives [Alpha, Beta, Gamma]. A name equal to one
            // already listed goes after it, because only a strictly smaller compare inserts.
            for (int i = 0; i < deviceList.Count; i++)
            {
                if (String.Compare(n.Name, deviceList[i].Name) < 0)
                {
                    deviceList.Insert(i, n);
                    return;
                }
            }
            deviceList.Add(n);
        }

        #region Load and save
        /// <summary>
        /// The version is the first line parsed as an integer, or -1 if that line is missing or not
        /// a number. Disposing the reader also closes the passed stream.
        /// </summary>
        private static int ReadVersionFromStream(Stream stream)
        {
            int version = -1;
            using (StreamReader reader = new StreamReader(stream))
            {
                if (Int32.TryParse(reader.ReadLine(), out version))
                {
                    return version;
                }
            }
            return -1;
        }

        /// <summary>
        /// Loads a set of experiments with files (images,old-gsl-experiments,...)
        /// </summary>
        /// <returns></returns>
        public static async Task<int> LoadPackedFiles(Stream zipStream, bool officialExamples = false)
        {
            // Counts the entries copied into storage and is returned as the result. The result is
            // -1 when an official package is not newer than the installed one.
            int nFiles = 0;

            // load zip from storage (e.g library)
            using (var archive = new ZipArchive(zipStream))
            {
                int newVersion = 0;
                // The stored version is compared only for official example packages. A user zip
                // skips the check and is always unpacked.
                int oldVersion = Settings.Current.PackedFilesVersion;
                if (officialExamples)
                {
                    ZipArchiveEntry versionEntry = archive.GetEntry("version.txt");
                    if (versionEntry != null)
                    {
                        using (Stream versionStream = versionEntry.Open())
                        {
                            newVersion = ReadVersionFromStream(versionStream);
                        }
                    }
                }

                // Example: stored 7, version.txt says 8 → import. Stored 8, version.txt says 8 →
                // -1. A missing version.txt leaves newVersion at 0, which is newer only than a
                // negative stored value.
                if (!officialExamples || newVersion > oldVersion)
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Only labm documents and FolderName.xml files are copied. Entries with
                        // absolute, drive or ".." paths are skipped, and other files in the zip
                        // are ignored.
                        if ((entry.FullName.EndsWith(".labm") || entry.FullName.EndsWith("FolderName.xml")) && IsRelativeEntryPath(entry.FullName))
                        {
                            using (Stream stream = entry.Open())
                            {
                                // The entry's path inside the zip becomes its name in default
                                // storage, so folders in the zip carry over.
                                MobileLabFile file = DependencyService.Get<IFileCreator>().CreateFile(entry.FullName, FileCreator.DefaultStorageOption);

                                using (Stream writeStream = await file.GetWriteStream())
                                {
                                    // When no write stream can be opened, the import stops and
                                    // returns the count so far. The package version is then not
                                    // stored, so an official package is tried again later.
                                    if (writeStream == null)
                                    {
                                        return nFiles;
                                    }

                                    // copy file to local stream
                                    stream.CopyTo(writeStream);
                                    await file.Write();
                                }
                                nFiles++;
                            }
                        }
                    }

                    // Cleanup runs before the new version is stored, so DeleteDeprecatedFiles
                    // still sees the old version.
                    if (officialExamples)
                    {
                        await DeleteDeprecatedFiles();
                        Settings.Current.PackedFilesVersion = newVersion;
                    }
                }
                else
                {
                    // zip not loaded / no new files
                    return -1;
                }
            }

            return nFiles;
        }

        /// <summary>
        /// Allows only entry names that stay below the target folder. Empty names, a leading "/" or
        /// "\", any ":" and any ".." segment are rejected. Example: "Mechanik/a.labm" passes, while
        /// "../a.labm" and "C:/a.labm" fail.
        /// </summary>
        private static bool IsRelativeEntryPath(string name)
        {
            if (string.IsNullOrEmpty(name) || name[0] == '/' || name[0] == '\\' || name.Contains(":"))
            {
                return false;
            }

            return name.Split('/', '\\').All(segment => segment != "..");
        }

        /// <summary>
        /// Runs only when the stored package version is 7 or lower and returns whether it did. It
        /// deletes the first stored "version.txt" and the listed example files, but only those in
        /// the folders Akustik, Elektrik and Mechanik, so user files with the same names elsewhere
        /// are kept.
        /// </summary>
        private static async Task<bool> DeleteDeprecatedFiles()
        {
            if (Settings.Current.PackedFilesVersion <= 7)
            {
                // cleanup for version 8: delete deprecated files
                var folders = await DependencyService.Get<IFileCreator>().GetFiles(FileCreator.DefaultStorageOption, "version.txt", false, null);
                if (folders.Count > 0)
                {
                    await ((MobileLabFile)folders[0]).Delete();
                }

                // Each name is searched across the default storage, and the folder check below
                // decides which matches are deleted.
                string[] filenamesPossiblyInDeprecatedFolder = new[]
                {
                    "PS1851.labm", "PS1852.labm",
                    "PS3 Capacitor1.labm", "PS3 Capacitor2.labm",
                    "PS3 OscCircuit.labm", "PS1711.labm", "PS1721.labm", "PS1722.labm", "PS1723.labm", "PS1724.labm"
                };

                foreach (string filenameToDelete in filenamesPossiblyInDeprecatedFolder)
                {
                    var files = await DependencyService.Get<IFileCreator>().GetFiles(FileCreator.DefaultStorageOption, filenameToDelete, false, null);
                    foreach (MobileLabFile file in files)
                    {
                        // only delete deprecated files 
                        if (file.DirectoryName == "Akustik" || file.DirectoryName == "Elektrik" || file.DirectoryName == "Mechanik")
                        {
                            await file.Delete();
                        }
                    }
                }
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Runs a WebDAV round trip. It lists the root at depth 1, picks the folder whose Href ends
        /// in "/Test/" and downloads it, then downloads its first plain file. Finally it uploads a
        /// two-byte text under a random name and creates a folder with a random name there.
        /// </summary>
        public static async Task WebDavTest()
        {
            NetworkCredential credentials = new NetworkCredential
            {
                UserName = "webdav.user@mail.example",
                Password = "<password>"
            };

            WebDAVClient.Client client = new WebDAVClient.Client(credentials);
            client.Server = "https://webdav.4shared.com";
            client.BasePath = "/";

            // list files and folders at root path
            var items = await client.List("/", 1);

            Item folder = items.FirstOrDefault(f => f.Href.EndsWith("/Test/"));

            // Download file without checking date create
            await client.GetFile(folder.Href);

            // The listing of the test folder is searched for the first entry that is not a
            // collection, meaning a file rather than a subfolder.
            Item file = (await client.List(folder.Href, 1)).FirstOrDefault(f => !f.IsCollection);

            await client.Download(file.Href, -1);


            // Random names keep each run from reusing earlier upload or folder names.
            string fileName = System.IO.Path.GetRandomFileName();
            MemoryStream streamToUpload = new MemoryStream(Encoding.UTF8.GetBytes(@"xy"));

            await client.Upload(folder.Href, streamToUpload, fileName);



            // Create folder with a random name in the test folder
            string dirName = System.IO.Path.GetRandomFileName();
            await client.CreateDir(folder.Href, dirName);
        }
    }
}
