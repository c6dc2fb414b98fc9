using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;
using Obrotro.Console.Common;

namespace Obrotro.MetaInstaller.UI.Common.Converters
{
    /// <summary>
    /// This converter is to strip hotkey xaml reservered keys from AutomationProperties.Name.
    /// In xaml control content accepts shortcutKeys - text__content , typing _key in
    /// AutomationProperties.Name screws up the text display and so we need this.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public sealed class HotkeyRemoverTextConverter : IValueConverter
    {
        /// <summary>
        /// This matches a parenthesised access key only at the very end, with optional whitespace
        /// inside the parentheses. The space before "(" is not part of the match, so "Install (_I)"
        /// becomes "Install " with the trailing space kept.
        /// </summary>
        private const string ShortcutPattern = @"\(\s*_.\s*\)$";

        // strip resharvered keys at the end of the text to be spoken via screen readers.
        private static readonly Regex FindShortcutKey =
            new Regex(ShortcutPattern, RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // UnsetValue lets the binding fall back to its FallbackValue or the property
                // default.
                return System.Windows.DependencyProperty.UnsetValue;
            }

            var text = value.ToString();
            var result = text;
            // When the trailing form matches, other underscores stay: "A_B (_N)" becomes "A_B ".
            // Otherwise something like "_Back" is handled by the branch below.
            if (FindShortcutKey.IsMatch(text))
            {
                result = FindShortcutKey.Replace(text, "");
            }
            else
            {
                result = result.RemoveCharacters("_"); // remove all underscores.
            }

            return result;
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new ArgumentException(
                string.Format(CultureInfo.InvariantCulture, "For use with AutomationProperties.Names only"));
        }
    }
}
