using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using WinRegistryKey = Microsoft.Win32.RegistryKey;

namespace Obrotro.Agent.Tools.AgentConfiguration.PInvoke
{
  /// <summary>
  /// This Class represents a registry key.
  /// </summary>
  /// <remarks>
  /// This class was reimplemented to prevent namespace conflict between <see cref="WinRegistryKey"/> and our own registry key.
  /// </remarks>
  internal sealed class RegistryKey : IDisposable
  {
    /// <summary>
    /// The key names.
    /// </summary>
    private static readonly string[] s_keyNames = new string[]
    {
      "HKEY_CLASSES_ROOT",
      "HKEY_CURRENT_USER",
      "HKEY_LOCAL_MACHINE",
      "HKEY_USERS",
      "HKEY_PERFORMANCE_DATA",
      "HKEY_CURRENT_CONFIG",
      "HKEY_DYN_DATA"
    };

    /// <summary>
    /// Determine if the key has been disposed.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// The handle to the registy key.
    /// </summary>
    private Win32Native.SafeRegistryHandle _hkey;

    /// <summary>
    /// The registry view for this key.
    /// </summary>
    private readonly RegistryView _view;

    /// <summary>
    /// Determine if the key is HKEY_PERFORMANCE_DATA.
    /// </summary>
    private readonly bool _isPerfData;

    /// <summary>
    /// Determine if the key is a hive key.
    /// </summary>
    private readonly bool _isHiveKey;

