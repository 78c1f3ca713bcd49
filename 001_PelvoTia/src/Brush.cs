using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// Defines the color and pattern used to draw shapes and other objects.
    /// </summary>
    public class Brush: Paint
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PelvoTia.Brush"/> class with the specified color.
        /// </summary>
        public Brush (Color color): base(color)
        {
        }

        /// <summary>
        /// Initializes an empty instance of the <see cref="PelvoTia.Brush"/> class with <see cref="Xamarin.Forms.Color.Transparent"/>.
        /// </summary>
        public Brush (): base(Color.Transparent)
        {
        }

      
        #region overridden members of Paint

        /// <summary>
        /// Reads always return Fill. The base constructors still store Stroke through the inherited
        /// setter, but that value is never seen.
        /// </summary>
        public override Paint.Style FillStyle {
            get {return Paint.Style.Fill;}
        }

        #endregion
    }
}
