// Plain stand-in for Android.Graphics: colors, paints, paths and a canvas that records what is drawn (lines,
// polylines with their points, rectangles, text) and, over a bitmap, also sets the pixels of lines and
// filled shapes; a bitmap that compresses to PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a = 255) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }

        public byte A, R, G, B;

        public static readonly Color Black = new Color(0, 0, 0), White = new Color(255, 255, 255), Transparent = new Color(0, 0, 0, 0);

        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public enum TypefaceStyle { Italic }

    public class Paint
    {
        public enum Style { Fill, Stroke }

        private Style style = Style.Fill;

        public Color Color { get; set; } = Color.Black;
        public bool AntiAlias { get; set; }
        public float StrokeWidth { get; set; }
        /// <summary>Text size in pixels.</summary>
        public float TextSize { get; set; } = 12;

        public void SetStyle(Style value) => style = value;

        public Style GetStyle() => style;

        /// <summary>Width of a text: the stand-in's glyphs are all 0.55 of the text size wide.</summary>
        public float MeasureText(string text) => (text ?? "").Length * TextSize * 0.55f;

        public override string ToString() => $"{style} {Color}" + (style != Style.Fill ? $" width {StrokeWidth:0.##}" : "");
    }

    public class Path
    {
        internal readonly List<List<(float X, float Y)>> Contours = new List<List<(float, float)>>();
        internal readonly List<bool> Closed = new List<bool>();

        public void MoveTo(float x, float y) { Contours.Add(new List<(float, float)> { (x, y) }); Closed.Add(false); }

        public void LineTo(float x, float y)
        {
            if (Contours.Count == 0)
                MoveTo(0, 0);
            Contours[Contours.Count - 1].Add((x, y));
        }

        public void Close() { if (Closed.Count > 0) Closed[Closed.Count - 1] = true; }
    }

    public class Rect
    {
        public int Left, Top, Right, Bottom;
        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    /// <summary>
    /// Records every drawing call in Operations, in the canvas' own coordinates (after Translate).
    /// </summary>
    public class Canvas
    {
        private readonly Bitmap bitmap;
        private (float X, float Y) offset;
        private readonly Stack<(float, float)> saved = new Stack<(float, float)>();

        public Canvas() { }

        public Canvas(Bitmap bitmap) { this.bitmap = bitmap; }

        /// <summary>One drawing call: its kind ("line", "path", "rect", "oval", "text", "color"), points, text, paint.</summary>
        public class Operation
        {
            public string Kind;
            public (float X, float Y)[] Points;
            public bool Closed;
            public string Text;
            public Paint Paint;

            public override string ToString() => Kind + (Text != null ? " \"" + Text + "\"" : "") + " "
                + (Points.Length > 8 ? Points.Length + " points from " + P(Points[0]) + " to " + P(Points[Points.Length - 1])
                    : string.Join(" ", Points.Select(P))) + (Closed ? " closed" : "") + (Paint != null ? " (" + Paint + ")" : "");

            private static string P((float X, float Y) p) => $"({p.X:0.#},{p.Y:0.#})";
        }

        public List<Operation> Operations { get; } = new List<Operation>();

        public int Save() { saved.Push(offset); return saved.Count; }

        public void Restore() => offset = saved.Pop();

        public void Translate(float dx, float dy) => offset = (offset.X + dx, offset.Y + dy);

        private void Add(string kind, Paint paint, bool closed, string text, params (float X, float Y)[] points)
        {
            points = points.Select(p => (p.X + offset.X, p.Y + offset.Y)).ToArray();
            Operations.Add(new Operation { Kind = kind, Points = points, Closed = closed, Text = text, Paint = paint });
            if (bitmap == null || paint == null)
                return;
            // Filled shapes use the even-odd rule, and each contour is filled on its own; Android
            // fills a path with the winding rule by default and treats all of its contours
            // together.
            if (closed && paint.GetStyle() != Paint.Style.Stroke)
                bitmap.FillPolygon(points, paint.Color);
            // Strokes set one-pixel lines, ignoring StrokeWidth and AntiAlias, and text sets no
            // pixels at all; Android draws strokes at their width and draws the glyphs.
            if (kind != "text" && (paint.GetStyle() != Paint.Style.Fill || !closed))
                for (int i = 1; i < points.Length + (closed ? 1 : 0); i++)
                    bitmap.Line(points[i - 1], points[i % points.Length], paint.Color);
        }

        public void DrawLine(float x1, float y1, float x2, float y2, Paint paint) => Add("line", paint, false, null, (x1, y1), (x2, y2));

        public void DrawPath(Path path, Paint paint)
        {
            for (int i = 0; i < path.Contours.Count; i++)
                Add("path", paint, path.Closed[i], null, path.Contours[i].ToArray());
        }

        public void DrawRect(float left, float top, float right, float bottom, Paint paint)
            => Add("rect", paint, true, null, (left, top), (right, top), (right, bottom), (left, bottom));

        /// <summary>
        /// An oval becomes a closed polygon of 32 points, one every 11.25 degrees around its
        /// centre, rather than Android's smooth ellipse.
        /// </summary>
        public void DrawOval(float left, float top, float right, float bottom, Paint paint)
            => Add("oval", paint, true, null, Enumerable.Range(0, 32).Select(i => ((left + right) / 2 + (right - left) / 2 * (float)Math.Cos(i * Math.PI / 16),
                (top + bottom) / 2 + (bottom - top) / 2 * (float)Math.Sin(i * Math.PI / 16))).ToArray());

        /// <summary>Text at its left end on the base line.</summary>
        public void DrawText(string text, float x, float y, Paint paint) => Add("text", paint, false, text, (x, y));

        /// <summary>
        /// The color replaces the bitmap's pixels, alpha included, whereas Android's drawColor
        /// blends it over them.
        /// </summary>
        public void DrawColor(Color color)
        {
            Operations.Add(new Operation { Kind = "color", Points = new (float, float)[0], Text = color.ToString() });
            bitmap?.Fill(color);
        }
    }

    public class Bitmap
    {
        public enum Config { Argb8888 }

        public enum CompressFormat { Png }

        private readonly int[] pixels;

        private Bitmap(int width, int height, int[] pixels) { Width = width; Height = height; this.pixels = pixels; }

        public int Width { get; }
        public int Height { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, new int[width * height]);

        /// <summary>Colors as ARGB ints, row by row.</summary>
        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config) => new Bitmap(width, height, (int[])colors.Clone());

        public int GetPixel(int x, int y) => pixels[y * Width + x];

        /// <summary>
        /// A pixel outside the bitmap is skipped without error here, whereas Android's setPixel
        /// throws for coordinates out of range.
        /// </summary>
        public void SetPixel(int x, int y, int argb) { if (x >= 0 && y >= 0 && x < Width && y < Height) pixels[y * Width + x] = argb; }

        internal void Fill(Color color) => Array.Fill(pixels, color.ToArgb());

        internal void Line((float X, float Y) a, (float X, float Y) b, Color color)
        {
            int n = (int)Math.Ceiling(Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y)));
            for (int i = 0; i <= n; i++)
                SetPixel((int)Math.Round(a.X + (b.X - a.X) * i / Math.Max(n, 1)), (int)Math.Round(a.Y + (b.Y - a.Y) * i / Math.Max(n, 1)), color.ToArgb());
        }

        /// <summary>Even-odd fill, sampled at pixel centres.</summary>
        internal void FillPolygon((float X, float Y)[] p, Color color)
        {
            for (int y = 0; y < Height; y++)
            {
                var xs = new List<float>();
                for (int i = 0; i < p.Length; i++)
                {
                    var (a, b) = (p[i], p[(i + 1) % p.Length]);
                    if ((a.Y <= y + 0.5f) != (b.Y <= y + 0.5f))
                        xs.Add(a.X + (y + 0.5f - a.Y) / (b.Y - a.Y) * (b.X - a.X));
                }
                xs.Sort();
                for (int i = 0; i + 1 < xs.Count; i += 2)
                    for (int x = (int)Math.Ceiling(xs[i] - 0.5f); x < xs[i + 1] - 0.5f; x++)
                        SetPixel(x, y, color.ToArgb());
            }
        }

        /// <summary>Writes an 8-bit RGBA PNG.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < Height; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < Width; x++)
                {
                    int c = GetPixel(x, y);
                    raw.Write(new[] { (byte)(c >> 16), (byte)(c >> 8), (byte)c, (byte)(c >> 24) });
                }
            }
            var data = new MemoryStream();
            using (var z = new ZLibStream(data, CompressionLevel.Optimal, true))
                raw.WriteTo(z);
            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(stream, "IHDR", BigEndian(Width).Concat(BigEndian(Height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            Chunk(stream, "IDAT", data.ToArray());
            Chunk(stream, "IEND", new byte[0]);
            return true;
        }

        private static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        private static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            s.Write(BigEndian(data.Length));
            s.Write(typed);
            s.Write(BigEndian((int)~crc));
        }
    }
}
