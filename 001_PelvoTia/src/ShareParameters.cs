/*
 * Holds the settings for one share operation as a bindable object. Each setter stores a new value
 * only when it differs, then raises PropertyChanged with the property's name so bound views
 * refresh. FileType and FileTypeIndex are two views of one field. The constructor takes the
 * default storage location from the IFileCreator dependency service when one is registered.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PelvoTia
{
    public class ShareParameters : INotifyPropertyChanged
    {
        public ShareParameters()
        {
            // DependencyService.Get returns null when no implementation is registered. The member
            // access that follows then throws NullReferenceException, which is swallowed, so
            // storageOption keeps its Internal initial value.
            try
            {
                var so = DependencyService.Get<IFileCreator>();
                var ds = so.StorageOptions;
                storageOption = DependencyService.Get<IFileCreator>().DefaultStorageOption;
            }
            catch (NullReferenceException)
            {
            }
            Increment = null;
        }

        private string fileName = string.Empty;
        private ShareFileType fileType;
        private bool saveToFile;
        private StorageOptions storageOption = StorageOptions.Internal;
        private bool saveDescription;
        private bool? success = null;
        private MobileLabFile file;
        public event PropertyChangedEventHandler PropertyChanged;

        public Task IsSharing { get; set; }

        public Action<double> Increment { get; set; }

        public string FileName
        {
            get { return fileName; }
            set
            {
                if (value != fileName)
                {
                    fileName = value;
                    OnPropertyChanged();
                }
            }
        }

        public MobileLabFile File
        {
            get { return file; }
            set
            {
                if (value != file)
                {
                    file = value;
                    OnPropertyChanged();
                }
            }
        }

        public ShareFileType FileType
        {
            get { return fileType; }
            set
            {
                if (value != fileType)
                {
                    fileType = value;
                    OnPropertyChanged();
                    // FileTypeIndex has no field of its own and is computed from fileType. It is
                    // notified by name here, because otherwise its binding would keep showing the
                    // old position.
                    OnPropertyChanged("FileTypeIndex");
                }
            }
        }

        /// <summary>
        /// File types in the order the share settings list them; png comes last because only some
        /// views provide it.
        /// </summary>
        public static readonly ShareFileType[] FileTypeOrder = { ShareFileType.labm, ShareFileType.txt, ShareFileType.csv, ShareFileType.png };

        /// <summary>
        /// Position of FileType in FileTypeOrder, -1 for none; other values are ignored.
        /// </summary>
        public int FileTypeIndex
        {
            // For example, csv gives 2. Both none and combined flags such as labm|txt are absent
            // from the array, so they give -1.
            get { return Array.IndexOf(FileTypeOrder, fileType); }
            set
            {
                // Values such as -1 or 4 leave FileType unchanged. A picker reporting no selection
                // therefore does not reset the type.
                if (value >= 0 && value < FileTypeOrder.Length)
                    FileType = FileTypeOrder[value];
            }
        }

        public bool SaveToFile
        {
            get { return saveToFile; }
            set {
                if (value != saveToFile)
                {
                    saveToFile = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool SaveDescription
        {
            get { return saveDescription; }
            set
            {
                if (value != saveDescription)
                {
                    saveDescription = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool? Success
        {
            get { return success; }
            set
            {
                // With nullable bools, null to false counts as a change, so all three states
                // notify.
                if (value != success)
                {
                    success = value;
                    OnPropertyChanged();
                }
            }
        }

        public StorageOptions StorageOption
        {
            get { return storageOption; }
            set
            {
                if (value != storageOption)
                {
                    storageOption = value;
                    OnPropertyChanged();
                }
            }
        }

        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The handler is copied to a local before the null check. A subscriber removed between
            // the check and the call then cannot leave a null delegate to invoke.
            var changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Each member is a distinct power of two, so values can be combined bitwise. Their numeric
        /// order differs from FileTypeOrder, where csv (8) precedes png (4).
        /// </summary>
        [Flags]
        public enum ShareFileType
        {
            none = 0,
            labm = 1,
            txt = 2,
            png = 4,
            csv = 8,
        }

        public void SetAutoFileName()
        {
            // Uses local time at one-second resolution; 14:05:09 yields 140509 after the dash. Two
            // calls within the same second produce the same name, and FileName then raises no
            // change.
            FileName = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        }
	}
}
