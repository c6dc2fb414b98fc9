using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obrotro.MetaInstaller.UI.Common.Converters
{
    /// <summary>
    /// Simple equality converter. Used to compute visibility by matching ConverterParameter with Value.
    /// 
    /// i.e. Visibility is Collapsed for False values and Visible for True.
    /// 
    /// This version only accepts bool as the value.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility), ParameterType = typeof(BooleanToVisibilityConverterMode))]
    public class BooleanToVisibilityConverterEx : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and non-bool values throw instead of falling back to a default visibility.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if ((value is bool) == false)
            {
                throw new ArgumentException("Value must be a boolean", "value");
            }

            if (targetType == null)
            {
                throw new ArgumentNullException("targetType");
            }

            // This accepts a target of object as well as Visibility, since object is assignable
            // from Visibility.
            if (!targetType.IsAssignableFrom(typeof(Visibility)))
            {
                throw new ArgumentException("Target must be a Visibility", "targetType");
            }

            bool val = (bool)value;
            // A null parameter means FalseCollapsed.
            BooleanToVisibilityConverterMode mode = GetMode(parameter);

            switch (mode)
            {
                case BooleanToVisibilityConverterMode.FalseHidden:
                    return val == true ? Visibility.Visible : Visibility.Hidden;
                case BooleanToVisibilityConverterMode.TrueCollapsed:
                    return val == true ? Visibility.Collapsed : Visibility.Visible;
                case BooleanToVisibilityConverterMode.TrueHidden:
                    return val == true ? Visibility.Hidden : Visibility.Visible;
                // The default arm also catches undefined enum values, such as a numeric string
                // outside 0 to 3, and maps them like FalseCollapsed.
                case BooleanToVisibilityConverterMode.FalseCollapsed:
                default:
                    return val == true ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if ((value is Visibility) == false)
            {
                throw new ArgumentException("Value must be a Visibility", "value");
            }

            if (targetType == null)
            {
                throw new ArgumentNullException("targetType");
            }

            if (!targetType.IsAssignableFrom(typeof(bool)))
            {
                throw new ArgumentException("Target must be a bool", "targetType");
            }

            var val = (Visibility)value;
            var mode = GetMode(parameter);

            // This is lossy. In the False modes, Hidden and Collapsed both give false. In the True
            // modes, anything but Visible gives true, so Hidden gives true even under
            // TrueCollapsed.
            switch (mode)
            {
                case BooleanToVisibilityConverterMode.FalseHidden:
                case BooleanToVisibilityConverterMode.FalseCollapsed:
                    return (val == Visibility.Visible);
                default:
                    return (val != Visibility.Visible);
            }
        }

        /// <summary>
        /// Get the mode from the parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>its value for the BooleanToVisibilityConverterMode type.</returns>
        private static BooleanToVisibilityConverterMode GetMode(object parameter)
        {
            if (parameter == null)
            {
                return BooleanToVisibilityConverterMode.FalseCollapsed;
            }

            BooleanToVisibilityConverterMode mode;
            // A boxed enum is used as is. Anything else, such as a XAML ConverterParameter string,
            // is parsed case-insensitively, so "truehidden" works. Because Enum.Parse also takes
            // numbers, "2" gives TrueCollapsed, which makes the declaration order of the enum
            // significant.
            var parameterMode = parameter as BooleanToVisibilityConverterMode?;
            if (parameterMode != null)
            {
                mode = parameterMode.Value;
            }
            else
            {
                var enumString = parameter.ToString();
                try
                {
                    mode = (BooleanToVisibilityConverterMode)Enum.Parse(typeof(BooleanToVisibilityConverterMode), enumString, true);
                }
                catch (ArgumentException ex)
                {
                    // Unknown names and empty or whitespace strings are reported against the
                    // parameter instead of surfacing Enum.Parse's own message.
                    throw new ArgumentException("Parameter must be a BooleanToVisibilityConverterMode", "parameter", ex);
                }
            }

            return mode;
        }
    }

    /// <summary>
    /// The converter mode, used to determine which Visibility mapping to apply for a false and true result.
    /// </summary>
    public enum BooleanToVisibilityConverterMode
    {
        /// <summary>
        /// False values are collapsed and true values are visible.
        /// </summary>
        FalseCollapsed,

        /// <summary>
        /// False values are hidden and true values are visible.
        /// </summary>
        FalseHidden,

        /// <summary>
        /// False values are visible and true values are collapsed.
        /// </summary>
        TrueCollapsed,

        /// <summary>
        /// False values are visible and true values are hidden.
        /// </summary>
        TrueHidden
    }
}
