using System;
using System.Globalization;
using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// Negates a bool in both directions, e.g. to show a view while a flag is off.
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }
    }
}
