// Plain stand-in for the phone's Android.OS, Android.Content, Android.App, Android.Net, Java and AndroidX.Core
// members that 002_PelvoTiaDroid and its start use: the main looper, contexts whose folders lie under the app's
// data folder (the PELVOTIA_DATA setting), intents, the package manager and file provider read from the app's
// AndroidManifest.xml (and its @xml resources) beside the program, the locale from the PELVOTIA_LOCALE
// setting, and activities whose lifecycle the phone (stubs/AndroidHost) drives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;

namespace Android.Runtime
{
    /// <summary>Stands in for the binding attribute of the same name; here only so the namespace exists.</summary>
    public sealed class PreserveAttribute : Attribute { }
}

namespace Android.OS
{
    public class Bundle { }

    public interface IParcelable { }

    /// <summary>The main thread's message loop: whoever calls Loop becomes the main thread.</summary>
    public sealed class Looper
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public static Looper MainLooper { get; } = new Looper();

        public Thread Thread { get; private set; }

        /// <summary>Runs the queued actions in order until Quit; an action that throws is printed.</summary>
        public static void Loop()
        {
            MainLooper.Thread = Thread.CurrentThread;
            foreach (Action action in MainLooper.queue.GetConsumingEnumerable())
            {
                // An action that throws is printed and the loop goes on in this stub; on Android
                // an exception left uncaught in a posted message ends the thread and the app.
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine(e); }
            }
        }

        /// <summary>Starts a background main thread if nobody loops yet (as in tests).</summary>
        internal static void EnsureLooping()
        {
            lock (MainLooper)
            {
                if (MainLooper.Thread == null)
                {
                    var thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                    MainLooper.Thread = thread;
                    thread.Start();
                }
            }
        }

        internal void Post(Action action) => queue.Add(action);

        /// <summary>
        /// Actions already queued still run before Loop returns in this stub, as with Android's
        /// QuitSafely; Android's Quit drops the pending messages instead.
        /// </summary>
        public void Quit() => queue.CompleteAdding();
    }

    public class Handler
    {
        private readonly Looper looper;

        public Handler(Looper looper) { this.looper = looper; }

        /// <summary>
        /// This always reports true, and posting after Quit throws from the collection in this
        /// stub; Android's Handler.Post returns false once the looper is quitting.
        /// </summary>
        public bool Post(Action action) { looper.Post(action); return true; }
    }

    public static class Environment
    {
        /// <summary>The phone's shared storage: "external" in the app's data folder.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(Context.DataFolder, "external"));
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public class DisplayMetrics
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics
        {
            Density = Phone.Density, WidthPixels = (int)(Phone.Width * Phone.Density), HeightPixels = (int)(Phone.Height * Phone.Density)
        };
    }
}

namespace Android.Content
{
    /// <summary>
    /// The phone's settings: the screen in dp and its density follow the idiom (PELVOTIA_IDIOM: Phone or Tablet).
    /// </summary>
    internal static class Phone
    {
        public static bool Tablet => string.Equals(System.Environment.GetEnvironmentVariable("PELVOTIA_IDIOM"), "Tablet", StringComparison.OrdinalIgnoreCase);
        public static double Width => Tablet ? 800 : 360;
        public static double Height => Tablet ? 1280 : 640;
        public static float Density => Tablet ? 2 : 3;
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, GrantWriteUriPermission = 2, NewTask = 0x10000000 }

    public class Context
    {
        /// <summary>The app's data folder: the PELVOTIA_DATA setting, else PelvoTia in the user's local data.</summary>
        internal static string DataFolder
        {
            get
            {
                string folder = System.Environment.GetEnvironmentVariable("PELVOTIA_DATA");
                return string.IsNullOrEmpty(folder)
                    ? System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "PelvoTia")
                    : folder;
            }
        }

        /// <summary>Every intent started by any context, in order (what the phone shows next).</summary>
        public static IList<Intent> StartedActivities { get; } = new List<Intent>();

        private static Java.IO.File Folder(string path)
        {
            string full = System.IO.Path.Combine(DataFolder, path);
            Directory.CreateDirectory(full);
            return new Java.IO.File(full);
        }

        public virtual string PackageName => AppManifest.Package;
        public virtual PackageManager PackageManager { get; } = new PackageManager();
        public virtual Res.Resources Resources { get; } = new Res.Resources();
        public virtual Java.IO.File FilesDir => Folder("files");
        public virtual Java.IO.File CacheDir => Folder("cache");

        public virtual Java.IO.File GetExternalFilesDir(string type)
            => Folder(System.IO.Path.Combine("external", "Android", "data", PackageName, "files", type ?? ""));

