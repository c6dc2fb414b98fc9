/*
 * Matches strings against simple wildcard patterns and against lists of gitignore-style patterns,
 * parses short duration strings such as "30s" into TimeSpan values, and turns bytes into lowercase
 * hex text. Both wildcard matchers work by turning each pattern into an anchored regular
 * expression and testing the input against it. The hex helpers index a shared table of hex digits
 * by nibble value. The methods keep no state between calls apart from that table, so they can be
 * called in any order.
 */
namespace Obrotro.Xaxd.Utils.Strings
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using Obrotro.Xaxd.Utils.Objectpool;

    /// <summary>
    /// This static class provides extension to various general objects and types.
    /// </summary>
    public static class StringUtilities
    {
        /// <summary>
        /// Index n holds the lowercase hex digit for the nibble value n, so any value masked with
        /// 0xf is a valid index.
        /// </summary>
        private static readonly char[] ByteToHexTable = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

        /// <summary>
        /// Determines if the input string matches the specified wildcard string.
        /// </summary>
        /// <param name="input">Input string.</param>
        /// <param name="wildcard">Wildcard string.</param>
        /// <param name="caseSensitive">Specifies whether evaluation should be case-sensitive or not.</param>
        /// <returns>True if the input string matches the wildcard, otherwise false.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
#pragma warning disable CA1054 // Uri parameters should not be strings; can't do as users might be loose with case expectations regarding the scheme, leading to evaluation problems
        public static bool WildcardMatch(string input, string wildcard, bool caseSensitive)
#pragma warning restore CA1054 // Uri parameters should not be strings
        {
            // An empty string is rejected the same way as null, so both arguments must hold at
            // least one character.
            if (string.IsNullOrEmpty(input))
            {
                throw new ArgumentNullException(nameof(input));
            }

            if (string.IsNullOrEmpty(wildcard))
            {
                throw new ArgumentNullException(nameof(wildcard));
            }

            // A pattern with no wildcard characters needs no regex and is compared with ordinal
            // equality, so culture rules never affect the result.
            if (!wildcard.Contains("*") && !wildcard.Contains("?"))
            {
                return wildcard.Equals(input, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            }

            // Regex.Escape turns "*" into "\*" and "?" into "\?", so only the user's wildcards are
            // replaced and every other character stays literal; "*.txt" becomes ".*\.txt".
            var regex = Regex.Escape(wildcard).Replace("\\*", ".*").Replace("\\?", ".");
            var sb = StringBuilderPool.Allocate();

            try
            {
                // Wrapping the body in ^ and $ makes the whole input match rather than a
                // substring; "*.txt" ends up as "^.*\.txt$".
                sb.AppendFormat(CultureInfo.InvariantCulture, "^{0}$", regex);

                var pattern = sb.ToString();

                return (caseSensitive ? new Regex(pattern) : new Regex(pattern, RegexOptions.IgnoreCase)).IsMatch(input);
            }
            finally
            {
#pragma warning disable CA2000 // Dispose objects before losing scope; false positive
                // The pooled builder is handed back in finally, so it is released even when
                // building the Regex or matching throws.
                StringBuilderPool.Free(sb);
#pragma warning restore CA2000 // Dispose objects before losing scope
            }
        }

        /// <summary>
        /// Determines if the input string matches any of the specified wildcard strings. Git pattern matching semantics are used.
        /// </summary>
        /// <param name="input">Input string.</param>
        /// <param name="patterns">Wildcard patterns.</param>
        /// <returns>True if the input string matches the wildcard, otherwise false.</returns>
#pragma warning disable CA1054 // Uri parameters should not be strings
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool GitWildcardMatch(string input, IEnumerable<string> patterns)
#pragma warning restore CA1054 // Uri parameters should not be strings
        {
            if (string.IsNullOrEmpty(input))
            {
                throw new ArgumentNullException(nameof(input));
            }

            if (patterns == null)
            {
                throw new ArgumentNullException(nameof(patterns));
            }

            // The patterns are applied in order, and the last pattern that matches decides the
            // result. A negated pattern that matches resets it to false, and a pattern that does
            // not match leaves it unchanged.
            var matched = false;

            foreach (var source in patterns)
            {
                var pattern = source;
#pragma warning disable CA1508 // Avoid dead conditional code; false positive
                if (!string.IsNullOrEmpty(pattern))
#pragma warning restore CA1508 // Avoid dead conditional code
                {
                    pattern = pattern.Trim();

                    // A lone "/" and comment lines starting with "#" add no rule and are skipped.
                    if ((pattern == "/") || pattern.StartsWith("#"))
                    {
                        continue;
                    }

                    bool patternIsNegated = false;

                    // A leading backslash escapes "#" or "!", so "\!x" matches the literal "!x"
                    // instead of being negated.
                    if (pattern.StartsWith("\\#") || pattern.StartsWith("\\!"))
                    {
                        pattern = pattern.Substring(1);
                    }
                    else if (pattern.StartsWith("!"))
                    {
                        patternIsNegated = true;
                        pattern = pattern.Substring(1);
                    }

                    // Without a slash the pattern matches at any depth, so it must start the input
                    // or follow a "/": "foo" matches "a/foo" but not "xfoo".
                    string regexPattern = "(?:^|/)";

                    // A leading "/" anchors the pattern at the start of the input instead of at
                    // any depth.
                    if (pattern.StartsWith("/"))
                    {
                        pattern = pattern.Substring(1);
                        regexPattern = "^";
                    }

                    bool patternIsDir = false;

                    // A trailing "/" is removed here and recorded, so the ending built later only
                    // matches paths that go on below this entry.
                    if (pattern.EndsWith("/"))
                    {
                        pattern = pattern.Substring(0, pattern.Length - 1);
                        patternIsDir = true;
                    }

                    string[] segments = pattern.Split('/');

                    // A slash inside the pattern also anchors it at the start: "a/b" matches "a/b"
                    // but not "x/a/b".
                    if (segments.Length > 1)
                    {
                        regexPattern = "^";
                    }

                    while (pattern.Contains("/**/**/"))
                    {
                        pattern = pattern.Replace("/**/**/", "/**/");
                    }

                    string regexBody = "";
                    segments = pattern.Split('/');

                    // Starting as true stops a "/" being put before the first plain segment. After
                    // a "**" segment it is true again because each "**" expansion already supplies
                    // its own separator where one is needed.
                    bool previousWasDoubleStar = true;

                    for (int segmentIndex = 0; segmentIndex < segments.Length; segmentIndex++)
                    {
                        if (segments[segmentIndex] == "**")
                        {
                            if (segmentIndex == 0)
                            {
                                regexBody += "(?:[^/]+/)*";
                            }
                            else if (segmentIndex == (segments.Length - 1))
                            {
                                regexBody += "/[^/]*(?:/[^/]+)*/?";
                            }
                            else
                            {
                                regexBody += "(?:/[^/]+)*/";
                            }

                            previousWasDoubleStar = true;
                        }
                        else
                        {
                            string segment = segments[segmentIndex];

                            // Regex characters of a file name are escaped before "*" and "?" are
                            // expanded, so the expansions stay as they are: "c++" matches itself.
                            segment = Regex.Replace(segment, @"[.+()$|{}]", @"\$&");
                            segment = segment.Replace("*", "[^/]*");
                            segment = segment.Replace("?", "[^/]");

                            regexBody += (previousWasDoubleStar ? "" : "/") + segment;

                            previousWasDoubleStar = false;
                        }
                    }

                    // The default ending also accepts anything below the match, so "build" matches
                    // "build/out.txt" as well as "build" itself.
                    string ending = "(?:/[^/]*)*$";

                    if (patternIsDir)
                    {
                        ending = "/[^/]*(?:/[^/]*)*$";
                    }

#pragma warning disable CA1062 // Validate arguments of public methods
                    Regex r = new Regex(regexPattern + regexBody + ending);
#pragma warning restore CA1062 // Validate arguments of public methods

                    bool isMatch = r.IsMatch(input);

                    if (isMatch)
                    {
                        matched = !patternIsNegated;
                    }

                    // When a negated directory pattern matches, the remaining patterns are not
                    // evaluated and the result stays false.
                    if (isMatch && patternIsNegated && patternIsDir)
                    {
                        break;
                    }
                }
            }

            return matched;
        }

        /// <summary>
        /// Produces a hex string from an array of bytes.
        /// </summary>
        /// <param name="bytes">Byte array.</param>
        /// <returns>Hex string.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string HexStringFromBytes(byte[] bytes)
        {
            // Each byte takes two characters, high nibble first: 0xAB gives "ab". An empty array
            // gives an empty string.
            char[] chars = new char[bytes.Length * 2];
            int idx = 0;

            foreach (var b in bytes)
            {
                chars[idx++] = ByteToHexTable[(b >> 4) & 0xf];
                chars[idx++] = ByteToHexTable[b & 0xf];
            }

            return new string(chars);
        }

        /// <summary>
        /// Produces a hex string from an array of bytes, swapped.
        /// </summary>
        /// <param name="bytes">Byte array.</param>
        /// <returns>Hex string.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string HexStringFromBytesSwapped(byte[] bytes)
        {
            char[] chars = new char[bytes.Length * 2];
            int idx = 0;

            foreach (var b in bytes)
            {
                // The low nibble is written before the high one, so 0xAB gives "ba". The order of
                // the bytes themselves is not changed.
                chars[idx++] = ByteToHexTable[b & 0xf];
                chars[idx++] = ByteToHexTable[(b >> 4) & 0xf];
            }

            return new string(chars);
        }

        /// <summary>
        /// Converts a string containing a Time Span to the actual TimeSpan object.
        /// </summary>
        /// <param name="ts">Strinng to convert.</param>
        /// <returns>TimeSpan representation of the string.</returns>
#pragma warning disable CA1055 // Uri return values should not be strings; throwing is the obvious alternative
        public static TimeSpan ToTimeSpan(string ts)
#pragma warning restore CA1055 // Uri return values should not be strings
        {
            if (string.IsNullOrEmpty(ts))
            {
                throw new ArgumentNullException(nameof(ts));
            }

            // Only outer whitespace is removed. Units are matched case-sensitively and no space
            // may come between the number and the unit, so "5 s" and "5S" both fall through to the
            // final exception.
            ts = ts.Trim();

            Regex re;

            re = new Regex("^(\\d+)ms$");

            if (re.IsMatch(ts))
            {
                // Each unit is tried in turn against a pattern that requires digits followed by
                // exactly that suffix. int.Parse throws OverflowException for numbers above
                // int.MaxValue.
                return TimeSpan.FromMilliseconds(int.Parse(re.Match(ts).Groups[1].Value, CultureInfo.InvariantCulture));
            }

            re = new Regex("^(\\d+)s$");

            if (re.IsMatch(ts))
            {
                return TimeSpan.FromSeconds(int.Parse(re.Match(ts).Groups[1].Value, CultureInfo.InvariantCulture));
            }

            re = new Regex("^(\\d+)m$");

            if (re.IsMatch(ts))
            {
                return TimeSpan.FromMinutes(int.Parse(re.Match(ts).Groups[1].Value, CultureInfo.InvariantCulture));
            }

            re = new Regex("^(\\d+)h$");

            if (re.IsMatch(ts))
            {
                return TimeSpan.FromHours(int.Parse(re.Match(ts).Groups[1].Value, CultureInfo.InvariantCulture));
            }

            re = new Regex("^(\\d+)d$");

            if (re.IsMatch(ts))
            {
                return TimeSpan.FromDays(int.Parse(re.Match(ts).Groups[1].Value, CultureInfo.InvariantCulture));
            }

            re = new Regex("^(\\d+)y$");

            if (re.IsMatch(ts))
            {
                // Years are not a fixed length, so they are measured from the current UTC time.
                // "1y" gives 365 or 366 days depending on the dates crossed, and the same input
                // can give different results on different days.
                var y = int.Parse(re.Match(ts).Groups[1].Value, CultureInfo.InvariantCulture);
                var now = DateTime.UtcNow;

                return now.AddYears(y) - now;
            }

            throw new NotSupportedException($"'{ts}' cannot be parsed");
        }

        /// <summary>
        /// Gets the bytes from a string intreprted in UTF8 encoding.
        /// </summary>
        /// <param name="str">String from which bytes should be obtained.</param>
        /// <returns>Bytes.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] GetBytes(this string str)
        {
            // This is an extension method. It returns the UTF-8 encoding, so a non-ASCII character
            // such as "é" becomes two bytes.
            return Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// Gets a hex value from an integer between 0 and 15 (inclusive).
        /// </summary>
        /// <param name="i">Integer index.</param>
        /// <returns>Char; lower-case hex rendering.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static char GetHexValue(int i)
        {
            if (i >= 0 && i <= 15)
            {
                if (i >= 10)
                {
                    // Values 10 to 15 are offset from 'a', so 11 gives 'b'. Values below 10 are
                    // offset from '0', so 7 gives '7'.
                    return (char)(i - 10 + 'a');
                }
                else
                {
                    return (char)(i + '0');
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(i), "i must be between 0 and 15.");
            }
        }
    }
}
