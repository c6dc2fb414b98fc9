using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Obrotro.Xaxd.Utils.Objectpool;

namespace Obrotro.Xaxd.Utils.Strings
{
    /// <summary>
    /// Extension methods for strings.
    /// </summary>
    public static class StringExtensionMethods
    {
        /// <summary>
        /// Converts a string to a SecureString.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <returns>A secure string.</returns>
        public static SecureString ToSecureString(this string input)
        {
            SecureString result = new SecureString();
            // Null and empty input both yield an empty SecureString, never null.
            if (!string.IsNullOrEmpty(input))
            {
                foreach (char c in input)
                {
                    result.AppendChar(c);
                }
            }

            // After this, AppendChar and other changes on the result throw.
            result.MakeReadOnly();
            return result;
        }

        /// <summary>
        /// Converts a SecureString to a common string.
        /// </summary>
        /// <param name="input">The secure string.</param>
        /// <returns>A string.</returns>
        public static string ToManagedString(this SecureString input)
        {
            if (input == null)
            {
                return null;
            }

            IntPtr ptr = IntPtr.Zero;
            // The BSTR holds the secret in unmanaged memory; the finally block zeroes it before
            // freeing, even if the copy throws.
            try
            {
                ptr = Marshal.SecureStringToBSTR(input);
                return Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(ptr);
                }
            }
        }

        /// <summary>
        /// Returns the md5 hash of a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string Md5(this string text)
        {
            // Hashes the UTF-8 bytes of the text; the same text under another encoding hashes
            // differently.
            return Md5(text, Encoding.UTF8);
        }

        /// <summary>
        /// Returns the md5 hash of a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string Md5<T>(this string text, T encoding)
            where T : Encoding
        {
            return StringUtilities.HexStringFromBytes(Md5Hash(text, encoding));
        }

        /// <summary>
        /// Returns the md5 hash of a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] Md5Hash<T>(this string text, T encoding)
            where T : Encoding
        {
            // Checked first so a null encoding is reported by name; a null text throws from
            // GetBytes.
            if (encoding == null)
            {
                throw new ArgumentNullException(nameof(encoding));
            }

            // A new MD5 instance per call, so no hash state is shared between calls.
            using (MD5 md5 = MD5.Create())
            {
                byte[] data = encoding.GetBytes(text);
                return md5.ComputeHash(data);
            }
        }

        /// <summary>
        /// Returns the sha1 hash of a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string Sha1(this string text)
        {
            return Sha1(text, Encoding.UTF8);
        }

        /// <summary>
        /// Returns the sha1 hash of a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string Sha1<T>(this string text, T encoding)
            where T : Encoding
        {
            // SHA-1 yields a 20-byte digest before hex encoding.
            return StringUtilities.HexStringFromBytes(Sha1Hash(text, encoding));
        }

