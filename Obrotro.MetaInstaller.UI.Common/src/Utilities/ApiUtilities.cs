/*
 * Asks Windows whether a screen reader is running by calling SystemParametersInfo with
 * SPI_GETSCREENREADER, which writes a flag into the ref argument. A failed call is traced with the
 * Win32 error code and its system message instead of being thrown, and the property still returns
 * whatever the flag holds.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;


namespace Obrotro.MetaInstaller.UI.Common.Utilities
{
    /// <summary>
    /// Static helper class for accessing a variety of WinAPI calls.
    ///
    /// See https://learn.microsoft.com/en-us/windows/win32/api/winuser/).
    /// </summary>
    public static class ApiUtilities
    {
        /// <summary>
        /// Determines if screen reader is active (using SPI_GETSCREENREADER)
        /// <br/>
        /// https://learn.microsoft.com/en-us/windows/win32/winauto/getting-and-setting-the-screenreader-property
        /// </summary>
        public static bool ScreenReaderIsActive
        {
            get
            {
                // Starts at zero, so a flag the call never writes reads as false.
                uint isActive = 0; // FALSE
                uint result = UnsafeNativeMethods.SystemParametersInfo(
                    UnsafeNativeMethods.SPI_GETSCREENREADER,
                    0,
                    ref isActive,
                    0);

                // A zero return means the call failed; the error is logged and execution
                // continues.
                if (result == 0)
                {
                    Trace.TraceError(GetLastErrorMessage("ScreenReaderUtility.IsActive"));
                }

                // Any non-zero flag counts as active.
                return (isActive != 0); // TRUE
            }
        }

        private static string GetLastErrorMessage(string callingMethod)
        {
            // Works because the import sets SetLastError, so the runtime keeps the code from the
            // native call; it must be read before any other native call replaces it.
            int err = Marshal.GetLastWin32Error();
            var win32Exception = new Win32Exception(err);

            return string.Format(CultureInfo.InvariantCulture,
                "{0} failed due to Win32 error: {1}, Error Message: '{2}'",
                callingMethod,
                err,
                win32Exception.Message);
        }
    }
}
