using System;
using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// 1-dim transformation between values of data and the coordinate within the widget.
    /// </summary>
    /// <remarks>This implementation uses the floating point format Double only.</remarks>
    public struct Metric1D
    {
        #region Privates

        private double x0;
        /// <summary>
        /// The screen coordinate is x0 + value * dx, where value is taken as log10 when log is set.
        /// </summary>
        private double dx;
        private bool log;

        #endregion

        #region Properties

        /// <summary>
        /// true when the transformation has valid conversion factors.
        /// </summary>
        public bool Valid { get { return dx != 0 && !double.IsInfinity(dx); } }
        /// <summary>
        /// true if values are converted logarithmically.
        /// </summary>
        public bool Log { get { return log; } }

        #endregion

        #region Operator overloads

        public override bool Equals(object obj)
        {
            return obj is Metric1D && this == (Metric1D)obj;
        }

        public override int GetHashCode()
        {
            return x0.GetHashCode() ^ dx.GetHashCode() ^ log.GetHashCode();
        }

        /// <summary>
        /// Doubles are compared exactly, and GetHashCode combines the same three fields.
        /// </summary>
        public static bool operator ==(Metric1D left, Metric1D right)
        {
            return left.x0 == right.x0 && left.dx == right.dx && left.log == right.log;
        }

        public static bool operator !=(Metric1D left, Metric1D right)
        {
            return !(left == right);
        }

        #endregion

        #region Constructors

        public Metric1D(bool xAxis, Channel channel, bool polar, Size size)
            : this()
        {
            // A null channel leaves every field zero, so Valid is false.
            if (channel == null) 
                return;
            Range range = channel.ZoomedRange;
            log = channel.Conversion == Conversion.Log;
            if (log)
            {
                // avoid errors when actual channel data are zero or negative (ignoring negative values)
                range = new Range(range.Min > 1e-10 ? Math.Log10(range.Min) : -10, range.Max > 1e-10 ? Math.Log10(range.Max) : -10);
            }
            if (xAxis) // NOTE: y coordinate gets inverted for screen coordinates, i.e. top mouse pixel is minimum y!
            {
                double width = size.Width - 1;
                // Subtracting 1 puts the maximum on the last pixel. A size below 2 or an empty
                // range leaves dx at 0, so the metric is not Valid.
                if (width > 0 && range.Width != 0) dx = width / range.Width;
                else dx = 0;
                if (polar)
                {
                    dx /= 2; // only half of the coordinate range is used
                    // Puts the axis minimum (the polar origin) at the horizontal centre and the
                    // maximum at the right edge, so the left edge shows 2*Min-Max. Example: range
                    // 0..10 and width 201 give dx 10 and x0 100, so 0 maps to 100 and 10 maps to
                    // 200.
                    x0 = (range.Max - 2 * range.Min) * dx;
                }
                else
                {
                    x0 = -range.Min * dx;
                }
            }
            else
            {
                double height = size.Height - 1;
                if (height > 0 && range.Width != 0) dx = -height / range.Width;
                else dx = 0;
                if (polar) dx /= 2; // only half of the coordinate range is used
                // Because dx is negative, the maximum maps to the top pixel 0. In polar mode the
                // minimum lands at the vertical centre; otherwise it lands at the bottom pixel.
                x0 = -range.Max * dx;
            }
        }

        public Metric1D(bool xAxis, Range range, bool polar, Size size)
            : this()
        {
            // NOTE: You can't call this constructor with a logarithmically scaled range!
            if (xAxis) // NOTE: y coordinate gets inverted for screen coordinates, i.e. top mouse pixel is minimum y!
            {
                double width = size.Width - 1;
                if (width > 0 && range.Width != 0) dx = width / range.Width;
                else dx = 0;
                if (polar)
                {
                    dx /= 2; // only half of the coordinate range is used
                    x0 = (range.Max - 2 * range.Min) * dx;
                }
                else
                {
                    x0 = -range.Min * dx;
                }
            }
            else
            {
                double height = size.Height - 1;
                if (height > 0 && range.Width != 0) dx = -height / range.Width;
                else dx = 0;
                if (polar) dx /= 2; // only half of the coordinate range is used
                x0 = -range.Max * dx;
            }
        }

        #endregion

        #region Functions

        public double GetCoordinate(double value)
        {
            // This is the same clamp as the logarithmic range in the constructor, so values at or
            // below 1e-10 go to decade -10.
            value = log ? value > 1e-10 ? Math.Log10(value) : -10 : value;
            return x0 + value * dx;
        }

        public double GetValue(double coordinate)
        {
            double value = (coordinate - x0) / dx;
            // Returns 0 instead of dividing by a zero dx.
            return dx != 0 ? (log ? Math.Pow(10, value) : value) : 0;
        }

        #endregion
    }

    /// <summary>
    /// 2-dim transformation between values of data and the coordinate within the widget.
    /// </summary>
    public struct Metric2D
    {
        #region Privates

        private Metric1D x;
        private Metric1D y;
        private CoordinateSystem coordinateSystem;
        private double origin;

        #endregion

        #region Properties

        /// <summary>
        /// true when the transformation has valid conversion factors.
        /// </summary>
        public bool Valid { get { return x.Valid && y.Valid; } }
        public CoordinateSystem CoordinateSystem { get { return coordinateSystem; } }
        public bool Polar { get { return coordinateSystem == CoordinateSystem.PolarXTurnsLeft || coordinateSystem == CoordinateSystem.PolarYTurnsRight; } }

        #endregion

        #region Operator overloads

        public override bool Equals(object obj)
        {
            return obj is Metric2D && this == (Metric2D)obj;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ y.GetHashCode() ^ coordinateSystem.GetHashCode() ^ origin.GetHashCode();
        }

        public static bool operator ==(Metric2D left, Metric2D right)
        {
            return left.x == right.x && left.y == right.y && left.coordinateSystem == right.coordinateSystem 
                && left.origin == right.origin;
        }

        public static bool operator !=(Metric2D left, Metric2D right)
        {
            return !(left == right);
        }

        #endregion

        #region Constructors

        public Metric2D(Curve curve, Size size) : this()
        {
            if (curve == null || curve.Curves == null) return;
            // This must be set before Polar is read below.
            coordinateSystem = curve.Curves.CoordinateSystem;
            origin = curve.YAxis != null ? curve.YAxis.ZoomedRange.Min : 0;
            // In polar mode both screen axes show the radius, so the horizontal metric is also
            // built from the y axis. This makes x.Log match the y axis scaling, which the polar
            // functions rely on.
            x = new Metric1D(true, Polar ? curve.YAxis : curve.XAxis, Polar, size);
            y = new Metric1D(false, curve.YAxis, Polar, size);
        }

        public Metric2D(Range rangeX, Range rangeY, Size size) : this()
        {
            // you can't use this constructor with a polar coordinate system
            coordinateSystem = CoordinateSystem.Cartesian;
            origin = 0;
            // Polar is false here because coordinateSystem was set just before, so both axes use
            // the plain Cartesian layout.
            x = new Metric1D(true, rangeX, Polar, size);
            y = new Metric1D(false, rangeY, Polar, size);
        }

        #endregion

        #region Functions

        public Point GetLocation(double xValue, double yValue)
        {
            return GetLocation(xValue, yValue, false);
        }

        // NOTE: If polarAsOrtho = true, the input coordinates are interpreted cartesian, if it is false, they are interpreted polar.
        public Point GetLocation(double xValue, double yValue, bool polarAsOrtho)
        {
            if (Polar && !polarAsOrtho)
            {
                // The radius counts decades from the origin, and the result stays in value space.
                // GetCoordinate's log10 then turns it into an offset from the centre. Example:
                // origin 1, yValue 100 and angle 0 give xValue 100 and yValue 1.
                if (x.Log) // x is converted logarithmically, y is the radius from the origin, but not the absolute coordinate!
                {
                    double distance = Math.Log10(yValue / origin);
                    if (origin != 0 && distance < 0) distance = 0;
                    double phi = xValue / 180.0 * Math.PI;
                    // Angles are in degrees. PolarXTurnsLeft counts them counterclockwise from the
                    // positive x direction, and PolarYTurnsRight counts them clockwise from the
                    // top.
                    switch (CoordinateSystem)
                    {
                        case CoordinateSystem.PolarXTurnsLeft:
                            xValue = origin * Math.Pow(10, distance * Math.Cos(phi));
                            yValue = origin * Math.Pow(10, distance * Math.Sin(phi));
                            break;
                        case CoordinateSystem.PolarYTurnsRight:
                            xValue = origin * Math.Pow(10, distance * Math.Sin(phi));
                            yValue = origin * Math.Pow(10, distance * Math.Cos(phi));
                            break;
                    }
                }
                else // y is the radius from the origin, but not the absolute coordinate!
                {
                    double distance = yValue - origin;
                    // Values below a nonzero origin collapse onto the centre. With origin 0, a
                    // negative radius is kept and the point lands on the opposite side.
                    if (origin != 0 && distance < 0) distance = 0;
                    double phi = xValue / 180.0 * Math.PI;
                    switch (CoordinateSystem)
                    {
                        case CoordinateSystem.PolarXTurnsLeft:
                            xValue = origin + distance * Math.Cos(phi);
                            yValue = origin + distance * Math.Sin(phi);
                            break;
                        case CoordinateSystem.PolarYTurnsRight:
                            xValue = origin + distance * Math.Sin(phi);
                            yValue = origin + distance * Math.Cos(phi);
                            break;
                    }
                }
            }
            return new Point(x.GetCoordinate(xValue), y.GetCoordinate(yValue));
        }

        public double GetXValue(Point location)
        {
            return GetXValue(location, false);
        }

        public double GetYValue(Point location)
        {
            return GetYValue(location, false);
        }

        // NOTE: x is interpreted cartesian, if polarAsOrtho = true, polar if false!
        public double GetXValue(Point location, bool polarAsOrtho)
        {
            if (Polar && !polarAsOrtho)
            {
                double dx = x.Log ? Math.Log10(x.GetValue(location.X) / origin) : (x.GetValue(location.X) - origin);
                // Both offsets use x.Log because in polar mode both metrics come from the same
                // channel.
                double dy = x.Log ? Math.Log10(y.GetValue(location.Y) / origin) : (y.GetValue(location.Y) - origin);
                switch (CoordinateSystem)
                {
                    case CoordinateSystem.PolarXTurnsLeft:
                        // The result is in degrees within -180..180 and undoes GetLocation's angle
                        // mapping.
                        return 180.0 / Math.PI * Math.Atan2(dy, dx);
                    case CoordinateSystem.PolarYTurnsRight:
                        return 180.0 / Math.PI * Math.Atan2(dx, dy);
                }
            }
            return x.GetValue(location.X);
        }

        // NOTE: y is interpreted cartesian, if polarAsOrtho = true, polar if false!
        public double GetYValue(Point location, bool polarAsOrtho)
        {
            if (Polar && !polarAsOrtho)
            {
                double dx = x.Log ? Math.Log10(x.GetValue(location.X) / origin) : (x.GetValue(location.X) - origin);
                double dy = x.Log ? Math.Log10(y.GetValue(location.Y) / origin) : (y.GetValue(location.Y) - origin);
                double d = Math.Sqrt(dx * dx + dy * dy);
                // The centre gives back the origin; otherwise the radius is added linearly or as
                // decades.
                return x.Log ? origin * Math.Pow(10, d) : origin + d;
            }
            return y.GetValue(location.Y);
        }

        public double MarkerToValue(double marker)
        {
            if (Polar && marker < origin)
            {
                // Mirrors the marker through the origin, in log space for log axes. Example:
                // origin 10 and marker 4 give 16 linear or 100/4 = 25 logarithmic.
                return y.Log ? Math.Pow(origin, 2) / marker : 2 * origin - marker;
            }
            return marker;
        }

        #endregion
    }
}
