using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;


namespace PelvoTia.Droid
{
    /// <summary>
    /// Files in the app's folders on the phone, one folder a storage option (see MobileLabFileNative.Folder).
    /// </summary>
    public class FileCreator : IFileCreator
    {
        public StorageOptions StorageOptions => StorageOptions.ExternalPublic | StorageOptions.External | StorageOptions.Internal | StorageOptions.Temp;

        /// <summary>
        /// The public folder, which the Settings enable first on Android.
        /// </summary>
        public StorageOptions DefaultStorageOption => StorageOptions.ExternalPublic;

        public MobileLabFile CreateFile(string fileName, StorageOptions storage)
        {
            return new MobileLabFileNative(fileName, storage);
        }

        /// <summary>
        /// The files whose name ends with filter, in the storage's folder and below, with paths relative to it.
        /// Grouped, every folder with entries is a group named by its relative path ("" for the top).
        /// </summary>
        public Task<IList> GetFiles(StorageOptions storage, string filter, bool group, Action<double> increment = null)
        {
            return Task.Run<IList>(() =>
            {
                string root = MobileLabFileNative.Folder(storage);
                var folders = new[] { root }.Concat(Directory.GetDirectories(root, "*", SearchOption.AllDirectories).OrderBy(d => d, StringComparer.Ordinal)).ToList();
                var list = new List<object>();
                foreach (string folder in folders)
                {
                    increment?.Invoke(1.0 / folders.Count);
                    var files = Directory.GetFiles(folder).Where(f => f.EndsWith(filter)).OrderBy(f => f, StringComparer.Ordinal)
                        .Select(f => new MobileLabFileNative(Path.GetRelativePath(root, f), storage)).ToList();
                    if (group && Directory.EnumerateFileSystemEntries(folder).Any())
                    {
                        var fileGroup = new FileGroup<MobileLabFileNative> { FolderName = folder == root ? string.Empty : Path.GetRelativePath(root, folder) };
                        files.ForEach(fileGroup.Add);
                        list.Add(fileGroup);
                    }
                    else if (!group)
                    {
                        list.AddRange(files);
                    }
                }
                return list;
            });
        }

        public char Separator(StorageOptions storage)
        {
            return '/';
        }
    }

    /// <summary>
    /// A file on the phone: in a storage's folder, or one opened with the app (from its URI).
    /// </summary>
    public class MobileLabFileNative : MobileLabFile
    {
        private readonly string path;

        public MobileLabFileNative(string fileName, StorageOptions storage)
        {
            Storage = storage;
            FilePath = fileName;
            path = Path.Combine(Folder(storage), FilePath.TrimStart('/'));
        }

        public MobileLabFileNative(Android.Net.Uri uri)
        {
            Storage = StorageOptions.ExternalPublic;
            FilePath = uri.Path;
            path = uri.Path;
        }

        public Android.Net.Uri Uri => Android.Net.Uri.FromFile(new Java.IO.File(path));

        /// <summary>
        /// The app's folder of a storage option: its internal files, its own folder on the external storage,
        /// the PelvoTia folder on the external storage that other apps see, or its cache for temporary files.
        /// </summary>
        internal static string Folder(StorageOptions storage)
        {
            var context = Application.Context;
            string folder;
            switch (storage)
            {
                case StorageOptions.Internal:
                    folder = context.FilesDir.AbsolutePath;
                    break;
                case StorageOptions.External:
                    folder = context.GetExternalFilesDir(null).AbsolutePath;
                    break;
                case StorageOptions.ExternalPublic:
                    folder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "PelvoTia");
                    break;
                case StorageOptions.Temp:
                    folder = context.CacheDir.AbsolutePath;
                    break;
                default:
                    throw new NotSupportedException(storage.ToString());
            }
            Directory.CreateDirectory(folder);
            return folder;
        }

        public override Task<bool> Delete()
        {
            bool existed = File.Exists(path);
            File.Delete(path);
            return Task.FromResult(existed);
        }

        /// <summary>
        /// Null if the file does not exist; with a length, only the file's first length bytes.
        /// </summary>
        public override Task<Stream> GetReadStream(int length = -1)
        {
            if (!File.Exists(path))
                return Task.FromResult<Stream>(null);
            if (length < 0)
                return Task.FromResult<Stream>(File.OpenRead(path));
            using (Stream stream = File.OpenRead(path))
            {
                var buffer = new byte[length];
                int read = 0, n;
                while (read < length && (n = stream.Read(buffer, read, length - read)) > 0)
                    read += n;
                return Task.FromResult<Stream>(new MemoryStream(buffer, 0, read));
            }
        }

        public override Task<Stream> GetWriteStream()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return Task.FromResult<Stream>(File.Create(path));
        }
    }
}
