using System;
using System.Security.Cryptography;

namespace Obrotro.Xaxd.Utils.Strings
{
    public static class Password
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789~!@#$%^&*_-+=`|\\(){}[]:;\"'<>,.?/";

        /// <summary>
        /// Each character consumes four fresh random bytes, mapped into Alphabet. A
        /// length of zero gives an empty string; a negative length throws when the array is
        /// allocated.
        /// </summary>
        public static string GeneratePassword(Int32 length = 16)
        {
            Int32 i = 0;
            char[] values = new char[length];

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] resultBuffer = new byte[4];

                while (i < length)
                {
                    rng.GetBytes(resultBuffer);

                    UInt32 charIndex = NumInRange(BitConverter.ToUInt32(resultBuffer, 0), (UInt32)Alphabet.Length);
                    values[i++] = Alphabet[(Int32)(charIndex % (UInt32)Alphabet.Length)];
                }

                return new string(values);
            }
        }

        private static UInt32 NumInRange(UInt32 number, UInt32 length)
        {
            using (RandomNumberGenerator randomGenerator = RandomNumberGenerator.Create())
            {
                // Values already below the alphabet length pass through unchanged; otherwise
                // single random bytes are drawn until one is.
                while (number >= length)
                {
                    byte[] buffer = new byte[1];
                    randomGenerator.GetBytes(buffer);
                    // Overrun better than bias.
                    number = buffer[0];
                }
                return number;
            }
        }
    }
}
