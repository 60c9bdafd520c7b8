/*
 * Inverts a bool for one-way bindings: a bool value for a bool target is negated, so true gives
 * false. Any other value type or target type gives null, and ConvertBack throws.
 */
using System;
using System.Windows.Data;
namespace BlobExplorer
{
    public class NotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((targetType == typeof(bool)) && (value.GetType() == typeof(bool)))
            {
                return !(bool)value;
            }
            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
