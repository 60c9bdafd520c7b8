/*
 * Tells whether a value is non-null when the target type is bool, so any object gives true and
 * null gives false. Other target types give null, and ConvertBack throws.
 */
using System;
using System.Windows.Data;

namespace BlobExplorer
{
    public class NullToBooleanConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == typeof(bool))
            {
                return (!(value == null));
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
