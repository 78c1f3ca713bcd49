/*
 * Static front for platform-specific screenshot and image conversion, forwarding each call to the
 * INatives implementation resolved once from DependencyService.
 */
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PelvoTia
{
    public static class Natives
    {
        static INatives INatives;

        static Natives()
        {
            INatives = DependencyService.Get<INatives>();
        }

        public static Task<PlatformImage> MakeScreenshot(object view = null)
        {
            // A null view selects the platform overload taking no view.
            if(view == null)
            {
                return INatives.MakeScreenshot();
            }
            else
            {
                return INatives.MakeScreenshot(view);
            }
        }

        public static Task<Stream> ConvertImageToPng(PlatformImage image)
        {
            return INatives.ConvertImageToPng(image);
        }

        public static PlatformImage ConvertBufferToImage(byte[] buffer, int w, int h)
        {
            return INatives.ConvertBufferToImage(buffer, w, h);
        }
    }

    /// <summary>
    /// Opaque platform image handle; the protected constructor allows only derived platform types.
    /// </summary>
    public abstract class PlatformImage
    {
        protected PlatformImage()
        {
        }
    }
}
