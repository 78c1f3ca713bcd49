/*
 * Keeps the app's settings in the Plugin.Settings store behind one lazily created instance that
 * Current returns. Each property reads its key with a fallback default and writes straight back,
 * so nothing is cached in this class. Only EnabledStorage raises PropertyChanged, and it also
 * raises it for WebDavEnabled, which is read from one of its flag bits. The constructor seeds
 * EnabledStorage and Storage the first time, when their keys are missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelvoTia
{
    public class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first read of Current and reused after that.
        /// </summary>
        static Settings settings;

        static readonly string WebDavUserNameDefault = string.Empty;
        static readonly string WebDavPasswordDefault = string.Empty;
        static readonly string WebDavBasePathDefault = "/";
        static readonly string WebDavServerDefault = string.Empty;
        static readonly int EnabledStorageDefault = 0;
        static readonly int StorageDefault = 0;
        /// <summary>
        /// PackedFilesVersion reads -1 until some value has been stored under its key.
        /// </summary>
        static readonly int PackedFilesVersionDefault = -1;
        const string WebDavEnabledKey = "WebDavEnabledKey";
        const string WebDavUserNameKey = "WebDavUserNameKey";
        const string WebDavPasswordKey = "WebDavPasswordKey";
        const string WebDavBasePathKey = "WebDavBasePathKey";
        const string WebDavServerKey = "WebDavServerKey";
        const string EnabledStorageKey = "EnabledStorageKey";
        const string StorageKey = "StorageKey";
        const string PackedFilesVersionKey = "PackedFilesVersion";

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Seeds only keys missing from the store, so values saved earlier survive restarts.
        /// Android starts with ExternalPublic, other platforms with Internal. The EnabledStorage
        /// setter writes only if the value differs from what the getter returns, which is 0 while
        /// the key is missing.
        /// </summary>
        Settings()
        {
            if (!AppSettings.Contains(EnabledStorageKey))
            {
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                    EnabledStorage = StorageOptions.ExternalPublic;
                else
                    EnabledStorage = StorageOptions.Internal;
            }
            if (!AppSettings.Contains(StorageKey))
                Storage = FileCreator.DefaultStorageOption;
        }
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Each access goes to CrossSettings.Current.
        /// </summary>
        static ISettings AppSettings { get { return CrossSettings.Current; } }

        public static Settings Current
        {
            get
            {
                return settings ?? (settings = new Settings());
            }
        }

        /// <summary>
        /// Has no key of its own; it reads and writes the WebDav bit of EnabledStorage, so that
        /// setter raises its change notification.
        /// </summary>
        public bool WebDavEnabled
        {
            get
            {
                return EnabledStorage.HasFlag(StorageOptions.WebDav);
            }
            set
            {
                // Only the WebDav bit is set or cleared and the other flags are kept, so
                // Internal|WebDav set to false becomes Internal.
                if (value != WebDavEnabled)
                {
                    if (value)
                        EnabledStorage |= StorageOptions.WebDav;
                    else
                        EnabledStorage &= ~StorageOptions.WebDav;
                }
            }
        }

        /// <summary>
        /// These four string settings are plain pass-throughs, with no change check or
        /// notification.
        /// </summary>
        public string WebDavUserName
        {
            get { return AppSettings.GetValueOrDefault(WebDavUserNameKey, WebDavUserNameDefault); }
            set { AppSettings.AddOrUpdateValue(WebDavUserNameKey, value); }
        }

        public string WebDavPassword
        {
            get { return AppSettings.GetValueOrDefault(WebDavPasswordKey, WebDavPasswordDefault); }
            set { AppSettings.AddOrUpdateValue(WebDavPasswordKey, value); }
        }

        public string WebDavBasePath
        {
            get { return AppSettings.GetValueOrDefault(WebDavBasePathKey, WebDavBasePathDefault); }
            set { AppSettings.AddOrUpdateValue(WebDavBasePathKey, value); }
        }
        public string WebDavServer
        {
            get { return AppSettings.GetValueOrDefault(WebDavServerKey, WebDavServerDefault); }
            set { AppSettings.AddOrUpdateValue(WebDavServerKey, value); }
        }
        public StorageOptions EnabledStorage
        {
            // The enum is stored as its integer value and cast back, and a missing key gives 0.
            get { return (StorageOptions)AppSettings.GetValueOrDefault(EnabledStorageKey, EnabledStorageDefault); }
            set
            {
                // Writes and notifies only on a real change. The first call raises EnabledStorage
                // through CallerMemberName, and the second covers the derived WebDavEnabled.
                if (value != EnabledStorage)
                {
                    AppSettings.AddOrUpdateValue(EnabledStorageKey, (int)value);
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(WebDavEnabled));
                }
            }
        }

        public StorageOptions Storage
        {
            get { return (StorageOptions)AppSettings.GetValueOrDefault(StorageKey, StorageDefault); }
            set
            {
                // Unlike EnabledStorage, this is written every time and raises no notification.
                AppSettings.AddOrUpdateValue(StorageKey, (int)value);
            }
        }

        public int PackedFilesVersion
        {
            get { return AppSettings.GetValueOrDefault(PackedFilesVersionKey, PackedFilesVersionDefault); }
            set { AppSettings.AddOrUpdateValue(PackedFilesVersionKey, value); }
        }
    }

}
