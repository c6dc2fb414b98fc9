/*
 * Reads data about installed Windows Installer products. GetInstalledVersions walks the products
 * that share an upgrade code, keeps those whose install state is Default, and parses each one's
 * ProductVersion property into an MsiVersion. Property reads go through
 * GetInstalledProductProperty. It opens the product under a shared lock with installer UI switched
 * off, then restores the previous UI level. The native wrappers are static and return raw status
 * codes, or null or empty strings. The instance exists only to supply a logger for version parsing
 * errors.
 */
using Obrotro.Agent.Tools.AgentConfiguration.Logging;
using Obrotro.Agent.Tools.AgentConfiguration.PInvoke;

using Unity;

using System;
using System.Collections.Generic;
using System.Text;

namespace Obrotro.Agent.Tools.AgentConfiguration.Utils
{
    internal class Msi
    {
        #region Private Fields
        private const uint ERROR_SUCCESS = 0;
        private const uint ERROR_MORE_DATA = 234;
        /// <summary>
        /// Static, so all callers in every instance share it. MsiSetInternalUI changes a
        /// process-wide setting, so the set, open, read and restore steps must not interleave
        /// between threads.
        /// </summary>
        private static object packageProductLock = new object(); // synchronises access to various package functions
        private readonly ILogger _logger;
        #endregion

        #region Public Properties
        /// <summary>
        /// Name of the installer property holding the product version, passed to
        /// GetInstalledProductProperty.
        /// </summary>
        public static string ProductVersionId   // return specific properties of the product
        {
            get
            {  return "ProductVersion";
            }
        }
        #endregion

        #region Constructor

