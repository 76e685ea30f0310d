/*
 * WPF binding converters that turn bound values into numbers or brushes. ProgressConvert yields a
 * double, minus an optional numeric parameter. WidthConver subtracts a fixed 120. ImageConvert
 * wraps a bitmap in an ImageBrush. Each ConvertBack returns its value unchanged, so a two-way
 * binding writes back the UI value as it is.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
namespace PelsaVia.mySystem
{
    class ProgressConvert : System.Windows.Data.IValueConverter
    {
        //convert()方法转化为数值的时候调用，将数据对象传输到UI目标源时，程序自动调用 ConvertBack()方法传回数据源。
        public object Convert(object value, Type typeTarget, object param, System.Globalization.CultureInfo cultrue)
        {
            //在UI画面上显示时，程序自动调用
            string text = value.ToString();
            if (text.Length == 0) return 0d;
            double result = System.Convert.ToDouble(value);
            if (param != null)
                result -= double.Parse(param as string);
            return result;
        }

        // 将UI目标的值传回数据源
        public object ConvertBack(object value, Type typeTarget, object param, System.Globalization.CultureInfo cultrue)
        {
            return value;
        }
    }

    class WidthConver : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type typeTarget, object param, System.Globalization.CultureInfo cultrue)
        {
            //在UI画面上显示时，程序自动调用
            string text = value.ToString();
            // An empty value falls back to 500, which matches the result for an input of 620.
            if (text.Length == 0) return 500.0d;
            // Example: a bound width of 800 gives 680.
            return System.Convert.ToDouble(value) - 120.0d;
        }

        public object ConvertBack(object value, Type typeTarget, object param, System.Globalization.CultureInfo cultrue)
        {
            return value;
        }
    }

    class ImageConvert : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type typeTarget, object param, System.Globalization.CultureInfo cultrue)
        {
            // A brush is built for every target type except BitmapSource; a BitmapSource target
            // gets null. A value that is not a BitmapSource reaches the ImageBrush constructor as
            // null.
            if (typeTarget != typeof(System.Windows.Media.Imaging.BitmapSource))//如果目标类型不等于位图资源类型
            {
                //变成笔刷形式
                BitmapSource b = value as BitmapSource;
                ImageBrush ib = new ImageBrush(b);//画刷
                return ib;
            }
            return null;
        }
        public object ConvertBack(object value, Type typeTarget, object param, System.Globalization.CultureInfo cultrue)
        {
            return value;
        }
    }
}