        /// <summary>
        /// Returns the sha1 hash of a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] Sha1Hash<T>(this string text, T encoding)
            where T : Encoding
        {
            if (encoding == null)
            {
                throw new ArgumentNullException(nameof(encoding));
            }

            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] data = encoding.GetBytes(text);
                return sha1.ComputeHash(data);
            }
        }

        /// <summary>
        /// Returns the sha256 hash of a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string Sha256(this string text)
        {
            return Sha256(text, Encoding.UTF8);
        }

        /// <summary>
        /// Returns the sha256 hash of a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string Sha256<T>(this string text, T encoding)
            where T : Encoding
        {
            // SHA-256 yields a 32-byte digest before hex encoding.
            return StringUtilities.HexStringFromBytes(Sha256Hash(text, encoding));
        }

        /// <summary>
        /// Returns the sha256 hash of a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] Sha256Hash<T>(this string text, T encoding)
            where T : Encoding
        {
            if (encoding == null)
            {
                throw new ArgumentNullException(nameof(encoding));
            }

            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] data = encoding.GetBytes(text);
                return sha256.ComputeHash(data);
            }
        }

        /// <summary>
        /// Returns the sha512 hash of a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string Sha512(this string text)
        {
            return Sha512(text, Encoding.UTF8);
        }

        /// <summary>
        /// Returns the sha512 hash of a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string Sha512<T>(this string text, T encoding)
            where T : Encoding
        {
            // SHA-512 yields a 64-byte digest before hex encoding.
            return StringUtilities.HexStringFromBytes(Sha512Hash(text, encoding));
        }

        /// <summary>
        /// Returns the sha512 hash of a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] Sha512Hash<T>(this string text, T encoding)
            where T : Encoding
        {
            if (encoding == null)
            {
                throw new ArgumentNullException(nameof(encoding));
            }

            using (SHA512 sha512 = SHA512.Create())
            {
                byte[] data = encoding.GetBytes(text);
                return sha512.ComputeHash(data);
            }
        }

        /// <summary>
        /// Base64 encodes a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string Base64(this string text)
        {
            return Base64(text, Encoding.UTF8);
        }

        /// <summary>
        /// Base64 encodes a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string Base64<T>(this string text, T encoding)
            where T : Encoding
        {
            if (encoding == null)
            {
                throw new ArgumentNullException(nameof(encoding));
            }

            // The encoding decides the bytes: "A" is "QQ==" under UTF-8 but "QQA=" under
            // little-endian UTF-16.
            return Convert.ToBase64String(encoding.GetBytes(text));
        }

        /// <summary>
        /// Converts the string representation of the name or numeric value of one or more enumerated constants to an equivalent enumerated object.
        /// </summary>
        public static T? ToEnum<T>(this string value, T? defaultValue = null) where T : struct, Enum
        {
            // Matching ignores case and also takes numeric strings, so "3" parses even when no
            // member has that value. Null, empty or unknown input gives defaultValue, itself null
            // by default.
            if (!Enum.TryParse(value, true, out T result))
            {
                return defaultValue;
            }

            return result;
        }

        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="search">The search.</param>
        /// <param name="comparison">The comparison type.</param>
        /// <returns>Index of search within text based on the specified comparison.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int IndexOf(this string text, char search, StringComparison comparison)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // The comparison applies to a one-character string, so OrdinalIgnoreCase finds 'A'
            // when searching for 'a'.
            return text.IndexOf(search.ToString(), comparison);
        }

        /// <summary>
        /// Determines whether [contains] [the specified search].
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="search">The search.</param>
        /// <param name="comparison">The comparison type.</param>
        /// <returns>
        ///   <c>true</c> if [contains] [the specified search]; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Contains(this string text, string search, StringComparison comparison)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            if (search == null)
            {
                throw new ArgumentNullException(nameof(search));
            }

            // An empty search is found at index 0, so it always counts as contained.
            return text.IndexOf(search, comparison) >= 0;
        }

        /// <summary>
        /// Returns a new string in which all occurrences of a specified string in the current instance are replaced with another specified string, regardless of the casing.
        /// </summary>
        /// <param name="text">The text to search for the replace string.</param>
        /// <param name="search">The replace string. Case insensitive.</param>
        /// <param name="replace">The string to replace all occurrences of search.</param>
        /// <param name="comparison">The comparison.</param>
        /// <returns>A string that is equivalent to the current string except that all instances of search are replaced with search.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string Replace(this string text, string search, string replace, StringComparison comparison)
        {
            if (text == null)
            {
                return null;
            }

            if (search == null)
            {
                throw new ArgumentNullException(nameof(search));
            }

            // Ordinal and CurrentCulture keep the default options; ignore-case variants add
            // IgnoreCase and invariant variants add CultureInvariant.
            RegexOptions regexOptions = RegexOptions.None;

            if (comparison == StringComparison.OrdinalIgnoreCase
                || comparison == StringComparison.CurrentCultureIgnoreCase)
            {
                regexOptions = RegexOptions.IgnoreCase;
            }
            else if (comparison == StringComparison.InvariantCulture)
            {
                regexOptions = RegexOptions.CultureInvariant;
            }
            else if (comparison == StringComparison.InvariantCultureIgnoreCase)
            {
                regexOptions = RegexOptions.CultureInvariant | RegexOptions.IgnoreCase;
            }

            // search is escaped to match literally, and each "$" in replace is doubled so it is
            // inserted as written; a null replace throws. An empty search matches between every
            // character, so "ab" with "-" becomes "-a-b-".
            return Regex.Replace(text, Regex.Escape(search), replace.Replace("$", "$$"), regexOptions);
        }

        /// <summary>
        /// Replaces the first occurence of a specific search string from a string.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="search">The replace string.</param>
        /// <param name="replace">The string to replace all occurrences of search.</param>
        /// <param name="comparison">The comparison.</param>
        /// <returns>A string that is equivalent to the current string except that the first instance of search are replaced with search.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string ReplaceFirst(this string text, string search, string replace, StringComparison comparison)
        {
            if (text == null)
            {
                return null;
            }

            if (search == null)
            {
                throw new ArgumentNullException(nameof(search));
            }

            // An empty search is found at 0, so replace is put in front; a null replace is
            // concatenated as empty.
            int pos = text.IndexOf(search, comparison);
            if (pos < 0)
            {
                return text;
            }
            // Example: "a-b-b" with search "b" and replace "c" gives "a-c-b".
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        /// <summary>
        /// Converts a string to a memory stream.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <param name="encoding">The string encoding. Default: UTF8.</param>
        /// <returns>A memory stream with 0 position.</returns>
        public static MemoryStream ToStream(this string str, Encoding encoding = null)
        {
            // Not disposed here; the returned stream belongs to the caller.
            MemoryStream stream = new MemoryStream();
            // leaveOpen is true, so closing the writer keeps the stream usable. The default
            // encoding writes no byte order mark and throws on invalid surrogates; a caller
            // encoding with a preamble writes it first.
            using (StreamWriter writer = new StreamWriter(stream, encoding ?? new UTF8Encoding(false, true), 1024, true))
            {
                writer.Write(str);
                writer.Flush();
                writer.Close();
                // Rewound so reads start at the first byte.
                stream.Position = 0;
                return stream;
            }
        }

        /// <summary>
        /// Converts a SI/IEC byte string representation into bytes.
        /// This is he reverse of ByteValue.ToString().
        /// </summary>
        /// <param name="s">The string to convert.</param>
        /// <returns>The value.</returns>
        public static long ToByteValue(this string s)
        {
            // Accepted form is plain digits followed by one lower-case unit letter b, k, m, g or
            // t, e.g. "10k" gives 10 * 1024 = 10240. Empty input throws ArgumentNullException;
            // input without a letter, with two letters or with a space before the unit throws
            // FormatException.
            if (string.IsNullOrEmpty(s))
            {
                throw new ArgumentNullException(nameof(s));
            }

            // Find out the invalid charater
            int invalidCharIndex = -1;
            for (int i = 0; i < s.Length; ++i)
            {
                if (char.IsLetter(s[i]))
                {
                    invalidCharIndex = i;
                    break;
                }
            }

            // If there is only one invalid character and it is at the end of the string, then everything is ok
            if (invalidCharIndex == -1 || invalidCharIndex != s.Length - 1)
            {
                throw new FormatException("The input string '" + s + "' is not in the right format");
            }

            // Get the prefix number
            string digits = s.Substring(0, invalidCharIndex).Trim();
            // Equal length means trimming removed nothing, so the digits had no surrounding
            // spaces.
            if (digits.Length == invalidCharIndex)
            {
                // NumberStyles.None takes bare digits only, so "-1k" and "1.5k" throw.
                return GetSizeMultiplier(s, invalidCharIndex, s[invalidCharIndex]) * long.Parse(digits, NumberStyles.None, CultureInfo.InvariantCulture);
            }

            throw new FormatException("The input string '" + s + "' is not in the right format");
        }

        /// <summary>
        /// Returns the time span representation of string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>A timespan.</returns>
        public static TimeSpan ParseToTimeSpan(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw new ArgumentNullException(nameof(s));
            }

            // This might not be pretty but returning on first conversion error is more efficient than bulk operations like split.
            long totalSeconds = 0;
            long thisValue = 0;

            int stringLength = s.Length;
            // Digits build up the current number and each unit letter adds number times
            // seconds-per-unit to the total, which is therefore in seconds. Whitespace is skipped
            // anywhere, even between digits. Example: "1h 30m" gives 3600 + 1800 = 5400 seconds.
            for (int i = 0; i < stringLength; ++i)
            {
                char c = s[i];

                // The first character must be a digit, so leading whitespace or a sign is
                // rejected.
                if (i == 0 && !char.IsDigit(c))
                {
                    throw new FormatException(string.Format("'{0}': Invalid duration character {1} at position {2}. First character needs to be numeric", s, c, i));
                }

                if (char.IsDigit(c))
                {
                    thisValue = (thisValue * 10) + (int)char.GetNumericValue(c);
                }
                else
                {
                    if (char.IsWhiteSpace(c))
                    {
                        continue;
                    }

                    totalSeconds += thisValue * GetTimeMultiplier(s, i, c);
                    thisValue = 0;
                }
            }

            // Input must end with a unit letter; only a trailing number of zero, such as "0",
            // passes without one.
            if (thisValue == 0)
            {
                return TimeSpan.FromSeconds(totalSeconds);
            }

            throw new FormatException("'" + s + "': missing duration specifier in the end of the string. Supported characters are s,m,h,d,w and y");
        }

        /// <summary>
        /// Capitalises the first letter of a string.
        /// </summary>
        /// <param name="value">The string.</param>
        /// <returns>A string.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string UppercaseFirstLetter(this string value)
        {
            // Only the first char changes, using invariant rules, so results do not depend on the
            // current culture.
            if (!string.IsNullOrEmpty(value))
            {
                char[] letters = value.ToCharArray();
                letters[0] = char.ToUpperInvariant(letters[0]);
                return new string(letters);
            }

            return value;
        }

        /// <summary>
        /// Lower cases the first letter of a string.
        /// </summary>
        /// <param name="value">The string.</param>
        /// <returns>A string.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string LowercaseFirstLetter(this string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                char[] letters = value.ToCharArray();
                letters[0] = char.ToLowerInvariant(letters[0]);
                return new string(letters);
            }

            return value;
        }

        /// <summary>
        /// Converts the string to camel case.
        /// </summary>
        /// <param name="value">The string.</param>
        /// <returns>The string in camel case.</returns>
        public static string ToCamelCase(this string value)
        {
            // Strings shorter than two chars come back unchanged, not lower-cased. The first word
            // is fully lower-cased; later words only get their first letter raised: "Foo.bar baz"
            // gives "fooBarBaz".
            if (value == null || value.Length < 2)
            {
                return value;
            }

            string[] words = value.Split(new[] { '.', ' ', '_' }, StringSplitOptions.RemoveEmptyEntries);

            StringBuilder result = new StringBuilder(value.Length);
            result.Append(words.Length > 0 ? words[0].ToLowerInvariant() : string.Empty);
            for (int i = 1; i < words.Length; i++)
            {
                result.Append(words[i].Substring(0, 1).ToUpperInvariant());
                result.Append(words[i].Substring(1));
            }

            return result.ToString();
        }

        /// <summary>
        /// Converts the string to pascal case.
        /// </summary>
        /// <param name="value">The string.</param>
        /// <returns>The string in pascal case.</returns>
        public static string ToPascalCase(this string value)
        {
            if (value == null)
            {
                return value;
            }

            // A single char is upper-cased here, unlike ToCamelCase which returns it unchanged.
            if (value.Length < 2)
            {
                return value.ToUpperInvariant();
            }

            string[] words = value.Split(new[] { '.', ' ', '_' }, StringSplitOptions.RemoveEmptyEntries);

            StringBuilder result = new StringBuilder(value.Length);
            // Every word gets its first letter raised and the rest kept as is: "foo_bar" gives
            // "FooBar", "fOO" gives "FOO".
            foreach (string word in words)
            {
                result.Append(word.Substring(0, 1).ToUpperInvariant());
                result.Append(word.Substring(1));
            }

            return result.ToString();
        }

        /// <summary>
        /// Converts the string to snake case.
        /// </summary>
        /// <param name="input">The string.</param>
        /// <returns>The string in snake case.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string ToSnakeCase(this string input)
        {
            if (input == null || input.Length < 2)
            {
                return input;
            }

            StringBuilder result = new StringBuilder();
            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                // Every capital starts a new segment, so "HTTPServer" gives "h_t_t_p_server". A
                // separator before a capital adds two underscores: "My Name" gives "my__name".
                // Existing underscores pass through.
                if (char.IsUpper(c) || c == ' ' || c == '.')
                {
                    // Skipping the separator at index 0 keeps a leading capital from producing a
                    // leading underscore.
                    if (i != 0)
                    {
                        result.Append('_');
                    }

                    switch (c)
                    {
                        case ' ':
                        case '.':
                            continue;
                    }

                    result.Append(char.ToLowerInvariant(c));
                }
                else
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Converts the string to kebab case.
        /// </summary>
        /// <param name="input">The string.</param>
        /// <returns>The string in kebab case.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string ToKebabCase(this string input)
        {
            if (input == null || input.Length < 2)
            {
                return input;
            }

            StringBuilder result = new StringBuilder();
            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                // Same rules as ToSnakeCase with '-' as separator; '_' is also treated as a
                // separator here, so "foo_bar" gives "foo-bar".
                if (char.IsUpper(c) || c == ' ' || c == '.' || c == '_')
                {
                    if (i != 0)
                    {
                        result.Append('-');
                    }

                    switch (c)
                    {
                        case ' ':
                        case '.':
                        case '_':
                            continue;
                    }

                    result.Append(char.ToLowerInvariant(c));
                }
                else
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Removes 2 consequitive occurrences of any character within the sunset of input chars.
        /// </summary>
        /// <returns>The string with the removed chars.</returns>
        public static string RemoveConsecutiveDuplicates(this string input, char[] charsToRemove)
        {
            if (input == null || input.Length < 2)
            {
                return input;
            }

            StringBuilder result = new StringBuilder();
            Nullable<char> previous = null;
            for (int i = 0; i < input.Length; i++)
            {
                char currentChar = input[i];
                // Collapses a whole run of the same listed char to one, not just pairs: with '-'
                // listed, "a---b" gives "a-b". Two different listed chars in a row are both kept.
                // A null charsToRemove throws from Array.IndexOf.
                if (Array.IndexOf(charsToRemove, currentChar) != -1)
                {
                    if (!previous.HasValue || !previous.Equals(currentChar))
                    {
                        previous = currentChar;
                        result.Append(currentChar);
                    }
                }
                else
                {
                    // Any unlisted char ends the run, so "a-b-c" keeps both dashes.
                    previous = null;
                    result.Append(currentChar);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Formats the string in an allocation-efficient way.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string FormatEx(this string format, params object[] args)
        {
            // The builder goes back to the pool even when the format throws; ToString copies the
            // text first, so the returned string does not depend on the pooled builder.
            StringBuilder sb = StringBuilderPool.Allocate();
            try
            {
                // Invariant culture makes "{0:N1}" of 1234.5 give "1,234.5" on every machine.
                sb.AppendFormat(CultureInfo.InvariantCulture, format, args);
                return sb.ToString();
            }
            finally
            {
                StringBuilderPool.Free(sb);
            }
        }

        /// <summary>
        /// Formats the string in an allocation-efficient way.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string FormatEx(this string format, object arg)
        {
            // Fixed-arity overloads avoid allocating the params array.
            StringBuilder sb = StringBuilderPool.Allocate();
            try
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, format, arg);
                return sb.ToString();
            }
            finally
            {
                StringBuilderPool.Free(sb);
            }
        }

        /// <summary>
        /// Formats the string in an allocation-efficient way.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string FormatEx(this string format, object arg, object arg1)
        {
            StringBuilder sb = StringBuilderPool.Allocate();
            try
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, format, arg, arg1);
                return sb.ToString();
            }
            finally
            {
                StringBuilderPool.Free(sb);
            }
        }


        /// <summary>
        /// Formats the string in an allocation-efficient way.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string FormatEx(this string format, object arg, object arg1, object arg2)
        {
            StringBuilder sb = StringBuilderPool.Allocate();
            try
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, format, arg, arg1, arg2);
                return sb.ToString();
            }
            finally
            {
                StringBuilderPool.Free(sb);
            }
        }

        /// <summary>
        /// Truncates a string and adds '...' at the end of the string. It has a bug in it where
        /// if the passed in string is full-width CJK characters, it takes up 2 chars width. We will not fix it.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <param name="truncationIndex">The 0 based index where it should be truncated</param>
        /// <returns>The truncated string.</returns>
        public static string FormatForTrace(this string str, int? truncationIndex = null)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            if (!truncationIndex.HasValue)
            {
                return str;
            }

            // The index counts chars; the result is index plus three chars long: "abcdef" with 3
            // gives "abc...". A negative index throws from Substring.
            if (str.Length <= truncationIndex.Value)
            {
                return str;
            }

            return str.Substring(0, truncationIndex.Value) + "...";
        }

        /// <summary>
        /// Converts a string to its respective boolean value.
        /// </summary>
        /// <param name="input">The input string representation of value.</param>
        /// <returns>The boolean value.</returns>
        public static bool ToBool(this string input)
        {
            // bool.TryParse covers "true" and "false" in any case and with surrounding whitespace;
            // the lists below are matched exactly apart from case, so " yes " throws. Null also
            // throws.
            if (bool.TryParse(input, out bool value))
            {
                return value;
            }

            if (PossibleTrueValues.Contains(input, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }

            if (!PossibleFalseValues.Contains(input, StringComparer.OrdinalIgnoreCase))
            {
                throw new FormatException("Cannot parse '" + input + "' as a boolean value");
            }

            return false;
        }

        /// <summary>
        /// Indicates whether the specified string is null, empty, or consists only of white-space characters.
        /// </summary>
        /// <returns>true if the parameter is null or System.String.Empty, or if value consists exclusively of white-space characters.</returns>
        public static bool IsNullOrWhiteSpace(this string input) => string.IsNullOrEmpty((input ?? string.Empty).Trim());

        /// <summary>
        /// Convert the array of objects to array of strings.
        /// </summary>
        /// <param name="array">The array of objects</param>
        /// <returns>An array of string</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string[] ToStringArray(this object[] array)
        {
            // A null array gives an empty array and null elements give empty strings.
            return array == null ? Array.Empty<string>() : Array.ConvertAll(array, x => (x ?? string.Empty).ToString());
        }

        /// <summary>
        /// Replaces the specified tokens in a string.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If a token is missing from the input string, then the function skips that token.
        /// If the dictionary contains extra tokens, they are ignored.
        /// </para>
        /// <para>
        /// Parameter names are case sensitive.
        /// </para>
        /// <para>
        /// Usage: "test string {parameterName}".ReplaceTokens(dictionary);
        /// </para>
        /// </remarks>
        /// <param name="input">String with tokens</param>
        /// <param name="tokenValues">Dictionary of the format {"paramName", "paramValue"}</param>
        /// <returns>Updated string</returns>
        public static string ReplaceTokens(this string input, IDictionary<string, string> tokenValues)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Without '{' no token can match, so the dictionary is not read; a null dictionary
            // only throws past this point.
            if (input.IndexOf('{') == -1)
            {
                return input;
            }

            // store the results in StringBuilder instead of a string
            StringBuilder stringBuilder = new StringBuilder(input);

            // Keys are replaced one after another in dictionary order, so a value containing
            // another "{key}" may itself be replaced by a later key.
            foreach (KeyValuePair<string, string> keyValuePair in tokenValues)
            {
                stringBuilder.Replace("{" + keyValuePair.Key + "}", keyValuePair.Value);
            }

            // return the string in the StringBuilder object
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Escapes the XML.
        /// </summary>
        /// <param name="xml">The XML String.</param>
        /// <returns>XML escaped</returns>
        public static string XmlEscape(this string xml)
        {
            // Null and empty both give string.Empty. Escapes the five XML special characters:
            // "a<b" gives "a&lt;b".
            if (!string.IsNullOrEmpty(xml))
            {
                return SecurityElement.Escape(xml);
            }

            return string.Empty;
        }

        /// <summary>
        /// Compared with OrdinalIgnoreCase, so "YES" and "Y" also match.
        /// </summary>
        private static readonly List<string> PossibleTrueValues = new List<string> { "true", "1", "yes", "y" };

        private static readonly List<string> PossibleFalseValues = new List<string> { "false", "0", "no", "n" };

        /// <summary>
        /// Returns seconds per unit; 'm' means minutes. Upper-case or other letters throw with
        /// their position.
        /// </summary>
        private static long GetTimeMultiplier(string input, int position, char character)
        {
            switch (character)
            {
                case 's':
                    return 1;
                case 'm':
                    return 60;
                case 'h':
                    return 60 * 60;
                case 'd':
                    return 60 * 60 * 24;
                case 'w':
                    return 60 * 60 * 24 * 7;
                case 'y':
                    // The year length follows the current UTC year, so "1y" is 31536000 seconds
                    // when that year is common and 31622400 when it is a leap year.
                    return DateTime.IsLeapYear(DateTime.UtcNow.Year) ? 60 * 60 * 24 * 366 : 60 * 60 * 24 * 365;
                default:
                    throw new FormatException(string.Format("'{0}': Invalid duration character '{1}' at position {2}. Supported characters are s,m,h,d,w and y", input, character, position));
            }
        }

        /// <summary>
        /// Binary multiples for the unit letters of ToByteValue; only lower case is accepted.
        /// </summary>
        private static long GetSizeMultiplier(string input, int position, char character)
        {
            switch (character)
            {
                case 'b':
                    return 1;
                case 'k':
                    return 1024;
                case 'm':
                    return 1024 * 1024;
                case 'g':
                    return 1024 * 1024 * 1024;
                case 't':
                    // Long arithmetic because 1024 to the fourth power overflows Int32; the 'g'
                    // value, 1073741824, still fits.
                    return 1024L * 1024L * 1024L * 1024L;
                default:
                    throw new FormatException(string.Format("'{0}': Invalid duration character '{1}' at position {2}. Supported characters are k,m,g,t", input, character, position));
            }
        }
    }
}
