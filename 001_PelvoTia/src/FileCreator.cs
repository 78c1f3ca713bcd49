/*
 * Routes file creation, listing and path separators either to the platform implementation from
 * Xamarin.Forms DependencyService or, for WebDav storage, to shared code that talks to a WebDAV
 * server through WebDAVClient. MobileLabFile keeps a normalized '/'-separated path and converts it
 * to the storage's separator on output. MobileLabFileWebDav buffers a write in memory, creates
 * missing server folders on Write and uploads, and throttles downloads through one shared
 * semaphore. WebDavImplementation walks the server tree recursively into a flat or per-folder
 * grouped list, reports progress through a callback, and turns WebDAV failures into user messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// A folder's files when listing in grouped mode; FolderName holds the '/'-joined directory the
    /// files were listed from, empty for the root.
    /// </summary>
    public class FileGroup<T> : System.Collections.ObjectModel.ObservableCollection<T>, IFileGroup
    {
        public string FolderName { get; set; }
    }

    public static class FileCreator
    {
        /// <summary>
        /// Platform implementation, resolved once in the static constructor and used for every
        /// storage kind that the shared code does not handle itself.
        /// </summary>
        static IFileCreator IFileCreator;
        /// <summary>
        /// The set of storage kinds handled in shared code; fixed to WebDav, so only
        /// StorageOptions.WebDav reaches the WebDAV branches below.
        /// </summary>
        static readonly StorageOptions globalStorageOption;

        static FileCreator()
        {
            globalStorageOption = StorageOptions.WebDav;
            IFileCreator = DependencyService.Get<IFileCreator>();
        }

        public static StorageOptions StorageOptions { get { return IFileCreator.StorageOptions; } }
        public static StorageOptions DefaultStorageOption { get { return IFileCreator.DefaultStorageOption; } }


        /// <summary>
        /// Other non-None values inside the WebDav flag throw InvalidOperationException. The WebDav
        /// file gets only a path; its Href stays null until Write uploads it.
        /// </summary>
        public static MobileLabFile CreateFile(string fileName, StorageOptions storage)
        {
            if(!globalStorageOption.HasFlag(storage) || storage == StorageOptions.None)
            {
                return IFileCreator.CreateFile(fileName, storage);
            }
            else
            {
                if (storage == StorageOptions.WebDav)
                {
                    return new MobileLabFileWebDav() { FilePath = fileName };
                }
                throw new InvalidOperationException();
            }
        }
        
        /// <summary>
        /// Returns a list of MobileLabFile items, or of FileGroup lists when group is true;
        /// increment receives fractional progress steps.
        /// </summary>
        public static Task<IList> GetFiles(StorageOptions storage, string filter, bool group, Action<double> increment = null)
        {
            if (!globalStorageOption.HasFlag(storage) || storage == StorageOptions.None)
            {
                return IFileCreator.GetFiles(storage, filter, group, increment);
            }
            else
            {
                if (storage == StorageOptions.WebDav)
                {
                    return WebDavImplementation.GetFiles(filter, group, increment);
                }
                throw new InvalidOperationException();
            }
        }

        public static char Separator(StorageOptions storage)
        {
            // None (local storage) is always passed to the platform, even though its empty bits
            // fall inside the WebDav flag.
            if (!globalStorageOption.HasFlag(storage) || storage == StorageOptions.None)
            {
                return IFileCreator.Separator(storage);
            }
            else
            {
                if (storage == StorageOptions.WebDav)
                {
                    return '/';
                }
                throw new InvalidOperationException();
            }
        }
    }

    public abstract class MobileLabFile
    {
        /// <summary>
        /// Starts empty rather than null so FileName and DirectoryName can run before a path is
        /// assigned.
        /// </summary>
        string path = string.Empty;
        public string FilePath
        {
            get
            {
                return path;
            }
            set
            {
                path = Normalize(value);
            }
        }
        /// <summary>
        /// Both names are derived from the normalized path and converted to this file's storage
        /// separator, so they change form with Storage.
        /// </summary>
        public string FileName
        {
            get
            {
                return Platform(Path.GetFileName(path));
            }
        }
        public string DirectoryName
        {
            get
            {
                return Platform(Path.GetDirectoryName(path));
            }
        }
        public char Separator
        {
            get
            {
                return FileCreator.Separator(Storage);
            }
        }

        /// <summary>
        /// Lets callers tell network-backed files, which may be slow to read, from local ones.
        /// </summary>
        public virtual bool IsSlowRessource { get { return false; } }
        public virtual StorageOptions Storage { get; set; }

        public virtual void ForceRead()
        {
        }

        public abstract Task<bool> Delete();
        public abstract Task<Stream> GetReadStream(int length = -1);
        public abstract Task<Stream> GetWriteStream();
        public virtual Task<bool> Write(Action<double> increment = null)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Turns backslashes into slashes and collapses runs, e.g. "a\\b//c" becomes "a/b/c".
        /// </summary>
        public static string Normalize(string path)
        {
            string s1 = path.Replace('\\', '/');
            System.Text.RegularExpressions.Regex r1 = new System.Text.RegularExpressions.Regex("/+");
            s1 = r1.Replace(s1, "/");
            return s1;
        }

        protected string Platform(string path)
        {
            return Platform(path, Separator);
        }

        /// <summary>
        /// Maps both slash kinds to separator and collapses repeats; with '/' the input "x\\\\y/z"
        /// becomes "x/y/z".
        /// </summary>
        protected static string Platform(string path, char separator)
        {
            string s1 = path.Replace('\\', separator);
            s1 = s1.Replace('/', separator);
            System.Text.RegularExpressions.Regex r1 = new System.Text.RegularExpressions.Regex(separator + "+");
            s1 = r1.Replace(s1, separator.ToString());
            return s1;
        }

        /// <summary>
        /// Builds a display name by replacing each path segment with its translation from a
        /// FolderName.xml file stored in that folder, keeping the untranslated segment when none is
        /// found or it cannot be read.
        /// </summary>
        public async static Task<string> LocalizedDirectoryName(string directoryPath, StorageOptions storage)
        {
            bool hasSeparator = false;
            // A trailing separator is removed for the split and re-added at the end, so "A/B/"
            // comes back as "<A'>/<B'>/".
            if (directoryPath.EndsWith(FileCreator.Separator(storage).ToString()))
            {
                hasSeparator = true;
                directoryPath = directoryPath.TrimEnd(FileCreator.Separator(storage));
            }
            string finalDirectoryName = string.Empty;
            if(directoryPath != String.Empty)
            { 
                // One listing fetches every FolderName.xml in the storage; each segment is then
                // matched against it in memory.
                IList translationFiles = await FileCreator.GetFiles(storage, "FolderName.xml", false); 
                string[] folders = directoryPath.Split(FileCreator.Separator(storage));
                for(int i = 0; i < folders.Length; i++)
                {
                    string partOfPath = string.Join(FileCreator.Separator(storage).ToString(), folders.Take(i + 1));
                    string currentDir = folders[i];
                    // For "A/B" the loop tries "A", then "A/B", matching a translation file whose
                    // own directory is exactly that prefix.
                    MobileLabFile file = translationFiles.Cast<MobileLabFile>().FirstOrDefault(x => x.DirectoryName == partOfPath);
                    if(file != null)
                    { 
                        try
                        {
                            using (var stream = await file.GetReadStream())
                            {
                                using (var xml = System.Xml.XmlReader.Create(stream))
                                {
                                    // Finds the first element named after the current two-letter
                                    // language code; the following Read moves onto its text, which
                                    // becomes the segment name.
                                    if ((xml.ReadToFollowing(Localization.TranslatedCulture.TwoLetterISOLanguageName)) && xml.Read())
                                    {
                                        currentDir = xml.Value;
                                    }
                                }
                            }
                        }
                        catch(Exception )
                        {
                        }
                    }
                    // Segments are always joined with '/', while the trailing separator added
                    // below uses the storage's own separator.
                    if(i != 0)
                    {
                        finalDirectoryName += "/";
                    }
                    finalDirectoryName += currentDir;
                }
            }
            if (hasSeparator)
            {
                finalDirectoryName += FileCreator.Separator(storage).ToString();
            }
            return finalDirectoryName;
        }
    }

    public class MobileLabFileWebDav : MobileLabFile
    {
        /// <summary>
        /// Set by the constructor used for listed files, or replaced by a fresh client from
        /// Settings on each Write; Delete and GetReadStream use it as it stands.
        /// </summary>
        WebDAVClient.Client client;
        /// <summary>
        /// The in-memory buffer handed out once by GetWriteStream and uploaded by Write.
        /// </summary>
        Stream writeStream;

        /// <summary>
        /// Shared by every WebDAV file: at most five downloads wait their turn through this
        /// semaphore at once.
        /// </summary>
        static SemaphoreSlim connectionCount = new SemaphoreSlim(5);

        /// <summary>
        /// Completed by ForceRead; once completed, every later read of this instance skips waiting
        /// on the semaphore.
        /// </summary>
        TaskCompletionSource<bool> forceTask = new TaskCompletionSource<bool>();

        public MobileLabFileWebDav(WebDAVClient.Client client) : base()
        {
            this.client = client;
            Href = null;
        }

        public MobileLabFileWebDav() : base()
        {
            Href = null;
        }

        public override StorageOptions Storage { get
            {
                return StorageOptions.WebDav;
            }
            set
            {
                throw new InvalidOperationException("Cannot set Storage for MobileLabFileWebDav.");
            }
        }

        public string Href { get; set; }
        public override bool IsSlowRessource { get { return true; } }


        /// <summary>
        /// With no client, as for a file made by the parameterless constructor and never written,
        /// nothing is sent and true is returned. Only WebDAVException maps to false; other
        /// exceptions propagate.
        /// </summary>
        public override async Task<bool> Delete()
        {
            try
            {
                if (client != null)
                {
                    await client.DeleteFile(FilePath);
                }
                return true;
            }
            catch (WebDAVClient.Helpers.WebDAVException)
            {
                return false;
            }
        }

        public override void ForceRead()
        {
            forceTask.TrySetResult(true);
        }

        /// <summary>
        /// Returns null when Href is unset, i.e. the file was neither listed from the server nor
        /// uploaded.
        /// </summary>
        public override async Task<Stream> GetReadStream(int length = -1)
        {
            if (Href != null)
            {
                // Continues as soon as a semaphore slot is granted or ForceRead has been called,
                // whichever comes first.
                Task[] tasks = { connectionCount.WaitAsync(), forceTask.Task };
                await Task.WhenAny(tasks);
                try
                {
                    return await client.Download(Href, length);
                }
                finally
                {
                    // Releases only after the wait itself completes, so a read let through by
                    // ForceRead does not free a slot it never held; the release then happens once
                    // the pending wait is granted.
                    tasks[0].ContinueWith(t => connectionCount.Release());
                }
            }
            return null;
        }

        /// <summary>
        /// Each instance hands out one buffer; a second call throws, so content must be written
        /// into the first stream before Write.
        /// </summary>
        public override Task<Stream> GetWriteStream()
        {
            if (writeStream == null)
            {
                writeStream = new MemoryStream();
                return Task.FromResult(writeStream as Stream);
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Requires GetWriteStream to have been called first. Progress adds 0.11, then 0.5 spread
        /// over the folders (0.5 at once if there are none), then 0.4 after the upload.
        /// </summary>
        public override async Task<bool> Write(Action<double> increment = null)
        {
            if (increment == null)
            { increment = x => { return; }; }
            try
            {
                string file = FileName;
                // DirectoryName uses '/' here because Storage is always WebDav, so "/A/B/f.txt"
                // yields folders ["A", "B"] and file "f.txt".
                string[] folders = DirectoryName.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                client = new WebDAVClient.Client(new System.Net.NetworkCredential { UserName = Settings.Current.WebDavUserName, Password = Settings.Current.WebDavPassword })
                {
                    Server = Settings.Current.WebDavServer,
                    BasePath = Settings.Current.WebDavBasePath
                };
                string baseFolder = string.Empty;

                increment(0.11);
                if (folders.Count() == 0)
                {
                    increment(0.5);
                }
                foreach (string folder in folders)
                {
                    WebDAVClient.Model.Item item = null;
                    // A WebDAVException, directly or wrapped in an AggregateException, is taken to
                    // mean the folder is missing and leaves item null; any other wrapped error is
                    // rethrown.
                    try
                    {
                        item = await client.GetFolder(baseFolder + "/" + folder);
                    }
                    catch (WebDAVClient.Helpers.WebDAVException)
                    {

                    }
                    catch (AggregateException e)
                    {
                        if (e.InnerException is WebDAVClient.Helpers.WebDAVException)
                        {
                            item = null;
                        }
                        else
                        {
                            throw;
                        }
                    }

                    // With two folders each one reports 0.1 before and 0.15 after its optional
                    // creation, adding up to 0.5.
                    increment(0.2 / folders.Count()); 
                    if (item == null)
                    {
                        await client.CreateDir(baseFolder, folder);
                    }
                    increment(0.3 / folders.Count());

                    baseFolder = baseFolder + "/" + folder;
                }

                // The buffer's position is at the end after writing, so it is rewound before
                // uploading.
                writeStream.Seek(0, SeekOrigin.Begin);
                await client.Upload(baseFolder, writeStream, file);

                // Folders ["A", "B"] and file "f.txt" give Href "/A/B/f.txt"; with no folders it
                // is "/f.txt".
                Href = baseFolder.TrimEnd('/') + "/" + file;

                increment(0.4);
                return true;
            }
            catch (WebDAVClient.Helpers.WebDAVException e)
            {
                WebDavImplementation.MessageOnException(e);
                return false;
            }
        }
    }

    public class WebDavImplementation
    {
        /// <summary>
        /// Returns an empty list without contacting the server when WebDav is disabled in settings.
        /// </summary>
        public static async Task<IList> GetFiles(string filter, bool group, Action<double> increment = null)
        {
            List<object> list = new List<object>();
            if (Settings.Current.WebDavEnabled)
            {
                var client = new WebDAVClient.Client(new System.Net.NetworkCredential { UserName = Settings.Current.WebDavUserName, Password = Settings.Current.WebDavPassword })
                {
                    Server = Settings.Current.WebDavServer,
                    BasePath = Settings.Current.WebDavBasePath
                };
                try
                {
                    // Estimated number of progress steps, kept at 100 if the deep root listing
                    // fails.
                    int count = 100;
                    try
                    {
                        var rootResult = await client.List("/", 10);
                        // Seeds the count with 2 and adds one per collection, so a root listing
                        // with three folders gives 5 steps of 0.2 each.
                        count = rootResult.Aggregate(2, (x, y) => x + (y.IsCollection ? 1 : 0));
                    }
                    catch(WebDAVClient.Helpers.WebDAVException)
                    { }
                    int countRemaining = count;
                    // Reports one step per folder listing but stops after count steps, so an
                    // estimate that is too small cannot push progress far past the total.
                    Action countDown = () =>
                    {
                        if (countRemaining-- > 0)
                        {
                            increment(1.0 / count);
                        }
                    };
                    increment?.Invoke(1.0 / count);
                    // Without a progress callback, no counting action is passed and the recursion
                    // reports nothing.
                    await AddFolder(group, list, client, string.Empty, filter, increment != null ? countDown : null);
                }
                catch (WebDAVClient.Helpers.WebDAVException)
                {
                    // A failure at the root turns WebDav off in settings before rethrowing, so
                    // later listings return empty until it is re-enabled.
                    Settings.Current.WebDavEnabled = false;
                    throw;
                }
            }
            return list;
        }

        /// <summary>
        /// Lists one level of directoryBase, adds matching files, and recurses into subfolders
        /// concurrently; every group goes into the same top-level list, so grouped output stays
        /// flat, one FileGroup per folder.
        /// </summary>
        private static async Task AddFolder(bool group, List<Object> list, WebDAVClient.Client client, string directoryBase, string filter, Action increment = null)
        {
            try
            {
                var result = await client.List(directoryBase, 1);
                increment?.Invoke();
                IList currentList = null;
                List<Task> currentTasks = new List<Task>();
                foreach (var item in result)
                {
                    // The target is chosen on the first item, so an empty listing adds no group,
                    // while a folder holding only non-matching files still adds an empty group.
                    if (currentList == null)
                    {
                        if (group)
                        {
                            currentList = new FileGroup<MobileLabFileWebDav>() { FolderName = directoryBase };
                            list.Add(currentList);
                        }
                        else
                        {
                            currentList = list;
                        }
                    }
                    if (item.IsCollection)
                    {
                        // Child paths are '/'-joined from the empty root, so "A" contains "A/B";
                        // the subfolder tasks run while this loop continues.
                        currentTasks.Add(AddFolder(group, list, client, directoryBase + ((directoryBase != string.Empty) ? "/" : string.Empty) + item.DisplayName, filter, increment));
                    }
                    else
                    {
                        // The filter is a suffix match on the file name, e.g. "FolderName.xml" or
                        // an extension.
                        if (!item.DisplayName.EndsWith(filter))
                        {
                            continue;
                        }
                        // Path.Combine may use a backslash, which the FilePath setter normalizes
                        // to '/'.
                        currentList.Add(new MobileLabFileWebDav(client) { Href = item.Href, FilePath = Path.Combine(directoryBase, item.DisplayName) });
                    }
                }
                // Waits for all subfolders, so the caller's list is complete once the root call
                // finishes.
                await Task.WhenAll(currentTasks);
            }
            catch (WebDAVClient.Helpers.WebDAVException)
            {
                // A failing subfolder is skipped, but still counts its progress step; only a
                // failure at the root propagates.
                if (directoryBase == string.Empty)
                {
                    throw;
                }
                else
                {
                    increment?.Invoke();
                }
            }
        }

        public static async Task WebDavTest()
        {
            var client = new WebDAVClient.Client(new System.Net.NetworkCredential { UserName = Settings.Current.WebDavUserName, Password = Settings.Current.WebDavPassword })
            {
                Server = Settings.Current.WebDavServer,
                BasePath = Settings.Current.WebDavBasePath
            };

            await client.GetFolder("/").ConfigureAwait(false);
        }

        /// <summary>
        /// Shows an error question matched to the failure and, when it is answered with false, a
        /// second message with the whole exception chain.
        /// </summary>
        public static void MessageOnException(Exception e)
        {
            Message message = null;

            // One AggregateException layer is unwrapped so wrapped WebDAV errors are read the same
            // as direct ones.
            Exception exception = (e is AggregateException) ? e.InnerException : e;

            System.Net.HttpStatusCode? http = null;
            System.Net.WebExceptionStatus? web = null;

            // An HTTP response gives a status code; without one, the connection status is kept for
            // the ConnectFailure check below.
            if (exception.InnerException is System.Net.WebException)
            {
                var web2 = (System.Net.WebException)exception.InnerException;
                if (web2.Response is System.Net.HttpWebResponse)
                {
                    http = ((System.Net.HttpWebResponse)web2.Response).StatusCode;
                }
                else
                {
                    web = web2.Status;
                }
            }
            else if (exception is WebDAVClient.Helpers.WebDAVException)
            {
                // The cast is guarded so a failing conversion leaves http null and a generic
                // message is shown.
                var e1 = (WebDAVClient.Helpers.WebDAVException)exception;
                try
                {
                    http = (System.Net.HttpStatusCode)e1.GetHttpCode();
                }
                catch (InvalidCastException)
                { }
            }

            // Codes not listed, and PaymentRequired, which breaks out with no message, fall
            // through to the connection or unknown-error message below.
            switch (http)
            {
                case System.Net.HttpStatusCode.PaymentRequired://ueberfaellige Bezahlung 
                    break;
                case System.Net.HttpStatusCode.Forbidden://Verboten
                    message = Message.CreateQuestion(Languages.HttpForbidden,
                        Languages.Error,
                        Languages.OK, Languages.Details);
                    break;
                case System.Net.HttpStatusCode.NotFound://nicht gefunden
                    message = Message.CreateQuestion(Languages.HttpNotFound,
                        Languages.Error,
                        Languages.OK, Languages.Details);
                    break;
                case System.Net.HttpStatusCode.ServiceUnavailable://Dienst nicht verfuegbar
                    message = Message.CreateQuestion(Languages.HttpServiceUnavailable,
                        Languages.Error,
                        Languages.OK, Languages.Details);
                    break;
                case System.Net.HttpStatusCode.Unauthorized://Unauthorisiert 
                    message = Message.CreateQuestion(Languages.HttpUnauthorized,
                        Languages.Error,
                        Languages.OK, Languages.Details);
                    break;
            }
            if (message == null)
            {
                if (web == System.Net.WebExceptionStatus.ConnectFailure)
                {
                    message = Message.CreateQuestion(Languages.WebConnectFailure,
                            Languages.Error,
                            Languages.OK, Languages.Details);
                }
                else
                {
                    message = Message.CreateQuestion(Languages.WebDavUnknownError,
                        Languages.Error,
                        Languages.OK, Languages.Details);
                }
            }
            Message.Add(message);
            // Each loop step appends a WebDAV HTTP code, if any, and the message, then moves to
            // the inner exception until the chain ends.
            message.Answered += (s, e1) =>
            {
                if (message.Answer == false)
                {
                    string s1 = string.Empty;
                    do
                    {
                        if (exception is WebDAVClient.Helpers.WebDAVException)
                        {
                            s1 += ((WebDAVClient.Helpers.WebDAVException)exception).GetHttpCode().ToString() + ": ";
                        }
                        s1 += exception.Message + "\n";
                        exception = exception.InnerException;
                    }
                    while (exception != null);
                    Message.Add(Message.Create(s1));
                }
            };
            return;
        }
    }
}
