/*
 * Turns a bound string into a BitmapImage loaded from that string as a relative URI, for one-way
 * WPF bindings; a null value gives null, and ConvertBack always throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows;

namespace SelmeTro
{
    public class CImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value == null)
                {
                    return null;
                }
            }
            catch
            { }

            // The value must be a string; any other type makes this cast throw.
            BitmapImage img = new BitmapImage(new Uri((String)value, UriKind.Relative));
            return img;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("The method or operation is not implemented.");
        }
    }
}
