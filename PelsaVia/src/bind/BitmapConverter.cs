using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Media.Imaging;
using PelsaVia.Properties;

namespace PelsaVia.bind
{
    [ValueConversion(typeof(System.Drawing.Bitmap), typeof(System.Windows.Media.ImageSource))]
    public class BitmapConverter : IValueConverter
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value passes this cast; any other non-Bitmap type throws
            // InvalidCastException.
            Bitmap bitmap = (Bitmap)value;
            ImageSource imageSource;
            IntPtr hBitmap;
            if (bitmap != null)
            {
                hBitmap = bitmap.GetHbitmap();
                imageSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                
            }
            else
            {
                // A null value falls back to the deficon resource, so a bound image always gets a
                // source. That bitmap is made for this call only and released after it.
                bitmap = Resources.deficon;
                hBitmap = bitmap.GetHbitmap();
                imageSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                bitmap.Dispose();
             }
            // The image source holds its own copy of the pixels, so the GDI bitmap is deleted.
            DeleteObject(hBitmap);
            return imageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only, so bindings using this converter must not write back.
            throw new NotImplementedException();
        }
    }
}
