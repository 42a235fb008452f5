/*
 * Converts WPF bitmaps to PNG bytes and back.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace US.Todo
{
    public static class BitmapHelper
    {
        public static byte[] BitmapSourceToByteArray(BitmapSource source)
        {
            // PNG keeps the pixels lossless.
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                // Encodes one frame as PNG into memory and returns its bytes.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns a frozen image, usable on any thread.
        /// </summary>
        public static BitmapSource ByteArrayToBitmapImage(byte[] bytes)
        {
            BitmapImage image = new BitmapImage();
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                image.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the stream can be disposed
                // right after.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
            }
            // Freeze makes the image read-only once loading has finished.
            image.Freeze();
            return image;
        }
    }
}
