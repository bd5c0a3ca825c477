// Stand-in for the maker's UI library (Valmebex.UILibrary.Wpf): drawing a WPF element to a bitmap.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Valmebex.UILibrary.Wpf
{
    public static class RenderExtensions
    {
        /// <summary>
        /// Draws an element, at the size it has been arranged to, to a bitmap.
        /// </summary>
        public static BitmapSource RenderToBitmap(this FrameworkElement element)
        {
            var bitmap = new RenderTargetBitmap((int)element.ActualWidth, (int)element.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            return bitmap;
        }
    }
}
