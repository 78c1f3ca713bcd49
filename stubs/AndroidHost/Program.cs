// Stands in for the phone itself, and is the project's start: it launches the activity that the app's manifest
// marks as launcher (on the stubs/Android stand-in), runs the main thread's loop, and stands in for the screen
// and touch with typed lines on standard input:
//   screen            prints the visible page as text: element kind, name or StyleId, text and values, and
//                     what the app's own renderers put on their native views
//   tap NAME [N]      taps the element with that name, text or picture (the N-th of several on the screen), or a
//                     button of an open dialog
//   drag NAME DX DY   one finger drags from the element's middle by DX, DY (dp)
//   pinch NAME SCALE  two fingers spread by the factor SCALE about the element's middle
//   hold NAME         a long press: the context actions of that list row come up (as a dialog)
//   type NAME TEXT    types TEXT into that input (or that label's row's) and presses the keyboard's done key
//   back              the device back button
//   sleep / resume    the app goes to the background / comes back
//   open FILE         opens a file with the app (as a file manager does)
//   wait SECONDS      lets time pass (for scripted input)
//   quit
// A NAME with spaces is written in double quotes. The phone asks for each line with the prompt "> ".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace AndroidHost
{
    public static class Program
    {
        private static Activity activity;
        private static int shownIntents;

        public static int Main(string[] args)
        {
            Context context = Android.App.Application.Context;
            Intent launch = context.PackageManager.GetLaunchIntentForPackage(context.PackageName);
            new Handler(Looper.MainLooper).Post(() =>
            {
                activity = Activity.Launch(launch);
                activity.Destroyed += (s, e) =>
                {
                    Console.WriteLine("(the app has closed)");
                    Looper.MainLooper.Quit();
                };
            });
            new Thread(ReadCommands) { IsBackground = true, Name = "touch" }.Start();
            Looper.Loop();
            return 0;
        }

        private static void ReadCommands()
        {
            string line;
            while (true)
            {
                Console.Write("> ");
                if ((line = Console.ReadLine()) == null)
                    break;
                line = line.Trim();
                if (line == "quit")
                    break;
                if (line.StartsWith("wait "))
                {
                    Thread.Sleep((int)(double.Parse(line.Substring(5), System.Globalization.CultureInfo.InvariantCulture) * 1000));
                    continue;
                }
                if (line != "")
                    Console.Write(OnMain(() => Run(line)));
            }
            OnMain(() => Looper.MainLooper.Quit());
        }

        private static string OnMain(Func<string> func)
        {
            var done = new TaskCompletionSource<string>();
            new Handler(Looper.MainLooper).Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            try { return done.Task.Result; }
            catch (AggregateException e) { return "error: " + e.InnerException + "\n"; }
        }

        private static void OnMain(Action action) => OnMain(() => { action(); return ""; });

        /// <summary>Runs one command on the main thread and returns what the phone shows of it.</summary>
        private static string Run(string line)
        {
            string command = line.Split(' ')[0], rest = line.Substring(command.Length).Trim();
            string name = rest.StartsWith("\"") && rest.IndexOf('"', 1) > 0 ? rest.Substring(1, rest.IndexOf('"', 1) - 1) : rest.Split(' ')[0];
            string text = rest.Substring(Math.Min(rest.Length, name.Length + (rest.StartsWith("\"") ? 2 : 0))).Trim();
            Platform platform = Platform.Current;
            string result;
            switch (command)
            {
                case "screen":
                    return Screen(platform) + Started();
                case "tap":
                    if (platform.Dialog != null)
                    {
                        if (!platform.Dialog.Buttons.Contains(name))
                            return "the dialog has no button " + name + "\n";
                        platform.Choose(name);
                        result = "chosen";
                        break;
                    }
                    result = Find(platform, name, Tappable, int.TryParse(text, out int nth) ? nth : 0) is Element target ? platform.Tap(target) ?? "nothing happens" : "no " + name + " on the screen";
                    break;
                case "drag":
                case "pinch":
                    double[] by = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(a => double.Parse(a, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    result = Find(platform, name, e => true) is Element moved ? platform.Gesture(moved, command == "drag" ? by[0] : 0, command == "drag" ? by[1] : 0, command == "pinch" ? by[0] : 1) ?? "nothing happens" : "no " + name + " on the screen";
                    break;
                case "hold":
                    result = Find(platform, name, e => e is Cell) is Element held ? platform.Hold(held) ?? "nothing happens" : "no " + name + " on the screen";
                    break;
                case "type":
                    result = Find(platform, name, e => e is InputView || e is EntryCell) is Element input ? platform.Type(input, text) ?? "not an input" : "no " + name + " on the screen";
                    break;
                case "back":
                    // An open dialog is a window above the activity: back closes it.
                    if (platform.Dialog != null)
                        platform.Choose(platform.Dialog.Cancel);
                    else
                        activity.OnBackPressed();
                    result = "back";
                    break;
                case "sleep":
                    activity.Background();
                    result = "in the background";
                    break;
                case "resume":
                    activity.Foreground();
                    result = "in front";
                    break;
                case "open":
                    activity.NewIntent(new Intent(Intent.ActionView, Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(rest)))));
                    activity.Foreground();
                    result = "opened";
                    break;
                default:
                    return "commands: screen, tap NAME [N], drag NAME DX DY, pinch NAME SCALE, hold NAME, type NAME TEXT, back, sleep, resume, open FILE, wait SECONDS, quit\n";
            }
            return (command + " " + rest).Trim() + ": " + result + "\n" + Started();
        }

        /// <summary>The activities the app has started since the last command (a share chooser, a browser).</summary>
        private static string Started()
        {
            lock (Context.StartedActivities)
            {
                var sb = new StringBuilder();
                for (; shownIntents < Context.StartedActivities.Count; shownIntents++)
                    sb.AppendLine("(the phone starts " + Context.StartedActivities[shownIntents] + ")");
                return sb.ToString();
            }
        }

        /// <summary>
        /// The first shown element whose name, text or picture is the given one (exactly, else ignoring case);
        /// of several, the first that takes the touch (or the typing) and is not under an overlay.
        /// </summary>
        private static Element Find(Platform platform, string name, Func<Element, bool> takes, int nth = 0)
        {
            platform.Refresh();
            var shown = Platform.Tree(platform.Page).Where(Platform.IsShown).ToList();
            var found = shown.Where(e => Names(e).Contains(name)).ToList();
            if (found.Count == 0)
                found = shown.Where(e => Names(e).Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase))).ToList();
            if (nth > 0)
                return found.ElementAtOrDefault(nth - 1);
            return found.Where(takes).FirstOrDefault(e => !Covered(shown, e)) ?? found.FirstOrDefault(takes) ?? found.FirstOrDefault();
        }

        /// <summary>Under a box drawn later over its middle (an overlay), which is not inside it.</summary>
        private static bool Covered(List<Element> shown, Element e)
        {
            Point middle = Platform.AbsoluteBounds(e).Center;
            return shown.Skip(shown.IndexOf(e) + 1).Any(o => o is BoxView && !Platform.Tree(e).Contains(o) && Platform.AbsoluteBounds(o).Contains(middle));
        }

        private static bool Tappable(Element e) => e is Button || e is ImageButton || e is Switch || e is CheckBox || e is Picker || e is InputView || e is Cell
            || (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) || (e is VisualElement v && Platform.GetRenderer(v) != null && !(e is Label));

        private static IEnumerable<string> Names(Element e) => new[] { e.StyleId, Platform.Text(e), Picture(e), (e as EntryCell)?.Label }.Where(n => !string.IsNullOrEmpty(n));

        /// <summary>The file of an image's picture (the stand-in shows no pixels): a file source's file, or the resource a stream is read from.</summary>
        private static string Picture(Element e)
        {
            ImageSource source = (e as Image)?.Source ?? (e as ImageButton)?.Source;
            if (source is FileImageSource file)
                return file.File;
            string resource = Resource((source as StreamImageSource)?.Stream, 3);
            return resource == null ? null : Regex.Match(resource, @"[^.]+\.[^.]+$").Value;
        }

        /// <summary>The resource name a stream delegate (or a delegate it wraps) holds.</summary>
        private static string Resource(Delegate stream, int depth)
        {
            object target = stream?.Target;
            if (target == null || depth == 0)
                return null;
            foreach (object value in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select(f => f.GetValue(target)))
                if (value is string s && Regex.IsMatch(s, @"\.(png|jpg|gif)$") || value is Delegate d && (s = Resource(d, depth - 1)) != null)
                    return s;
            return null;
        }

        private static string Screen(Platform platform)
        {
            platform.Refresh();
            var sb = new StringBuilder();
            sb.AppendLine(platform.Page.GetType().Name + (string.IsNullOrEmpty(platform.Page.Title) ? "" : " \"" + platform.Page.Title + "\""));
            foreach (Element child in Platform.VisualChildren(platform.Page))
                Print(child, 1, sb);
            if (platform.Dialog is Dialog dialog)
                sb.AppendLine("[dialog] " + dialog.Title + (dialog.Message != null ? ": " + dialog.Message : "") + "  " + string.Join("  ", dialog.Buttons.Select(b => "[" + b + "]")));
            return sb.ToString();
        }

        private static void Print(Element e, int depth, StringBuilder sb)
        {
            if (!(Platform.IsShown(e)))
                return;
            string line = Describe(e);
            if (line != null)
            {
                sb.Append(' ', 2 * depth).AppendLine(line);
                depth++;
                if (e is VisualElement v && Platform.GetRenderer(v) is IVisualElementRenderer renderer)
                    PrintNative(renderer.View, depth, sb);
            }
            foreach (Element child in Platform.VisualChildren(e))
                Print(child, depth, sb);
        }

        /// <summary>One line: kind, #name, "text", values; null for what shows nothing of its own.</summary>
        private static string Describe(Element e)
        {
            var values = new List<string>();
            switch (e)
            {
                case Switch s: values.Add(s.IsToggled ? "on" : "off"); break;
                case SwitchCell s: values.Add(s.On ? "on" : "off"); break;
                case CheckBox c: values.Add(c.IsChecked ? "checked" : "unchecked"); break;
                case Slider s: values.Add("value " + s.Value); break;
                case Stepper s: values.Add("value " + s.Value); break;
                case ProgressBar p: values.Add("progress " + p.Progress); break;
                case ActivityIndicator a: if (a.IsRunning) values.Add("running"); break;
                case Picker p: values.Add(p.Items.Count + " items"); break;
                case WebView w when w.Source is HtmlWebViewSource html:
                    values.Add("page: " + WebUtility(html.Html)); break;
                case WebView w when w.Source is UrlWebViewSource url: values.Add("page " + url.Url); break;
            }
            if (Picture(e) is string picture)
                values.Add("picture " + picture);
            if (e is VisualElement v && !v.IsEnabled)
                values.Add("disabled");
            if (e is InputView input && input.IsFocused)
                values.Add("focused");
            string name = string.IsNullOrEmpty(e.StyleId) ? null : e.StyleId, text = Platform.Text(e);
            bool tappable = e is Button || e is ImageButton || (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            bool rendered = e is VisualElement r && Platform.GetRenderer(r) != null;
            // Stock layouts are only frames: their names (inner names of the app's views, mostly) are left out.
            if (e is Layout && e.GetType().Assembly == typeof(Layout).Assembly)
                name = null;
            if (name == null && string.IsNullOrEmpty(text) && values.Count == 0 && (!rendered || e is Label))
                return null;
            return e.GetType().Name + (name != null ? " #" + name : "") + (text != null ? " \"" + text + "\"" : "")
                + (values.Count > 0 ? " [" + string.Join(", ", values) + "]" : "") + (tappable ? " (tap)" : "");
        }

        /// <summary>The page's text: tags dropped, entities of the common kind decoded, white space folded.</summary>
        private static string WebUtility(string html)
        {
            string body = Regex.Replace(html, @"(?s)<(script|style|head)\b.*?</\1>", " ");
            body = Regex.Replace(body, @"<(br|p|div|h\d|li|tr)\b[^>]*>", "\n");
            body = System.Net.WebUtility.HtmlDecode(Regex.Replace(body, "<[^>]+>", " "));
            return string.Join(" / ", body.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l != ""));
        }

        /// <summary>A renderer's native views: text views with their text and place, and what the others draw.</summary>
        private static void PrintNative(AView view, int depth, StringBuilder sb)
        {
            string kind = view.GetType().Name, place = $"at ({view.Left},{view.Top}) {view.Width}x{view.Height}";
            if (view.Visibility != Android.Views.ViewStates.Visible)
                place += " " + view.Visibility.ToString().ToLowerInvariant();
            if (view is Android.Widget.TextView textView)
            {
                string text = textView.TextFormatted is Android.Text.ISpanned spanned ? Android.Text.Html.ToHtml(spanned) : textView.Text;
                sb.Append(' ', 2 * depth).AppendLine($"~ {kind} \"{text}\" {place} size {textView.TextSize:0.#}px");
                return;
            }
            if (view is Android.Views.ViewGroup group)
            {
                if (!(view is IVisualElementRenderer))
                    sb.Append(' ', 2 * depth).AppendLine($"~ {kind} {place}");
                for (int i = 0; i < group.ChildCount; i++)
                    PrintNative(group.GetChildAt(i), view is IVisualElementRenderer ? depth : depth + 1, sb);
                return;
            }
            var canvas = new Android.Graphics.Canvas();
            view.Draw(canvas);
            sb.Append(' ', 2 * depth).AppendLine($"~ {kind} {place}");
            foreach (var op in canvas.Operations.Take(12))
                sb.Append(' ', 2 * depth + 2).AppendLine(op.ToString());
            if (canvas.Operations.Count > 12)
                sb.Append(' ', 2 * depth + 2).AppendLine($"... {canvas.Operations.Count - 12} more");
        }
    }
}
