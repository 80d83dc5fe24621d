/*
 * Turns a bool busy flag into a button caption: "Stop" while busy, "Close" otherwise; a value that
 * is not a bool fails the cast.
 */
namespace DatabaseSizeEstimator
{
    using System;
    using System.Globalization;

    using EvneNo.Converters;

    public class IsBusyToCloseButtonTitleConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(bool)value)
            {
                return "Close";
            }
            else
            {
                return "Stop";
            }
        }
    }
}
