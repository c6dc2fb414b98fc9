using System.Globalization;

namespace Obrotro.MetaInstaller.UI.Common.Converters
{
    /// <summary>
    /// Text cleaning for the automation peers.
    /// </summary>
    public static class CleanTextExtensions
    {
        /// <summary>
        /// The text as a screen reader should speak it: access-key marks removed the way
        /// <see cref="HotkeyRemoverTextConverter"/> removes them from automation names.
        /// </summary>
        public static string GetCleanText(this string text)
        {
            return new HotkeyRemoverTextConverter().Convert(text, typeof(string), null, CultureInfo.InvariantCulture) as string
                ?? string.Empty;
        }
    }
}
