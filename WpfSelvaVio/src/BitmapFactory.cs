using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Creates the bitmaps the scene canvases draw their background on.
    /// </summary>
    public static class BitmapFactory
    {
        /// <summary>
        /// A transparent 96 dpi Pbgra32 bitmap; a size below one pixel gives one pixel.
        /// </summary>
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(Math.Max(1, pixelWidth), Math.Max(1, pixelHeight), 96, 96, PixelFormats.Pbgra32, null);
        }
    }
}
