using System;
using System.Security.Cryptography;
using System.Text;

namespace Obrotro.Xaxd.Utils.Strings
{
    /// <summary>
    /// A class of helper methods when negotiating signature-based credentials.
    /// </summary>
    public static class StringSignUtilities
    {
        /// <summary>
        /// Computes signature of a signed value.
        /// </summary>
        /// <param name="key">Secret key to calculate HMAC from.</param>
        /// <param name="payload">Value to compute HMAC over.</param>
        /// <returns>HMAC signature of <paramref name="payload"/> signed with <paramref name="key"/> in a hex-encoded string.</returns>
        public static string Sign(byte[] key, string payload)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (payload == null)
            {
                throw new ArgumentNullException(nameof(payload));
            }

            // Keys under 64 bytes throw. 64 bytes is the SHA-256 block size, and HMAC first hashes
            // any key longer than that.
            if (key.Length < 64)
            {
                throw new ArgumentOutOfRangeException(nameof(key));
            }

            using (HMACSHA256 h = new HMACSHA256(key))
            {
                // The payload is signed as UTF-8 bytes, giving a 32-byte HMAC-SHA256 before hex
                // encoding; a verifier must encode it the same way.
                byte[] signature = h.ComputeHash(Encoding.UTF8.GetBytes(payload));
                return StringUtilities.HexStringFromBytes(signature);
            }
        }

        /// <summary>
        /// Computes signature of a signed value.
        /// </summary>
        /// <param name="key">Secret key to calculate HMAC from.</param>
        /// <param name="payload">Value to compute HMAC over.</param>
        /// <returns>HMAC signature of <paramref name="payload"/> signed with <paramref name="key"/> in a hex-encoded string, bytes swapped.</returns>
        public static string SignSwapped(byte[] key, string payload)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (payload == null)
            {
                throw new ArgumentNullException(nameof(payload));
            }

            if (key.Length < 64)
            {
                throw new ArgumentOutOfRangeException(nameof(key));
            }

            using (HMACSHA256 h = new HMACSHA256(key))
            {
                byte[] signature = h.ComputeHash(Encoding.UTF8.GetBytes(payload));
                // Same HMAC as Sign; only the hex rendering differs, so check these with
                // VerifySignatureSwapped.
                return StringUtilities.HexStringFromBytesSwapped(signature);
            }
        }

        /// <summary>
        /// Verifies the signature generated with secrets.
        /// </summary>
        /// <param name="primaryKey">The primary key.</param>
        /// <param name="secondaryKey">The secondary key.</param>
        /// <param name="payload">The payload.</param>
        /// <param name="signature">The signature to compare the payload against.</param>
        /// <returns>True if the signature was verified with one of the secrets.</returns>
        public static bool VerifySignature(byte[] primaryKey, byte[] secondaryKey, string payload, string signature)
        {
            if (payload == null)
            {
                throw new ArgumentNullException(nameof(payload));
            }

            if (signature == null)
            {
                throw new ArgumentNullException(nameof(signature));
            }

            // The primary key is tried first and the secondary only on mismatch, so either one
            // verifies. A null key is skipped, both null gives false, and a key under 64 bytes
            // throws from Sign instead of returning false. Hex case is ignored, and the comparison
            // takes the same time wherever the signatures differ.
            bool sameSignature = false;
            if (primaryKey != null)
            {
                sameSignature = SameSignature(signature, Sign(primaryKey, payload));
            }

            if (!sameSignature && secondaryKey != null)
            {
                sameSignature = SameSignature(signature, Sign(secondaryKey, payload));
            }

            return sameSignature;
        }

        /// <summary>
        /// Verifies the swapped signature generated with secrets.
        /// </summary>
        /// <param name="primaryKey">The primary key.</param>
        /// <param name="secondaryKey">The secondary key.</param>
        /// <param name="payload">The payload.</param>
        /// <param name="signature">The signature to compare the payload against.</param>
        /// <returns>True if the signature was verified with one of the secrets.</returns>
        public static bool VerifySignatureSwapped(byte[] primaryKey, byte[] secondaryKey, string payload, string signature)
        {
            if (payload == null)
            {
                throw new ArgumentNullException(nameof(payload));
            }

            if (signature == null)
            {
                throw new ArgumentNullException(nameof(signature));
            }

            // Mirrors VerifySignature against SignSwapped output, with the same null and
            // key-length rules.
            bool sameSignature = false;
            if (primaryKey != null)
            {
                sameSignature = SameSignature(signature, SignSwapped(primaryKey, payload));
            }

            if (!sameSignature && secondaryKey != null)
            {
                sameSignature = SameSignature(signature, SignSwapped(secondaryKey, payload));
            }

            return sameSignature;
        }

        /// <summary>
        /// Compares two hex signatures, ignoring case, in a time that does not depend on where they differ.
        /// </summary>
        private static bool SameSignature(string signature, string expected)
        {
            signature = signature.ToUpperInvariant();
            expected = expected.ToUpperInvariant();
            int difference = signature.Length ^ expected.Length;
            for (int i = 0; i < expected.Length; i++)
            {
                difference |= (i < signature.Length ? signature[i] : 0) ^ expected[i];
            }

            return difference == 0;
        }
    }
}
