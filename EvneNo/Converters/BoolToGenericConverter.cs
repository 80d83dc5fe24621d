/*
 * Converts a bool binding value into one of two configurable objects and maps those objects back
 * to true or false; a null value in either direction yields DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;

namespace EvneNo.Converters
{
    /// <summary>
    /// Maps a bool to TrueValue or FalseValue; the default constructor leaves both unset so binding
    /// falls back.
    /// </summary>
    public class BoolToGenericConverter : BaseConverter
    {
        public BoolToGenericConverter()
        {
            TrueValue = FalseValue = DependencyProperty.UnsetValue;
        }

        public BoolToGenericConverter(object trueValue, object falseValue)
        {
            TrueValue = trueValue;
            FalseValue = falseValue;
        }

        public object TrueValue { get; set; }
        public object FalseValue { get; set; }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value, such as an empty bool? source, returns UnsetValue rather than either
            // configured value.
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // Only an exact bool is accepted; a non-bool throws instead of falling back.
            if (value.GetType() != typeof(bool))
            {
                throw new InvalidOperationException("The value must be a boolean.");
            }

            if ((bool) value == false)
            {
                return FalseValue;
            }
            else
            {
                return TrueValue;
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // The target type is checked before any comparison, so binding back to a property that
            // is not bool or bool? throws even when value matches.
            if (targetType != typeof(bool) && targetType != typeof(bool?))
            {
                throw new InvalidOperationException("The target must be a boolean.");
            }

            // TrueValue is tested first, so when both configured values are equal a match returns
            // true.
            if (Equals(value, TrueValue))
            {
                return true;
            }
            else if (Equals(value, FalseValue))
            {
                return false;
            }
            else
            {
                // A value matching neither configured value returns UnsetValue rather than a bool.
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
