using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace com.garvilin.WeatherTyping.WTEditor.view
{
    /// <summary>
    /// Shows a length in key units (46 px each): as a width, or as a left margin when bound to a
    /// Thickness.
    /// </summary>
    public class KeyUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double px = (double)value * 46.0d;
            return targetType == typeof(Thickness) ? new Thickness(px, 0, 0, 0) : px;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
