/*
 * Turns a System.Drawing.Icon from a binding into a WPF ImageSource, in one direction only. The
 * icon is drawn to a GDI+ bitmap, and that bitmap's GDI handle backs a new BitmapSource. The
 * handle and the bitmap are then released, and ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelsaVia.bind
{
    [ValueConversion(typeof(System.Drawing.Icon), typeof(ImageSource))]
    public class IconConverter : IValueConverter 
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
           
            // The cast throws unless the bound value is an Icon.
            Icon icon = (Icon)value;
            Bitmap bitmap = icon.ToBitmap();
            // GetHbitmap allocates a GDI object that the caller must free, which is why
            // DeleteObject is imported.
            IntPtr hBitmap = bitmap.GetHbitmap();
            ImageSource wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // The image source holds its own copy of the pixels.
            DeleteObject(hBitmap);
            bitmap.Dispose();
            return wpfBitmap;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
