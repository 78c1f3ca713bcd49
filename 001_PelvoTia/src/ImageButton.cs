using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// Button with a squared form with preset height and width of 50 px.
    /// </summary>
    public class ImageButton : Button
    {
        public ImageButton()
        {
            // Fixed 50 by 50 request keeps the button square.
            WidthRequest = 50.0;
            HeightRequest = 50.0;
        }
    }
}
