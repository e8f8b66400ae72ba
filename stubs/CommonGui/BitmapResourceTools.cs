// Stand-in for the missing CommonGui library: only the members this program calls.
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CommonGui
{
    /// <summary>
    /// Loads pictures from files and pack URIs.
    /// </summary>
    public static class BitmapResourceTools
    {
        /// <summary>
        /// Folder of this library's own pictures, where the fallback pictures are looked up.
        /// </summary>
        private const string OwnImagesUri = "pack://application:,,,/CommonGui;component/Images/";

        /// <summary>
        /// Loads a picture file completely, so the file is not kept open. Throws if it cannot be read.
        /// </summary>
        public static BitmapImage GetImage(string fileName)
        {
            var image = new BitmapImage();
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Loads the picture at the URI; if that fails, the picture of this library named by
        /// <paramref name="fallbackImageName"/>; null if both fail.
        /// </summary>
        public static ImageSource GetImageSourceFromUri(Uri uri, string fallbackImageName)
        {
            return TryLoad(uri) ?? (string.IsNullOrEmpty(fallbackImageName) ? null : TryLoad(new Uri(OwnImagesUri + fallbackImageName)));
        }

        private static ImageSource TryLoad(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = uri;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception ex) when (ex is IOException || ex is NotSupportedException || ex is UriFormatException || ex is InvalidOperationException)
            {
                return null;
            }
        }
    }
}
