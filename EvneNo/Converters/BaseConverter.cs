using System;
using System.Globalization;
using System.Windows.Data;

namespace EvneNo.Converters
{
    /// <summary>
    /// Base of the value converters; converting back is not supported unless a converter overrides it.
    /// </summary>
    public abstract class BaseConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
