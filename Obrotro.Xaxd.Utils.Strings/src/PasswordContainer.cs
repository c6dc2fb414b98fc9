/*
 * Holds a password char array pinned with a GCHandle so the garbage collector cannot move it, and
 * wipes it on disposal. FromSecureString copies the unmanaged buffer into a new array, zeroes and
 * frees that buffer, then wraps the copy. Dispose, or the finalizer if Dispose was never called,
 * zeroes the array and frees the handle exactly once.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Obrotro.Xaxd.Utils.Strings
{
    /// <summary>
    /// Pin the password memory location so that it is not paged to the disk.
    /// </summary>
    public sealed class PasswordContainer : IDisposable
    {
        private GCHandle passwordGCHandle;
        /// <summary>
        /// A non-zero value means the handle is held and the array is not yet cleared; Dispose
        /// tests and resets it to run only once.
        /// </summary>
        private IntPtr passwordPtr;

        public PasswordContainer(char[] password)
        {
            if (password != null)
            {
                this.Password = password;
                // The caller's array is not copied, so Dispose zeroes that same array.
                passwordGCHandle = GCHandle.Alloc(this.Password, GCHandleType.Pinned);
                passwordPtr = passwordGCHandle.AddrOfPinnedObject();
            }
            else
            {
                this.Password = null;
                passwordPtr = IntPtr.Zero;
            }
        }

        ~PasswordContainer()
        {
            this.Dispose(false);
        }

        public char[] Password { get; }
        public SecureString AsSecureString
        {
            get
            {
                if (this.Password != null)
                {
                    SecureString result = new SecureString();
                    // Each get builds a new SecureString, which the caller must dispose.
                    foreach (char c in Password)
                    {
                        result.AppendChar(c);
                    }

                    return result;
                }

                return null;
            }
        }

        public static PasswordContainer FromSecureString(SecureString passwordSecure)
        {
            if (passwordSecure != null)
            {
                IntPtr passwordPtr = Marshal.SecureStringToGlobalAllocUnicode(passwordSecure);
                // SecureString.Length counts UTF-16 chars, matching the Unicode buffer copied
                // here.
                char[] passwordNetString = new char[passwordSecure.Length];
                Marshal.Copy(passwordPtr, passwordNetString, 0, passwordSecure.Length);
                Marshal.ZeroFreeGlobalAllocUnicode(passwordPtr);

                return new PasswordContainer(passwordNetString);
            }

            // Gives Password as null and a zero pointer, so Dispose does nothing.
            return new PasswordContainer(null);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The disposing flag is ignored, so the finalizer path clears the array just as
            // Dispose does.
            if (passwordPtr != IntPtr.Zero)
            {
                Array.Clear(this.Password, 0, this.Password.Length);
                passwordGCHandle.Free();
                passwordPtr = IntPtr.Zero;
            }
        }
    }
}
