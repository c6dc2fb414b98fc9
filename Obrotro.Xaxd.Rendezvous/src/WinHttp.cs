using System;
using System.Runtime.InteropServices;

namespace Obrotro.Xaxd.Rendezvous
{
    /// <summary>
    /// The winhttp.dll functions and types used to evaluate a proxy auto-config (.pac) script.
    /// </summary>
    internal static class WinHttp
    {
        public enum AccessType
        {
            /// <summary>WINHTTP_ACCESS_TYPE_NO_PROXY: names are resolved and connected to directly.</summary>
            NoProxy = 1,
        }

        [Flags]
        public enum AutoProxyFlags
        {
            /// <summary>WINHTTP_AUTOPROXY_CONFIG_URL: the script is downloaded from AutoConfigUrl.</summary>
            AutoProxyConfigUrl = 0x00000002,
        }

        /// <summary>
        /// The last errors WinHttpOpen and WinHttpGetProxyForUrl report.
        /// </summary>
        public enum ErrorCodes
        {
            Success = 0,
            NotEnoughMemory = 8,
            InternalError = 12004,
            InvalidUrl = 12005,
            UnrecognizedScheme = 12006,
            LoginFailure = 12015,
            OperationCancelled = 12017,
            IncorrectHandleType = 12018,
            BadAutoProxyScript = 12166,
            UnableToDownloadScript = 12167,
            AutoProxyServiceError = 12178,
            AutoDetectionFailed = 12180,
        }

        /// <summary>
        /// WINHTTP_AUTOPROXY_OPTIONS.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINHTTP_AUTOPROXY_OPTIONS
        {
            public AutoProxyFlags Flags;
            public int AutoDetectFlags;
            public string AutoConfigUrl;
            public IntPtr Reserved1;
            public int Reserved2;
            public bool AutoLogonIfChallenged;
        }

        /// <summary>
        /// WINHTTP_PROXY_INFO. Proxy and ProxyBypass are allocated by WinHTTP and freed by the
        /// caller with GlobalFree.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINHTTP_PROXY_INFO
        {
            public AccessType AccessType;
            public IntPtr Proxy;
            public IntPtr ProxyBypass;
        }

        [DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr WinHttpOpen(string userAgent, AccessType accessType, string proxyName, string proxyBypass, int flags);

        [DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WinHttpGetProxyForUrl(IntPtr session, string url, ref WINHTTP_AUTOPROXY_OPTIONS autoProxyOptions, out WINHTTP_PROXY_INFO proxyInfo);

        [DllImport("winhttp.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WinHttpCloseHandle(IntPtr handle);
    }
}
