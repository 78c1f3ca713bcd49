/*
 * Supplies, under the System namespaces, small types and extension methods that portable code
 * calls for date conversion, threading, text, drawing, colors, designer attributes and component
 * disposal. A few map onto real platform work: the date helpers count days from a fixed epoch,
 * Thread and ThreadPool run on Task, and Color wraps a Xamarin.Forms.Color. Most of the rest only
 * exist so that the calling code compiles.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Drawing = System.Drawing;
using Xamarin.Forms;

namespace System
{
    internal static class DateTimeExtension
    {
        /// <summary>
        /// 30.12.1899
        /// </summary>
        private static DateTime oaDateStart = new DateTime(1899, 12, 30);
        /// <summary>
        /// The receiver is not read; the result is oaDateStart plus d days, fraction included, so d
        /// = 1.5 gives the epoch plus one day and twelve hours, and a negative d lands before the
        /// epoch.
        /// </summary>
        public static DateTime FromOADate(this DateTime dateTime, double d)
        {
            return oaDateStart.AddDays(d);
        }
        /// <summary>
        /// Gives the signed number of days, fraction included, from oaDateStart to the receiver, so
        /// it reverses FromOADate: the epoch plus 36 hours yields 1.5.
        /// </summary>
        public static double ToOADate(this DateTime dateTime)
        {
            return dateTime.Subtract(oaDateStart).TotalDays;
        }
    }


    [AttributeUsage(AttributeTargets.All)]
    class Serializable : Attribute
    {
        public Serializable() { }
    }
}

namespace System.Windows.Forms
{
    static class Cursor
    {
        public static Cursors Current { get; set; }
    }
}

namespace System.Threading
{
    static class MutexExtensions
    {
        public static void Close(this Mutex m)
        {
        }
    }
    class Thread
    {
        /// <summary>
        /// Blocks the calling thread until a Task.Delay of time milliseconds has completed.
        /// </summary>
        public static void Sleep(int time)
        {
            Task.Delay(time).Wait();
        }
    }
    class ThreadPool
    {
        /// <summary>
        /// Starts the action on the thread pool through Task.Run and returns at once; the task is
        /// not kept, so the caller cannot wait on it or observe its exceptions.
        /// </summary>
        public static void QueueUserWorkItem(Action a)
        {
            Task.Run(a);
        }
    }
}

namespace System.Text
{
    static class EncodingExtensions
    {
        public static string GetString(this Encoding e, byte[] bytes)
        {
            return "";
        }
    }
}

namespace System.IO
{
    public class FileLoadException : IOException
    {
    }
}


namespace System.Drawing
{
    public class Graphics
    {

    }
    public class Font
    {

    }
    class Bitmap
    {
        public Bitmap(object obj)
        {
        }
    }
    class Rectangle
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
        public Point Location { get; set; }

        public bool Contains(Point p)
        {
            return false;
        }
    }
    public class Point
    {
        public int X;
        public int Y;
        public Point() { }
        public Point(int x, int y) { }

        public static Point operator +(Point p, Size s)
        {
            return new Point();
        }

        public static Point operator -(Point p, Size s)
        {
            return new Point();
        }
    }
    public class Size
    {
        public int Height;
        public int Width;

        public Size() { }
        public Size(int x, int y) { }
    }
    class Brush
    {
    }
    class Brushes
    {
        public static Brush Red;
        public static Brush Black;
    }
    public class Color
    {
        public static Color White = new Color() { color = Xamarin.Forms.Color.White };

        public static Color Red = new Color() { color = Xamarin.Forms.Color.Red };

        public static Color Green = new Color() { color = Xamarin.Forms.Color.Green };

        public static Color Blue = new Color() { color = Xamarin.Forms.Color.Blue };

        public static Color Black = new Color() { color = Xamarin.Forms.Color.Black };

        /// <summary>
        /// Scales each 0–255 channel to the 0–1 range that Xamarin.Forms.Color takes, so 255
        /// becomes 1.0 and 128 becomes about 0.502.
        /// </summary>
        public static Color FromRgb(int r, int g, int b)
        {
            return new Color() { color = new Xamarin.Forms.Color(r / 255.0, g / 255.0, b / 255.0) };
        }

        /// <summary>
        /// Alpha is the first argument here but is passed last, because the Xamarin.Forms.Color
        /// constructor takes red, green, blue and then alpha; a = 0 is fully transparent.
        /// </summary>
        public static Color FromArgb(int a, int r, int g, int b)
        {
            return new Color() { color = new Xamarin.Forms.Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0) };
        }

        public static Color FromArgb(int r, int g, int b)
        {
            return new Color() { color = new Xamarin.Forms.Color(r / 255.0, g / 255.0, b / 255.0) };
        }
        Xamarin.Forms.Color color;
        [CLSCompliant(false)]
        public Xamarin.Forms.Color XFColor
        {
            get { return color; }
        }
    }
}

namespace System.ComponentModel
{
    [AttributeUsage(AttributeTargets.All)]
    class DesignerSerializationVisibility : System.Attribute
    {
        public const int Hidden = 0;
        public DesignerSerializationVisibility(int a) { }
    }


    public class Component : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Subclasses override this: disposing is true when the call comes through Dispose() and
        /// false when it comes from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        ~Component()
        {
            Dispose(false);
        }
    }
}
