/*
 * Declares the shared enums, interfaces and one delegate that the curve, evaluation and drawing
 * code builds on. These include option sets for curves, scales, storage and time, and contracts
 * for canvases, quantities, files, localization and platform services. Three enums carry [Flags],
 * so their members combine by bitwise OR. Canvas drawing is bracketed by StartDraw and FinishDraw,
 * as in SystoleDiastole: start, set Paint, draw, finish. Several interfaces redeclare inherited
 * read-only members with new to add setters or separate implementations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PelvoTia
{
    public enum ChangedEvent
    {
        None,
        Complete,
        Text,
        Range,
        Selection,
        Zoom,
        ChannelValue
    }

    /// <summary>
    /// Tangent only tests for Log: it applies log10 to x before its linear fit and raises 10 to the
    /// result afterwards, and leaves values unchanged for every other member.
    /// </summary>
    public enum Conversion
    {
        None,
        Square,
        Inv,
        InvSquare,
        Log
    }

    public enum CoordinateSystem
    {
        Cartesian,
        PolarXTurnsLeft,
        PolarYTurnsRight
    }

    /// <summary>
    /// Each member is its own bit, so marker shapes, line modes and options combine freely; for
    /// example Dots | Lines is 1 + 128 = 129.
    /// </summary>
    [Flags]
    public enum CurveStyles
    {
        None = 0,
        Dots = 1,
        Bars = 2,
        Squares = 4,
        Triangles = 8,
        Circles = 16,
        Diamonds = 32,
        AutoMarks = 64,
        Lines = 128,
        NGaps = 256,
        PGaps = 512,
        Bezier = 1024,
        Akima = 2048,
        Sinc = 4096,
        Measurement = 8192,
        Axes = 16384,
        Grayed = 32768,
        Rainbow = 65536
    }

    public enum CurvesSettingsLayout
    {
        Curve,
        Table
    }

    public enum DistanceMethod
    {
        Normal2D,
        Bar1D,
        XOnly
    }

    public enum GridStyle
    {
        None,
        Scale,
        Scope
    }

    /// <summary>
    /// Paint is write-only, so a caller cannot read back the current paint and must set it before
    /// each drawing call that depends on it.
    /// </summary>
    public interface ICanvas
    {
        bool AutoScale { get; set; }
        Paint Paint { set; }
        double ScalingFactor { get; }
        Size Size { get; }
        bool Disposed { get; }
        void Clear();
        void DrawEllipse(Rectangle r);
        void DrawLine(Point p1, Point p2);
        void DrawLines(Point[] p);
        void DrawLines(Point[] p, int offset, int count);
        void DrawPolygon(Point[] p);
        void DrawRectangle(Rectangle r);
        void FinishDraw();
        void StartDraw();
        void Invalidate();
        bool Valid { get; }
    }

    public interface IChangedItem
    {
        event EventHandler<ChangedEventArgs> Changed;
    }

    public interface IDeviceControl
    {
        void KeepScreenOn(bool on);
    }

    public interface IDisposedEvent : IDisposable
    {
        event EventHandler Disposed;
    }

    /// <summary>
    /// The new modifier re-declares IQuantity's getters with setters; a single public read/write
    /// property on an implementing class satisfies both the inherited and the re-declared member.
    /// </summary>
    public interface IEditQuantity : IQuantity
    {
        new string Name { get; set; }
        new string Symbol { get; set; }
        new string Unit { get; set; }
        new double Min { get; set; }
        new double Max { get; set; }
        new int Dec { get; set; }
        bool DecEnabled { get; }
    }

    public interface IFileCreator
    {
        StorageOptions StorageOptions { get; }
        StorageOptions DefaultStorageOption { get; }
        MobileLabFile CreateFile(string fileName, StorageOptions storage);
        /// <summary>
        /// The increment callback defaults to null, so an implementation has to handle calls that
        /// pass no progress callback.
        /// </summary>
        Task<IList> GetFiles(StorageOptions storage, string filter, bool group, Action<double> increment = null);
        char Separator(StorageOptions storage);
    }

    public interface IFileGroup : IList
    {
        string FolderName { get; set; }
    }

    public interface IKeyboardStateListener
    {
        bool IsOverlay { get; }
        bool IsVisible { get; }
        double Top { get; }
        double Height { get; }
        event EventHandler<KeyboardStateChangedEventArgs> IsVisibleChanged;
    }

    public interface ILocalize
    {
        CultureInfo[] GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }

    public interface INatives
    {
        Task<PlatformImage> MakeScreenshot();
        Task<PlatformImage> MakeScreenshot(object view);
        PlatformImage ConvertBufferToImage(byte[] buffer, int w, int h);
        Task<Stream> ConvertImageToPng(PlatformImage image);
    }

    /// <summary>
    /// StartDraw and FinishDraw are redeclared with new, so a call through an ICanvas reference
    /// binds to the ICanvas member and a call through IOpenGLCanvas binds to this one. One public
    /// method can serve both, or explicit implementations can split them.
    /// </summary>
    public interface IOpenGLCanvas : ICanvas
    {
        void Init();
        event EventHandler Invalidated;
        Action Display { get; set; }
        Size FormsSize { get; set; }
        void SetObject(object o);
        new void StartDraw();
        new void FinishDraw();
        PanelOpenGL Panel { get; set; }
        void Draw();
        Task<PlatformImage> MakeScreenShotAsync();
    }

    public interface IPanel
    {
        ICanvas Canvas { get; }
        event EventHandler RedrawRequested;
        Rectangle Bounds { get; }
    }

    public interface IParser
    {
        string Formula { get; set; }
        string MathFormula { get; }
        int ErrorPosition { get; }
        double Value { get; set; }
        bool IsConstant { get; }
        event EventHandler FormulaParsed;
    }

    public interface IQuantity : IText
    {
        string Name { get; }
        string Symbol { get; }
        string ToolTipText { get; }
        string Unit { get; }
        double Min { get; }
        double Max { get; }
        double Scale { get; }
        int Dec { get; }
        bool DecForAll { get; }
        bool Binary { get; }
        double Value { get; }
        Color ValueColor { get; }
        string ValueText { get; }
        bool OverRange { get; }
        IQuantity DefaultXQuantity { get; }
        bool IsFft { get; }
        bool IsMcaX { get; }
        bool IsMcaY { get; }
        bool IsManualParameter { get; }
        bool Visible { get; }
        event EventHandler NameChanged;
        event EventHandler SymbolChanged;
        event EventHandler TextChanged;
        event EventHandler RangeChanged;
        event EventHandler ValueChanged;
    }

    public interface IQuantitySetting
    {
        object Quantity { get; set; }
    }

    /// <summary>
    /// Like IEditQuantity, this adds setters to the range and decimals of IQuantity through new,
    /// without making name, symbol or unit editable.
    /// </summary>
    public interface IRangeQuantity : IQuantity
    {
        new double Min { get; set; }
        new double Max { get; set; }
        new int Dec { get; set; }
    }

    public interface ISelectedTreeNode
    {
        bool Selected { get; set; }
        bool SelectableInAddition { get; }
    }

    public interface ISharing
    {
        void ShareFile(MobileLabFile file, string title);
    }

    public interface IShowInvalidMark
    {
        bool ShowInvalidMark { get; }
    }

    public interface IText
    {
        string Text { get; }
    }

    public interface IToggleCommand
    {
        void ToggleTo(string viewName, int autoScrollDelay = 0);
    }

    public interface ITreeNodeColor
    {
        Color Color { get; }
    }

    public interface IVersion
    {
        string VersionString { get; }
    }

    /// <summary>
    /// Follows the sender-plus-arguments shape of EventHandler, with PropertyDictChangedEventArgs
    /// as the argument type.
    /// </summary>
    public delegate void PropertyDictChangedEventHandler(object sender, PropertyDictChangedEventArgs e);

    public enum RangeExtend
    {
        Linear,
        LinearIncludingZero,
        Log
    }

    public enum RangeMouseMove
    {
        None,
        Offset,
        Zoom
    }

    /// <summary>
    /// The values are set explicitly and are not 0 to 3 in declaration order, so code must compare
    /// with the members rather than rely on ordinal positions.
    /// </summary>
    public enum ScaleOrientation
    {
        Bottom = 0,
        Top = 180,
        Left = 270,
        Right = 90
    }

    /// <summary>
    /// XScales | YScales is 3, so a value that holds both is tested with a mask or HasFlag, not
    /// with equality to one member.
    /// </summary>
    [Flags]
    public enum Scales
    {
        None = 0,
        XScales = 1,
        YScales = 2
    }

    public enum SettingEntryType
    {
        Label,
        Button
    }

    /// <summary>
    /// Value 32 is unused, so Temp is 64. A single StorageOptions value, such as
    /// IFileCreator.StorageOptions, can hold several locations at once.
    /// </summary>
    [Flags]
    public enum StorageOptions
    {
        None = 0,
        ExternalPublic = 1,
        External = 2,
        Internal = 4,
        ICloud = 8,
        WebDav = 16,
        Temp = 64,
        Shared = 128
    }

    public enum TimeChannelType
    {
        None,
        N,
        T
    }

    public enum TimeScale
    {
        None,
        MilliSec,
        Min,
        Hour,
        Kilo
    }
}