    /// <summary>
    /// Initializes a new instance of the <see cref="RegistryKey" /> class.
    /// </summary>
    /// <param name="hive">The hive key.</param>
    /// <param name="view">For which registry view to open this registry key.</param>
    /// <remarks>This key represents the root of any other tree-structured info under Windows NT.</remarks>
    internal RegistryKey(Microsoft.Win32.RegistryHive hive, RegistryView view)
    {
      // The hive's enum value is used directly as the predefined hive handle.
      IntPtr hkey = new IntPtr((int)hive);
      // Clearing the top bits turns the hive value into an index into s_keyNames. For example,
      // LocalMachine (0x80000002) gives 2, which is "HKEY_LOCAL_MACHINE".
      int keyNameIndex = (int)hive & 0x0FFFFFFF;

      this._isPerfData = hive == Microsoft.Win32.RegistryHive.PerformanceData;
      // The handle owns its close only for the performance-data hive. Other hive handles are never
      // closed through this wrapper.
      this._hkey = new Win32Native.SafeRegistryHandle(hkey, this._isPerfData);
      this._view = view;
      // This flag keeps Dispose from disposing or nulling a hive handle.
      this._isHiveKey = true;

      // A hive value whose index is past the end of the table throws IndexOutOfRangeException.
      this.KeyName = s_keyNames[keyNameIndex];
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RegistryKey" /> class.
    /// </summary>
    /// <param name="hKey">The registry key.</param>
    /// <param name="keyName">The registry key name.</param>
    /// <param name="view">For which registry view to open this registry key.</param>
    /// <remarks>This method is used to create a new child registry key under a parent key.</remarks>
    private RegistryKey(Win32Native.SafeRegistryHandle hKey, string keyName, RegistryView view)
    {
      // Child keys never set _isHiveKey or _isPerfData, so both stay false.
      this._hkey = hKey;
      this.KeyName = keyName;
      this._view = view;
    }

    /// <summary>
    /// The name of this registry key.
    /// </summary>
    public string KeyName
    {
      get;
      private set;
    }

    /// <summary>
    /// Open a sub key of the current key.
    /// </summary>
    /// <param name="subKeyName">The sub key name.</param>
    /// <param name="writable">Writable access to the key.</param>
    /// <returns>The sub key.</returns>
    public RegistryKey OpenSubKey(string subKeyName, bool writable)
    {
      Win32Native.SamDesired rights;
      if (writable)
      {
        rights = Win32Native.SamDesired.KEY_WRITE | Win32Native.SamDesired.KEY_READ;
      }
      else
      {
        rights = Win32Native.SamDesired.KEY_READ;
      }

      // The view's numeric value is merged into the access mask, so its members must be valid
      // access-flag bits.
      rights = rights | (Win32Native.SamDesired)this._view;
      int result = Win32Native.RegOpenKeyEx(_hkey.DangerousGetHandle(), subKeyName, 0, rights, out IntPtr key);
      // Returning a key needs both a zero result and a handle that is neither 0 nor -1. The
      // subkey owns its handle, so disposing it closes the key, unless it is performance data.
      Win32Native.SafeRegistryHandle hKey = new Win32Native.SafeRegistryHandle(key, !this._isPerfData);
      if (result == 0 && !hKey.IsInvalid)
      {
        return new RegistryKey(hKey, this.KeyName + "\\" + subKeyName, this._view);
      }

      // Only these two access errors throw. Every other failure, such as a missing subkey, returns
      // null, so callers must check for null.
      if (result == 5 || result == 1346) // 5 Access Denied, 1346 no permissions
      {
        throw new Win32Exception(result);
      }

      return null;
    }

    /// <summary>
    /// Retrieve the specified value.
    /// </summary>
    /// <param name="name">Name of the value to retrieve.</param>
    /// <returns>The value associated with name, or an empty string if it can't be read.</returns>
    public string GetValue(string name)
    {
      uint lpType = 0;
      // lpcbData counts bytes while the StringBuilder capacity counts characters. 512 bytes holds
      // 256 UTF-16 characters, terminator included.
      uint lpcbData = 512;
      StringBuilder pvdata = new StringBuilder((int)lpcbData);
      // The return code is ignored. When the read fails, the builder stays empty and an empty
      // string comes back, as the summary states.
      Win32Native.RegGetValue(_hkey.DangerousGetHandle(), null, name, Win32Native.RRF_RT_REG_SZ, out lpType, pvdata, ref lpcbData);
      return pvdata.ToString();
    }

    /// <summary>
    /// Release the key handle if the key was not disposed.
    /// </summary>
    ~RegistryKey()
    {
      // Passing false skips the extra close in Dispose, which runs only on an explicit Dispose.
      Dispose(false);
    }

    /// <summary>
    /// Release the key.
    /// </summary>
    [SecuritySafeCritical]
    public void Dispose()
    {
      Dispose(true);
      // After an explicit Dispose the finalizer has nothing left to do, so it is suppressed.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Release the unmanaged resources that the key is using.
    /// </summary>
    /// <param name="disposing">Indicates whether to release unmanaged and managed resources, or just unmanaged resources.</param>
    private void Dispose(bool disposing)
    {
      // A repeated call, or a key whose handle was already cleared, does nothing.
      if (this._disposed || this._hkey == null)
      {
        return;
      }

      if (disposing && this._isPerfData)
      {
        // This close runs only when the key is a performance-data key and Dispose was called
        // explicitly.
        Win32Native.SafeRegistryHandle.RegCloseKey(new IntPtr((int)Microsoft.Win32.RegistryHive.PerformanceData));
      }

      // Only child keys dispose their handle. Hive keys keep _hkey and are only marked disposed.
      if (!this._isHiveKey)
      {
        try
        {
          // An IOException while closing is swallowed, so Dispose does not throw for it.
          this._hkey.Dispose();
        }
        catch (IOException)
        {
          // Failures to close the key are ignored.
        }
        finally
        {
          // Nulling the handle makes any later Dispose return early, even if closing failed.
          this._hkey = null;
        }
      }

      this._disposed = true;
    }

    /// <summary>
    /// PInvoke to Win32Native API.
    /// </summary>
    /// <remarks>
    /// This exists as a wrapper in order to simplify the updating of the WinReg code from .NETFX.
    /// </remarks>
    private static class Win32Native
    {
      /// <summary>
      /// RegGetValue flag that restricts the read to string (REG_SZ) values.
      /// </summary>
      internal const uint RRF_RT_REG_SZ = 0x00000002;

      /// <summary>
      /// Opens the specified registry key. Note that key names are not case sensitive.
      /// </summary>
      /// <param name="hKey">Handle to an open registry key.</param>
      /// <param name="lpSubKey">Name of the registry subkey to be opened.</param>
      /// <param name="ulOptions">Reserved; must be zero.</param>
      /// <param name="samDesired">Mask that specifies the access rights for the key.</param>
      /// <param name="hkResult">Pointer to a variable that receives a handle to the opened key.</param>
      /// <returns>If the function succeeds, the return value is ERROR_SUCCESS (0).</returns>
      [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Auto)]
      internal static extern int RegOpenKeyEx(
          IntPtr hKey,
          [MarshalAs(UnmanagedType.LPWStr)] string lpSubKey,
          int ulOptions,
          SamDesired samDesired,
          out IntPtr hkResult
      );

      /// <summary>
      /// Retrieves the type and data for the specified registry value.
      /// </summary>
      /// <param name="hKey">Handle to an open registry key.</param>
      /// <param name="lpSubKey">Name of the registry subkey to be opened.</param>
      /// <param name="lpValue">Name of the registry value.</param>
      /// <param name="dwFlags">Flags that restrict the data type of value to be queried.</param>
      /// <param name="lpType">Pointer to a variable that receives a code indicating the type of data stored in the specified value.</param>
      /// <param name="pvData">Pointer to a buffer that receives the value's data.</param>
      /// <param name="lpcbData">Pointer to a variable that, before the call, is used to specify the size, in bytes, of the buffer pointed to by the pvData parameter.</param>
      /// <returns>If the function succeeds, the return value is ERROR_SUCCESS (0).</returns>
      [DllImport("advapi32.dll", EntryPoint = "RegGetValue", CharSet = CharSet.Auto)]
      internal static extern long RegGetValue(
          IntPtr hKey,
          [MarshalAs(UnmanagedType.LPWStr)] string lpSubKey,
          [MarshalAs(UnmanagedType.LPWStr)] string lpValue,
          uint dwFlags,
          out uint lpType,
          [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pvData,
          ref uint lpcbData
      );

      /// <summary>
      /// Security and Access Rights.
      /// </summary>
      [Flags]
      public enum SamDesired
      {
        KEY_QUERY_VALUE = 0x1,
        KEY_SET_VALUE = 0x2,
        KEY_CREATE_SUB_KEY = 0x4,
        KEY_ENUMERATE_SUB_KEYS = 0x8,
        KEY_NOTIFY = 0x10,
        KEY_WRITE = 0x20006,
        KEY_READ = 0x20019,
      }

      /// <summary>
      /// Handle of a registry, it closes the handle during destruction.
      /// </summary>
      internal sealed class SafeRegistryHandle : SafeHandleZeroOrMinusOneIsInvalid
      {
        /// <summary>
        /// Initializes a new instance of the <see cref="SafeRegistryHandle" /> class.
        /// </summary>
        /// <param name="preexistingHandle">An <see cref="IntPtr" /> object that represents the pre-existing handle to use.</param>
        /// <param name="ownsHandle">
        /// <see langword="true" /> to reliably release the handle during the finalization phase;
        /// <see langword="false" /> to prevent reliable release (not recommended).
        /// </param>
        [SecurityCritical]
        internal SafeRegistryHandle(IntPtr preexistingHandle, bool ownsHandle) : base(ownsHandle)
        {
          // SetHandle stores the value without checking it. IsInvalid then reports true for 0 and
          // -1.
          base.SetHandle(preexistingHandle);
        }

        /// <summary>
        /// Closes the registry key handle.
        /// </summary>
        /// <returns>If the function succeeds, the return value is ERROR_SUCCESS (0).</returns>
        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey")]
        [SuppressUnmanagedCodeSecurity]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        internal static extern int RegCloseKey(IntPtr hKey);

        /// <summary>
        /// When overridden in a derived class, executes the code required to free the handle.
        /// </summary>
        /// <returns>
        /// <see langword="true" /> if the handle is released successfully; otherwise, in the event of a catastrophic failure, <see langword="false"/>.
        /// </returns>
        protected override bool ReleaseHandle()
        {
          // Release counts as successful only when RegCloseKey returns zero.
          return RegCloseKey(base.handle) == 0;
        }
      }
    }
  }
}
