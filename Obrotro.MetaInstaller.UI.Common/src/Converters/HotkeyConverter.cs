using System;
using System.Globalization;
using System.Windows.Data;
using Obrotro.Console.Common;

namespace Obrotro.MetaInstaller.UI.Common.Converters
{
    /// <summary>
    ///     A HotkeyConverter represents a converter that converts localized or non-localized
    ///     text with command shortcuts '_' into a localized or non-localized access key of
    ///     one character.  This access key can be used to support automation.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public sealed class HotkeyConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                string text = value.ToString();
                // Only the first underscore counts. "_Next" gives "N", and "Save_" gives an empty
                // key because nothing follows the underscore.
                int underscoreIndex = text.IndexOf('_');
                // The upper bound guarantees one character exists after the underscore, so
                // Substring cannot run past the end.
                if (underscoreIndex >= 0 && underscoreIndex <= text.Length - 2)
                {
                    return text.Substring(underscoreIndex + 1, 1);
                }
            }

            return string.Empty;
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is one-way only, so any two-way binding fails here.
            throw new ArgumentException(
                string.Format(CultureInfo.InvariantCulture, "For use with AutomationProperties.AccessKey only"));
        }
    }
}
