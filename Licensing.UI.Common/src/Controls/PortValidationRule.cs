/*
 * Checks a WPF binding value as a port number. Null fails, and so does any value outside 1 to
 * 65535. A port that Validator.IsPortInUse reports as taken also fails. Every failing result
 * carries no error content.
 */
using System.Globalization;
using System.Net.Sockets;
using System.Windows.Controls;
using Licensing.Common;

namespace Licensing.UI.Common.Controls
{
    /// <summary>
    /// Used to verify if the text input is within our port number range.
    /// </summary>
    public class PortValidationRule: ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value != null)
            {
                int port;

                // This unboxing cast needs the bound value to be a boxed int; a long or string
                // value would throw InvalidCastException here instead of failing validation.
                port = (int)value;
                var portValid = (port <= ushort.MaxValue && port >= 1);
                if (!portValid)
                {
                    return new ValidationResult(false, null);
                }

                var portInUse = Validator.IsPortInUse(port);
                if (portInUse)
                {
                    return new ValidationResult(false, null);
                }

                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, null);
        }
    }
}
