using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


namespace PelvoTia.Droid
{
    /// <summary>
    /// Screenshots of the screen or of a view as bitmaps, and bitmaps as PNG.
    /// </summary>
    public class Natives : INatives
    {
        public Task<PlatformImage> MakeScreenshot()
        {
            var root = MainActivity.Current.Window.DecorView;
            return Task.FromResult<PlatformImage>(Draw(root, root.Width, root.Height));
        }

        /// <summary>
        /// A Forms view is drawn by its renderer, at its size in pixels; an Android view as it is.
        /// </summary>
        public Task<PlatformImage> MakeScreenshot(object view)
        {
            if (view is VisualElement element)
            {
                var renderer = Platform.GetRenderer(element) ?? Platform.CreateRendererWithContext(element, MainActivity.Current);
                float density = MainActivity.Current.Resources.DisplayMetrics.Density;
                return Task.FromResult<PlatformImage>(Draw(renderer.View, (int)(element.Width * density), (int)(element.Height * density)));
            }
            var native = (Android.Views.View)view;
            return Task.FromResult<PlatformImage>(Draw(native, native.Width, native.Height));
        }

        private static BitmapImage Draw(Android.Views.View view, int width, int height)
        {
            var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            canvas.DrawColor(Android.Graphics.Color.White);
            view.Draw(canvas);
            return new BitmapImage(bitmap);
        }

        /// <summary>
        /// The buffer holds RGBA bytes, row by row from the top.
        /// </summary>
        public PlatformImage ConvertBufferToImage(byte[] buffer, int w, int h)
        {
            var colors = new int[w * h];
            for (int i = 0; i < colors.Length; i++)
                colors[i] = buffer[4 * i + 3] << 24 | buffer[4 * i] << 16 | buffer[4 * i + 1] << 8 | buffer[4 * i + 2];
            return new BitmapImage(Bitmap.CreateBitmap(colors, w, h, Bitmap.Config.Argb8888));
        }

        public Task<Stream> ConvertImageToPng(PlatformImage image)
        {
            var stream = new MemoryStream();
            ((BitmapImage)image).Bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
            stream.Position = 0;
            return Task.FromResult<Stream>(stream);
        }
    }

    public class BitmapImage : PlatformImage
    {
        public BitmapImage(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }
}