        /// <summary>
        /// The intent is only recorded in this stub and no activity is created; on Android the
        /// named activity is started. Activity.Launch must be called to run it.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            lock (StartedActivities)
                StartedActivities.Add(intent);
        }
    }

    public class ComponentName
    {
        public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    public class Intent : Android.OS.IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN", ActionView = "android.intent.action.VIEW",
            ActionSend = "android.intent.action.SEND", ActionChooser = "android.intent.action.CHOOSER",
            ExtraStream = "android.intent.extra.STREAM", ExtraIntent = "android.intent.extra.INTENT", ExtraTitle = "android.intent.extra.TITLE",
            CategoryLauncher = "android.intent.category.LAUNCHER";

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        public IDictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, Android.OS.IParcelable value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }

        /// <summary>As on Android, the chooser takes over the target's grant flags.</summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser) { Flags = target.Flags & (ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission) };
            chooser.PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
            return chooser;
        }

        public override string ToString() => "Intent { act=" + Action + (Data != null ? " dat=" + Data : "") + (Type != null ? " typ=" + Type : "")
            + (Flags != 0 ? " flg=0x" + ((int)Flags).ToString("x") : "") + (Component != null ? " cmp=" + Component.ClassName : "")
            + string.Concat(Extras.Select(e => " " + e.Key.Replace("android.intent.extra.", "") + "=" + e.Value)) + " }";
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags { }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, ScreenLayout = 0x100 }

    public enum LaunchMode { SingleTask }

    public class PackageInfo
    {
        public string VersionName { get; set; }
        [Obsolete("deprecated since API 28")]
        public int VersionCode { get; set; }
    }

    public class PackageManager
    {
        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != AppManifest.Package)
                throw new NameNotFoundException(packageName);
#pragma warning disable CS0618
            return new PackageInfo { VersionName = AppManifest.VersionName, VersionCode = AppManifest.VersionCode };
#pragma warning restore CS0618
        }

        /// <summary>The intent that starts the activity the manifest marks as launcher.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            // Any intent filter with the launcher category counts in this stub, and the intent
            // carries no flags; Android also requires the main action and sets NewTask on the
            // returned intent.
            string activity = AppManifest.Activities.FirstOrDefault(a => AppManifest.Categories(a).Any(c => c.Contains(Intent.CategoryLauncher)))?.Attribute(AppManifest.Android + "name")?.Value;
            return packageName == AppManifest.Package && activity != null
                ? new Intent(Intent.ActionMain) { Component = new ComponentName(packageName, activity) } : null;
        }
    }

    /// <summary>The app's AndroidManifest.xml beside the program, and the @xml resources it names.</summary>
    internal static class AppManifest
    {
        public static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";

        private static readonly Lazy<XElement> root = new Lazy<XElement>(() => XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root);

        public static XElement Root => root.Value;
        public static string Package => Root.Attribute("package").Value;
        public static string VersionName => Root.Attribute(Android + "versionName")?.Value;
        public static int VersionCode => int.Parse(Root.Attribute(Android + "versionCode")?.Value ?? "0");
        public static IEnumerable<XElement> Activities => Root.Descendants("activity");

        /// <summary>The categories of each of the activity's intent filters.</summary>
        public static IEnumerable<string[]> Categories(XElement activity) => activity.Elements("intent-filter").Select(f => Names(f, "category"));

        private static string[] Names(XElement e, string element) => e.Elements(element).Select(a => a.Attribute(Android + "name").Value).ToArray();

        /// <summary>"@xml/name" is Resources/xml/name.xml beside the program.</summary>
        public static XElement Resource(string reference)
            => XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", reference.TrimStart('@').Split('/')[0], reference.Split('/')[1] + ".xml")).Root;
    }
}

namespace Android.App
{
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    public class Application : Context
    {
        /// <summary>The application context.</summary>
        public static Context Context { get; } = new Application();
    }

    /// <summary>
    /// An activity; the phone drives its lifecycle through Launch, Background, Foreground and NewIntent, as
    /// Android's activity thread does, on the main looper.
    /// </summary>
    public class Activity : Context
    {
        private enum State { Created, Started, Resumed, Paused, Stopped, Destroyed }

        private State state;

        public Activity() { Window = new Android.Views.Window(this); }

        public Intent Intent { get; set; }
        public Android.Views.Window Window { get; }

        /// <summary>Raised when the activity has been destroyed after Finish.</summary>
        public event EventHandler Destroyed;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }

        public virtual void OnBackPressed() => Finish();

        public void SetContentView(Android.Views.View view)
        {
            var decor = (Android.Views.ViewGroup)Window.DecorView;
            decor.RemoveAllViews();
            decor.AddView(view);
            Window.Layout();
        }

