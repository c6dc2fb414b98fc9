/*
 * Binds an enum property to a group of radio buttons: each button passes its own enum value as the
 * parameter, shows as checked when the bound value equals it, and writes that value back only when
 * checked.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Licensing.UI.Common.Utilities
{
    [ValueConversion(typeof(Enum), typeof(bool))]
    class EnumToRadioButtonBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                CultureInfo culture)
        {
            // When a button is unchecked, Binding.DoNothing leaves the source alone, so the value
            // just written by the newly checked button is not overwritten.
            if (!value.Equals(true))
                return Binding.DoNothing;

            return parameter;
        }
    }
}
