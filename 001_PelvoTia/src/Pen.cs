using Xamarin.Forms;


namespace PelvoTia
{
    /// <summary>
    /// A pen always strokes. Pen() passes Transparent and width 0 explicitly, which matches the
    /// empty Paint defaults.
    /// </summary>
    public class Pen: Paint
    {
        /// <summary>
        /// Initializes a <see cref="Pen"/> instance with the specified color and width.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <param name="lineWidth">The line width.</param>
        public Pen(Color color, double lineWidth) : base(color, lineWidth)
        {
        }

        /// <summary>
        /// Initializes an empty <see cref="Pen"/> instance.
        /// </summary>
        public Pen(): base(Color.Transparent, 0)
        {
        }

      

        #region overridden members of Paint

        /// <summary>
        /// Reads always return Stroke, whatever a caller assigns to FillStyle.
        /// </summary>
        public override Paint.Style FillStyle {
            get {
                return Paint.Style.Stroke;
            }
        }

        #endregion
    }
}
