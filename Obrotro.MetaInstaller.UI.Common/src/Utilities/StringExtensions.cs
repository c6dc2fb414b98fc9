using System.Globalization;
using System.Windows;

using Obrotro.Console.Common;

namespace Obrotro.MetaInstaller.UI.Common.Utilities
{
    /// <summary>
    /// General purpose string extensions for UI.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Replaces specified characters with another character.
        /// </summary>
        public static string ReplaceCharacters(this string value, string charactersToRemove, char replace)
        {
            // Characters are replaced one after another, each on the output of the previous pass.
            // For example, "a-b_c" with "-_" and ' ' gives "a b c".
            var ret = value;
            charactersToRemove.ForEach(
                (char c) =>
                    {
                        ret = ret.Replace(c.ToString(CultureInfo.InvariantCulture), replace.ToString(CultureInfo.InvariantCulture));
                    });

            return ret;
        }
    }
}
