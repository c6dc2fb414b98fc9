using System.Linq;

namespace Obrotro.Console.Common
{
    /// <summary>
    /// Extensions for strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns the text without any of the given characters, e.g. "_Next" without "_" gives "Next".
        /// </summary>
        public static string RemoveCharacters(this string value, string charactersToRemove)
        {
            return new string(value.Where(c => charactersToRemove.IndexOf(c) < 0).ToArray());
        }
    }
}
