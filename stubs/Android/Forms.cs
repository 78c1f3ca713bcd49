// Plain stand-in for Xamarin.Forms.Platform.Android's Forms.Init: it gives Device.PlatformServices the phone's
// main thread (the main looper), BeginInvokeOnMainThread, StartTimer, an animation ticker, RuntimePlatform
// "Android", Android's named font sizes and the native sizes of the stand-in's views, sets the idiom and screen
// from the phone's setting, and registers the [assembly: Dependency] and [assembly: ExportRenderer] types of
// the loaded assemblies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static readonly HashSet<Assembly> registered = new HashSet<Assembly>();

        public static bool IsInitialized { get; private set; }

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            lock (registered)
            {
                if (!IsInitialized)
                {
                    Looper.EnsureLooping();
                    Device.PlatformServices = new PlatformServices();
                    Device.Info = new PhoneInfo();
                    IsInitialized = true;
                }
                Device.SetIdiom(Android.Content.Phone.Tablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
                // Assemblies loaded since the last call (the activity's among them) are registered too.
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Append(activity.GetType().Assembly))
                    if (!assembly.IsDynamic && registered.Add(assembly))
                        Register(assembly);
            }
        }

        private static void Register(Assembly assembly)
        {
            MethodInfo register = typeof(DependencyService).GetMethods().First(m => m.Name == "Register" && m.GetGenericArguments().Length == 1);
            foreach (CustomAttributeData attribute in assembly.CustomAttributes)
            {
                var args = attribute.ConstructorArguments;
                if (attribute.AttributeType == typeof(DependencyAttribute))
                    register.MakeGenericMethod((Type)args[0].Value).Invoke(null, null);
                else if (attribute.AttributeType == typeof(ExportRendererAttribute))
                    Registrar.Registered.Register((Type)args[0].Value, (Type)args[1].Value);
            }
        }

        class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(ScaledScreenSize.Width * ScalingFactor, ScaledScreenSize.Height * ScalingFactor);
            public override Size ScaledScreenSize => new Size(Android.Content.Phone.Width, Android.Content.Phone.Height);
            public override double ScalingFactor => Android.Content.Phone.Density;
        }

        /// <summary>Sends the animation signals every 16 ms on the main thread while animations run.</summary>
        class LooperTicker : Ticker
        {
            private Timer timer;

            protected override void EnableTimer() => timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals(-1)), null, 16, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        /// <summary>
        /// The phone's main thread is the main looper's: whoever runs Looper.Loop, or a background thread.
        /// </summary>
        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Thread.CurrentThread != Looper.MainLooper.Thread;

            /// <summary>
            /// The theme is fixed at Light in this stub, whereas Xamarin.Forms on Android reports
            /// Dark when the system's night mode is on.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => new Handler(Looper.MainLooper).Post(action);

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

            public Ticker CreateTicker() => new LooperTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: case NamedSize.Subtitle: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Title: return 24;
                    case NamedSize.Header: return 96;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>
            /// This stub throws for every URI, whereas Xamarin.Forms on Android downloads the
            /// stream over HTTP.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

            /// <summary>
            /// This stub throws instead of returning the application's isolated storage, as
            /// Xamarin.Forms on Android does.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) => Android.App.Application.Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri.ToString())));

            public void QuitApplication() { }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
                => Platform.Android.Platform.GetNativeSize(view, widthConstraint, heightConstraint);
        }
    }
}
