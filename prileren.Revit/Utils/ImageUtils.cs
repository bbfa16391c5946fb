/*
 * Loads an image embedded in this assembly as a frozen bitmap and returns null when no resource
 * has the given name.
 */
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace prileren.Revit.Utils;

internal static class ImageUtils
{
    public static ImageSource? LoadEmbeddedImage(string resourcePath)
    {
        using var stream = Assembly.GetExecutingAssembly()
            .GetManifestResourceStream(resourcePath);
        if (stream == null) return null;
        var image = new BitmapImage();
        image.BeginInit();
        image.StreamSource = stream;
        // OnLoad reads the whole image during EndInit, which is needed because the stream is
        // disposed as soon as the method returns.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.EndInit();
        // Freezing makes the image read-only so that it can be used from other threads.
        image.Freeze();
        return image;
    }
}
