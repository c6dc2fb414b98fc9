using System.Globalization;

namespace Licensing.Common
{
    /// <summary>
    /// The language whose localized files (such as the license agreement) are shown.
    /// </summary>
    public static class LanguageSelector
    {
        /// <summary>
        /// Culture name of the user interface language, such as "en-US"; "en-US" when none is set.
        /// </summary>
        public static string LanguageName
        {
            get
            {
                string name = CultureInfo.CurrentUICulture.Name;
                return string.IsNullOrEmpty(name) ? "en-US" : name;
            }
        }
    }
}