        /// <summary>
        /// Pause, stop and destroy run at once on the calling thread in this stub; Android's Finish
        /// only asks for this, and the callbacks come later on the main thread.
        /// </summary>
        public void Finish()
        {
            Background();
            OnDestroy();
            state = State.Destroyed;
            Destroyed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Creates the activity that the intent's component names and runs it up to resumed.</summary>
        public static Activity Launch(Intent intent)
        {
            string name = intent.Component.ClassName;
            Type type = null;
            // The class' namespace names its assembly, or a shorter prefix of it does (Xamarin's convention).
            for (string assembly = name; type == null && assembly.Contains('.'); assembly = assembly.Substring(0, assembly.LastIndexOf('.')))
                type = Type.GetType(name + ", " + assembly.Substring(0, assembly.LastIndexOf('.')));
            var activity = (Activity)Activator.CreateInstance(type ?? throw new TypeLoadException(name));
            activity.Intent = intent;
            activity.OnCreate(null);
            activity.state = State.Created;
            activity.Foreground();
            return activity;
        }

        /// <summary>Home pressed, or another app came to the front: paused, then stopped.</summary>
        public void Background()
        {
            if (state == State.Resumed)
            {
                OnPause();
                state = State.Paused;
            }
            if (state == State.Paused)
            {
                OnStop();
                state = State.Stopped;
            }
        }

        /// <summary>Back to the front: restarted if it was stopped, started and resumed.</summary>
        public void Foreground()
        {
            if (state == State.Stopped)
                OnRestart();
            if (state == State.Stopped || state == State.Created)
            {
                OnStart();
                state = State.Started;
            }
            if (state == State.Started)
            {
                OnResume();
                state = State.Resumed;
            }
        }

        /// <summary>A new intent for a running single-task activity: delivered while paused, as Android does.</summary>
        public void NewIntent(Intent intent)
        {
            bool resumed = state == State.Resumed;
            if (resumed)
            {
                OnPause();
                state = State.Paused;
            }
            OnNewIntent(intent);
            if (resumed)
            {
                OnResume();
                state = State.Resumed;
            }
        }
    }
}

namespace Android.Net
{
    public class Uri : Android.OS.IParcelable
    {
        private readonly string text;

        private Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + string.Join("/", file.AbsolutePath.Split('/').Select(System.Uri.EscapeDataString)));

        /// <summary>
        /// A text without "//" yields its part from the second character on in this stub, where
        /// Android's Uri gives a null authority.
        /// </summary>
        public string Authority => text.Substring(text.IndexOf("//") + 2).Split('/')[0];
        public string Path => System.Uri.UnescapeDataString(text.Substring(text.IndexOf("//") + 2 + Authority.Length));
        /// <summary>
        /// A path with no segment other than empty ones throws in this stub (Enumerable.Last finds
        /// no match), where Android's Uri returns null.
        /// </summary>
        public string LastPathSegment => Path.Split('/').Last(s => s != "");

        public override string ToString() => text;
    }
}

namespace Java.Lang
{
    public interface ICharSequence { }

    public class String : ICharSequence
    {
        private readonly string value;

        public String(string value) { this.value = value ?? ""; }

        public override string ToString() => value;
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) { Path = path; }

        public string Path { get; }
        /// <summary>
        /// GetFullPath also resolves "." and ".." segments, which Java's getAbsolutePath leaves in
        /// the path.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }
}

namespace Java.Util
{
    public class Locale
    {
        public Locale(string language, string country) { Language = language; Country = country; }

        public string Language { get; }
        public string Country { get; }

        /// <summary>The phone's language: the PELVOTIA_LOCALE setting (e.g. de-DE), else the system's, else en-US.</summary>
        public static Locale Default
        {
            get
            {
                string name = System.Environment.GetEnvironmentVariable("PELVOTIA_LOCALE");
                if (string.IsNullOrEmpty(name))
                    name = CultureInfo.CurrentCulture.Name;
                if (string.IsNullOrEmpty(name))
                    name = "en-US";
                string[] parts = name.Replace('_', '-').Split('-');
                return new Locale(parts[0], parts.Length > 1 ? parts[1] : "");
            }
        }

        public string ToLanguageTag() => Country != "" ? Language + "-" + Country : Language;
    }
}

namespace AndroidX.Core.Content
{
    using Java.IO;

    public class FileProvider
    {
        /// <summary>
        /// The content URI of a file under one of the roots in the paths file of the manifest's provider with this
        /// authority: content://authority/name/path-below-root.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, File file)
        {
            var provider = AppManifest.Root.Descendants("provider").FirstOrDefault(p => p.Attribute(AppManifest.Android + "authorities")?.Value == authority)
                ?? throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            var paths = AppManifest.Resource(provider.Element("meta-data").Attribute(AppManifest.Android + "resource").Value);
            foreach (XElement root in paths.Elements())
            {
                string folder;
                switch (root.Name.LocalName)
                {
                    case "files-path": folder = context.FilesDir.AbsolutePath; break;
                    case "cache-path": folder = context.CacheDir.AbsolutePath; break;
                    case "external-path": folder = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath; break;
                    case "external-files-path": folder = context.GetExternalFilesDir(null).AbsolutePath; break;
                    default: continue;
                }
                folder = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, root.Attribute("path")?.Value ?? ".")).TrimEnd('/') + "/";
                // The first root in the paths file that contains the file wins in this stub, and
                // the path is not made canonical; Android's FileProvider resolves symbolic links
                // and picks the root with the longest matching path.
                if (file.AbsolutePath.StartsWith(folder))
                    return Android.Net.Uri.Parse("content://" + authority + "/" + root.Attribute("name").Value + "/"
                        + string.Join("/", file.AbsolutePath.Substring(folder.Length).Split('/').Select(System.Uri.EscapeDataString)));
            }
            throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }
    }
}
