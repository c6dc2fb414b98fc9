/*
 * Runs the proxy validator, a password round trip through PasswordContainer and SecureString,
 * signing and verifying a string, and a wildcard match, printing each result to the console.
 */
using System;
using System.Linq;
using System.Security;
using Obrotro.Xaxd.Rendezvous;
using Obrotro.Xaxd.Utils.Strings;

namespace LibraryExample
{
    /// <summary>
    /// Proxy validation (002) and the string utilities (005).
    /// </summary>
    static class RendezvousAndStringsExample
    {
        public static void Run()
        {
            // A .pac URL is evaluated through winhttp.dll, which Mono does not have; only
            // host:port forms are given here.
            foreach (string proxy in new[] { "proxy.example.com:8080", "proxy.example.com:80:80" })
            {
                // The second input has an extra colon-separated field, so the loop prints the
                // result for a plain host:port form and one that is not.
                Console.WriteLine("ValidateProxy({0}): {1}", proxy, ProxyValidation.ValidateProxy(proxy, "http://www.example.com/"));
            }

            char[] secret = Password.GeneratePassword(12).ToCharArray();
            // The text is copied out first, because the array goes to the container and is checked
            // at the end for being all zero characters after Dispose.
            string original = new string(secret);
            using (PasswordContainer container = new PasswordContainer(secret))
            using (SecureString secure = container.AsSecureString)
            using (PasswordContainer copy = PasswordContainer.FromSecureString(secure))
            {
                Console.WriteLine("PasswordContainer round trip of a generated password: {0}", new string(copy.Password) == original ? "same" : "different");
            }
            Console.WriteLine("Password array cleared on Dispose: {0}", secret.All(c => c == '\0'));

            byte[] primary = Enumerable.Range(0, 64).Select(i => (byte)i).ToArray();
            byte[] secondary = Enumerable.Range(0, 64).Select(i => (byte)(255 - i)).ToArray();
            string payload = "user=alice;expires=2030-01-01";
            // The signature is made with the secondary key only; both keys go to VerifySignature,
            // and the second check appends a character to the payload.
            string signature = StringSignUtilities.Sign(secondary, payload);
            Console.WriteLine("Sign(secondary key, \"{0}\"): {1}", payload, signature);
            Console.WriteLine("VerifySignature: {0}; with the payload changed: {1}",
                StringSignUtilities.VerifySignature(primary, secondary, payload, signature),
                StringSignUtilities.VerifySignature(primary, secondary, payload + "x", signature));

            Console.WriteLine("WildcardMatch(\"Report-2024.TXT\", \"report-*.txt\", case-insensitive): {0}", StringUtilities.WildcardMatch("Report-2024.TXT", "report-*.txt", false));
        }
    }
}
