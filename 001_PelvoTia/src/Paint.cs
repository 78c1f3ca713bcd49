using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// Base class for both Pen and Brush.
    /// </summary>
    public class Paint
    {
        public Xamarin.Forms.Color FillColor { get; set; }

        /// <summary>
        /// Initializes a <see cref="Paint"/> instance with the specified color and width.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <param name="lineWidth">The line width.</param>
        public Paint(Color color, double lineWidth) : this()
        {
            // This is a stroke-only paint. FillColor keeps the Transparent default set by this().
            StrokeColor = color;
            LineWidth = lineWidth;
            FillStyle = Style.Stroke;
        }

        /// <summary>
        /// This is a fill-only paint. StrokeColor stays Transparent and LineWidth stays 0 from the
        /// parameterless constructor.
        /// </summary>
        public Paint(Color color) : this()
        {
            FillColor = color;
            FillStyle = Style.Fill;
        }

        /// <summary>
        /// Initializes an empty <see cref="Paint"/> instance.
        /// </summary>
        public Paint()
        {
            // These defaults describe a paint that draws nothing: both colors are transparent and
            // the width is zero.
            FillColor = Color.Transparent;
            StrokeColor = Color.Transparent;
            LineWidth = 0;
            FillStyle = Style.Stroke;
        }

        /// <summary>
        /// The style of the border (FillStyle == Style.Stroke), or the specified color to paint within the shape (FillStyle == Style.Fill).
        /// </summary>
        public virtual Style FillStyle { get; set; }
        /// <summary>
        /// The line width to stroke the shape with (used only when FillStyle == FillStroke).
        /// </summary>
        /// <value>The width of the line.</value>
        public double LineWidth { get; set; }

        /// <summary>
        /// Gets or sets the color to stroke the shape with (used only when FillStyle == FillStroke).
        /// </summary>
        /// <value>The color of the stroke.</value>
        public Xamarin.Forms.Color StrokeColor { get; set; }

        /// <summary>
        /// No constructor here picks FillStroke, so it has to be assigned explicitly.
        /// </summary>
        public enum Style { Stroke, Fill, FillStroke }
    }
}
