using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }

            // Embedded resources are looked up by full name, so Source must be the file name under
            // PelvoTia.Resources.
            string imageId = "PelvoTia.Resources." + Source;

            Type type = typeof(ImageResourceExtension);

            // Resolves in the assembly containing this type.
            return ImageSource.FromResource(imageId, type);
        }
    }
}
