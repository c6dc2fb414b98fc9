/*
 * Maps a bound string to a Visibility for one-way bindings: null, empty or non-string values
 * collapse the element, and any other string shows it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Obrotro.MetaInstaller.UI.Common.Converters
{
    [ValueConversion(typeof(string), typeof(Visibility))]
    public sealed class StringToVisibilityConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A space-only string such as " " counts as non-empty and stays Visible, while a
            // non-string such as 5 becomes null through the cast and collapses.
            return string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