        public Msi(IUnityContainer container)
        {
            _logger = container.Resolve<ILogger>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null if the product cannot be opened and string.Empty if the property is missing
        /// or unreadable; otherwise it returns the value. Leaving the using block disposes the
        /// MsiHandle, which closes the opened product.
        /// </summary>
        public static string GetInstalledProductProperty(string productCode, string property)
        {
            string value = null;

            lock(packageProductLock)
            {
                using (var productHandle = new MsiHandle())
                {
                    // The level returned here is kept so it can be put back once the read is done.
                    var existingInternalInstallUI = SetInternalUI(UnsafeNativeWindowsMethods.InstallUILevel.None, IntPtr.Zero); // ensure that UI dialogs are suppressed

                    if (OpenProduct(productCode, productHandle) == ERROR_SUCCESS)
                    {
                        value = GetProductProperty(productHandle, property);    // read property from handle and return
                    }

                    SetInternalUI(existingInternalInstallUI, IntPtr.Zero); // restore previous UI level
                }
            }

            return value;
        }

        /// <summary>
        /// Appends to the caller's list and returns whether the list is non-empty afterwards, so
        /// entries present before the call also make it true. Enumeration stops at the first index
        /// for which EnumRelatedProducts returns null, whatever the cause.
        /// </summary>
        public bool GetInstalledVersions(string upgradeCode, IList<MsiVersion> versions)
        {
            uint index = 0;
            string productCode;

            while ((productCode = EnumRelatedProducts(upgradeCode, index++)) != null) // loop through applications of interest
            {
                MsiVersion version;
                
                // Products whose version cannot be parsed are skipped rather than added as Min.
                if (QueryProductState(productCode) == UnsafeNativeWindowsMethods.PackageInstallState.Default
                    && GetInstalledProductVersion(productCode, out version))
                {
                    versions.Add(version);
                }
            }

            return versions.Count > 0;
        }

        /// <summary>
        /// A missing product (null), a missing property (empty) or text such as "abc" all make
        /// FromString throw ArgumentException. That is logged and reported as false, with version
        /// set to Min.
        /// </summary>
        public bool GetInstalledProductVersion(string productCode, out MsiVersion version)
        {
            var installedVersion = GetInstalledProductProperty(productCode, ProductVersionId);

            try
            {
                version = MsiVersion.FromString(installedVersion);
                return true;
            }
            catch (ArgumentException exe)
            {
                _logger.LogError("Error getting product version: {0}", exe.Message);
                version = MsiVersion.Min;
                return false;
            }           
        }

        #endregion

        #region Native Wrappers

        /// <summary>
        /// The handle is stored even when the open fails, so the caller's MsiHandle holds whatever
        /// value came back.
        /// </summary>
        public static uint OpenProduct(string product, MsiHandle msiHandle)
        {
            IntPtr phProduct;

            var result = UnsafeNativeWindowsMethods.MsiOpenProduct(product, out phProduct);
            
            msiHandle.Handle = phProduct;

            return result;
        }

        /// <summary>
        /// Clears the stored handle only on success, so a failed close leaves it set.
        /// </summary>
        public static uint CloseHandle(MsiHandle msiHandle)
        {
            var result = UnsafeNativeWindowsMethods.MsiCloseHandle(msiHandle.Handle);

            if (result == ERROR_SUCCESS)
            {
                msiHandle.Handle = IntPtr.Zero;
            }

            return result;
        }

        /// <summary>
        /// Returns the level in force before the change, which the caller can pass back to restore
        /// it.
        /// </summary>
        internal static UnsafeNativeWindowsMethods.InstallUILevel SetInternalUI(UnsafeNativeWindowsMethods.InstallUILevel uiLevel, IntPtr phWindow)
        {
            return (UnsafeNativeWindowsMethods.InstallUILevel)UnsafeNativeWindowsMethods.MsiSetInternalUI((uint)uiLevel, phWindow);
        }

        /// <summary>
        /// Uses two calls. The first, with a zero-capacity buffer, is expected to return
        /// ERROR_MORE_DATA and set valueLength to the character count without the terminator; any
        /// other first result yields string.Empty. Example: a value "1.2.3" gives 5, the buffer is
        /// made 6, and the second call fills it.
        /// </summary>
        public static string GetProductProperty(MsiHandle msiHandle, string property)
        {
            int valueLength = 0; // length in characters not including terminating null character

            var er = UnsafeNativeWindowsMethods.MsiGetProductProperty(msiHandle.Handle, property, new StringBuilder(valueLength), ref valueLength);

            if (er != ERROR_MORE_DATA)// ERROR_MORE_DATA, so now we know the length of the property
            {
                return string.Empty; // otherwise ERROR_UNKNOWN_PROPERTY returned because there is no such property
            }

            var valueBuf = new StringBuilder(++valueLength); // create buffer with extra length for terminating 0

            var result = UnsafeNativeWindowsMethods.MsiGetProductProperty(msiHandle.Handle, property, valueBuf, ref valueLength);

            if (result != ERROR_SUCCESS)
            {
                return string.Empty; // return empty string if any result other than ERROR_SUCCESS
            }

            // After the second call valueLength holds the characters copied, so the terminator is
            // excluded.
            return valueBuf.ToString(0, valueLength);
        }

        internal static UnsafeNativeWindowsMethods.PackageInstallState QueryProductState(string product)
        {
            return (UnsafeNativeWindowsMethods.PackageInstallState)UnsafeNativeWindowsMethods.MsiQueryProductState(product);
        }

        /// <summary>
        /// Returns the product code at index, or null on any non-success status, which ends the
        /// loop in GetInstalledVersions. The 39-character buffer fits a braced GUID product code of
        /// 38 characters plus its terminator.
        /// </summary>
        public static string EnumRelatedProducts(string upgradeCode, uint index)
        {
            var sb = new StringBuilder(39);

            if (UnsafeNativeWindowsMethods.MsiEnumRelatedProducts(upgradeCode, 0, index, sb) == ERROR_SUCCESS)
            {
                return sb.ToString(); // ERROR_SUCCESS
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
