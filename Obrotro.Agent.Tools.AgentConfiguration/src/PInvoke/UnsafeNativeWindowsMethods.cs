/*
 * Declares the Windows API imports the agent configuration calls and maps some of their results
 * onto managed types. GetVersionEx fills an OSVERSIONINFOEX from GetVersionExW and turns its major
 * and minor version and product type into the OS enum, calling GetSystemMetrics only to tell
 * Server 2003 from 2003 R2. CreateSymbolicLinkFile turns a failed CreateSymbolicLinkW into a
 * Win32Exception. The msi.dll and httpapi.dll imports are exposed as they are, with the enums and
 * structs their calls need; the HTTP configuration calls take IntPtr buffers, so callers marshal
 * the URL-reservation structs into unmanaged memory themselves.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace Obrotro.Agent.Tools.AgentConfiguration.PInvoke
{
    /// <summary>
    /// The Windows API calls of the agent configuration: kernel32 (version, symbolic links),
    /// msi.dll (installed products) and httpapi.dll (URL reservations).
    /// </summary>
    internal sealed class UnsafeNativeWindowsMethods
    {
        #region kernel32

        /// <summary>
        /// The wProductType value for a workstation; any other product type is treated as a server
        /// below.
        /// </summary>
        private const byte VER_NT_WORKSTATION = 1;
        /// <summary>
        /// GetSystemMetrics index that reads nonzero on Server 2003 R2, used only for version 5.2
        /// servers.
        /// </summary>
        private const int SM_SERVERR2 = 89;

        /// <summary>
        /// Sequential Unicode layout matching OSVERSIONINFOEXW, including the fixed 128-character
        /// service pack string, so the native call can fill it in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("kernel32.dll", EntryPoint = "GetVersionExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVersionExNative(ref OSVERSIONINFOEX versionInfo);

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);

        [DllImport("kernel32.dll", EntryPoint = "CreateSymbolicLinkW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CreateSymbolicLink(string symlinkFileName, string targetFileName, int flags);

        /// <summary>
        /// Makes <paramref name="link"/> a symbolic link to the file <paramref name="target"/>;
        /// a failure throws Win32Exception.
        /// </summary>
        public void CreateSymbolicLinkFile(string link, string target)
        {
            if (!CreateSymbolicLink(link, target, 0))
            {
                // SetLastError = true on the import keeps the native error code for
                // GetLastWin32Error to read.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// The running Windows version. Versions after Windows 8 report as Windows 8; a version
        /// the enum has no member for gives OS.Invalid.
        /// </summary>
        public static OS GetVersionEx()
        {
            // The size field must be set before the call, because the API uses it to know that the
            // extended structure was passed.
            var info = new OSVERSIONINFOEX { dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX)) };
            if (!GetVersionExNative(ref info))
            {
                return OS.Invalid;
            }

            var workstation = info.wProductType == VER_NT_WORKSTATION;
            var version = new Version(info.dwMajorVersion, info.dwMinorVersion);
            // Every version from 6.2 up lands here; for example 6.3 or 10.0 gives Windows8 on a
            // workstation and Windows8Server otherwise.
            if (version >= new Version(6, 2))
            {
                return workstation ? OS.Windows8 : OS.Windows8Server;
            }

            if (version == new Version(6, 1))
            {
                return workstation ? OS.Windows7 : OS.WindowsServer2008R2;
            }

            if (version == new Version(6, 0))
            {
                // A 6.0 server has no enum member, so it gives Invalid.
                return workstation ? OS.WindowsVista : OS.Invalid;
            }

            if (version == new Version(5, 2))
            {
                // A workstation reporting 5.2 is returned as Windows XP.
                if (workstation)
                {
                    return OS.WindowsXP;
                }

                // Nonzero SM_SERVERR2 means R2, so a 5.2 server with that metric set gives
                // WindowsServer2003R2.
                return GetSystemMetrics(SM_SERVERR2) != 0 ? OS.WindowsServer2003R2 : OS.WindowsServer2003;
            }

            if (version == new Version(5, 1))
            {
                return OS.WindowsXP;
            }

            // Only a 5.0 server maps to a member here; a 5.0 workstation, or any other version
            // such as 4.0, gives Invalid.
            return version == new Version(5, 0) && !workstation ? OS.Windows2000Server : OS.Invalid;
        }

        #endregion

        #region msi.dll

        /// <summary>
        /// INSTALLUILEVEL values.
        /// </summary>
        public enum InstallUILevel
        {
            /// <summary>
            /// The only level declared; MsiSetInternalUI takes a uint, so callers cast it.
            /// </summary>
            None = 2
        }

        /// <summary>
        /// INSTALLSTATE values; Default means installed for the current user or the machine.
        /// </summary>
        public enum PackageInstallState
        {
            /// <summary>
            /// MsiQueryProductState returns an int, so its result is compared against this value
            /// after a cast.
            /// </summary>
            Default = 5
        }

        /// <summary>
        /// Returns a Windows error code, where zero means success; a handle it opens must be
        /// released with MsiCloseHandle.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiOpenProduct(string product, out IntPtr productHandle);

        [DllImport("msi.dll")]
        public static extern uint MsiCloseHandle(IntPtr handle);

        [DllImport("msi.dll")]
        public static extern uint MsiSetInternalUI(uint uiLevel, IntPtr window);

        /// <summary>
        /// valueLength goes in as the buffer's capacity in characters and comes back as the length
        /// of the value.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiGetProductProperty(IntPtr productHandle, string property, StringBuilder value, ref int valueLength);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiQueryProductState(string product);

        /// <summary>
        /// Callers step productIndex up from zero to walk the products that share the upgrade code,
        /// until the call returns a nonzero code.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiEnumRelatedProducts(string upgradeCode, uint reserved, uint productIndex, StringBuilder productBuffer);

        #endregion

        #region httpapi.dll

        /// <summary>
        /// The HTTP Server API version HttpInitialize was last called with.
        /// </summary>
        public static HTTPAPI_VERSION version;

        /// <summary>
        /// Two 16-bit fields in order, passed by value to HttpInitialize and HttpTerminate's
        /// session.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct HTTPAPI_VERSION
        {
            public ushort HttpApiMajorVersion;
            public ushort HttpApiMinorVersion;

            public HTTPAPI_VERSION(ushort majorVersion, ushort minorVersion)
            {
                HttpApiMajorVersion = majorVersion;
                HttpApiMinorVersion = minorVersion;
            }
        }

        public enum HTTP_SERVICE_CONFIG_ID
        {
            /// <summary>
            /// Selects URL reservation (URL ACL) records in the query, set and delete calls.
            /// </summary>
            HttpServiceConfigUrlAclInfo = 2
        }

        public enum HTTP_SERVICE_CONFIG_QUERY_TYPE
        {
            /// <summary>
            /// With dwToken counting up from zero, repeated queries walk every URL reservation
            /// until the call reports no more items.
            /// </summary>
            HttpServiceConfigQueryNext = 1
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct HTTP_SERVICE_CONFIG_URLACL_KEY
        {
            /// <summary>
            /// Marshalled as a pointer to a Unicode string, so the struct holds only that pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UrlPrefix;

            public HTTP_SERVICE_CONFIG_URLACL_KEY(string urlPrefix)
            {
                UrlPrefix = urlPrefix;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct HTTP_SERVICE_CONFIG_URLACL_PARAM
        {
            /// <summary>
            /// The reservation's security descriptor in SDDL text form.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string StringSecurityDescriptor;

            public HTTP_SERVICE_CONFIG_URLACL_PARAM(string securityDescriptor)
            {
                StringSecurityDescriptor = securityDescriptor;
            }
        }

        /// <summary>
        /// The key followed by its parameter, the layout the set and delete calls expect for a URL
        /// reservation.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct HTTP_SERVICE_CONFIG_URLACL_SET
        {
            public HTTP_SERVICE_CONFIG_URLACL_KEY KeyDesc;
            public HTTP_SERVICE_CONFIG_URLACL_PARAM ParamDesc;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HTTP_SERVICE_CONFIG_URLACL_QUERY
        {
            public HTTP_SERVICE_CONFIG_QUERY_TYPE QueryDesc;
            public HTTP_SERVICE_CONFIG_URLACL_KEY KeyDesc;
            /// <summary>
            /// Index of the record to return when QueryDesc is QueryNext.
            /// </summary>
            public uint dwToken;
        }

        /// <summary>
        /// Must succeed before the other Http calls, and each successful call is paired with
        /// HttpTerminate using the same flags.
        /// </summary>
        [DllImport("httpapi.dll")]
        public static extern uint HttpInitialize(HTTPAPI_VERSION version, uint flags, IntPtr reserved);

        [DllImport("httpapi.dll")]
        public static extern uint HttpTerminate(uint flags, IntPtr reserved);

        /// <summary>
        /// When the output buffer is too small, returnLength reports the size needed, so callers
        /// can allocate and call again.
        /// </summary>
        [DllImport("httpapi.dll")]
        public static extern uint HttpQueryServiceConfiguration(IntPtr serviceHandle, HTTP_SERVICE_CONFIG_ID configId, IntPtr inputConfigInfo, int inputConfigInfoLength, IntPtr outputConfigInfo, int outputConfigInfoLength, out int returnLength, IntPtr overlapped);

        [DllImport("httpapi.dll")]
        public static extern uint HttpSetServiceConfiguration(IntPtr serviceHandle, HTTP_SERVICE_CONFIG_ID configId, IntPtr configInformation, int configInformationLength, IntPtr overlapped);

        [DllImport("httpapi.dll")]
        public static extern uint HttpDeleteServiceConfiguration(IntPtr serviceHandle, HTTP_SERVICE_CONFIG_ID configId, IntPtr configInformation, int configInformationLength, IntPtr overlapped);

        #endregion
    }
}
