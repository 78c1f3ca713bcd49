// Plain stand-in for Xamarin.Forms.Platform.Android's Forms.Init: it gives Device.PlatformServices a
// main-thread loop, BeginInvokeOnMainThread, StartTimer and RuntimePlatform "Android".
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Content
{
    public class Context { }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            if (IsInitialized)
                return;
            Device.PlatformServices = new PlatformServices();
            IsInitialized = true;
        }

        /// <summary>
        /// The phone's main thread: one thread that runs the queued actions in order.
        /// </summary>
        class PlatformServices : IPlatformServices
        {
            private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
            private readonly Thread mainThread;

            public PlatformServices()
            {
                mainThread = new Thread(() =>
                {
                    foreach (Action action in queue.GetConsumingEnumerable())
                    {
                        try { action(); }
                        catch (Exception e) { Console.Error.WriteLine(e); }
                    }
                }) { IsBackground = true, Name = "main" };
                mainThread.Start();
            }

            public bool IsInvokeRequired => Thread.CurrentThread != mainThread;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => queue.Add(action);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => BeginInvokeOnMainThread(() =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }), null, interval, Timeout.InfiniteTimeSpan);
            }

            public Ticker CreateTicker() => throw new NotSupportedException();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) { }

            public void QuitApplication() { }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }
    }
}
