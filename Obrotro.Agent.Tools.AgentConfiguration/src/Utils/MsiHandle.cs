/*
 * Holds an MSI handle as an IntPtr and closes it through Msi.CloseHandle on Dispose or
 * finalization; IntPtr.Zero means nothing is held. Msi.OpenProduct fills it through the Handle
 * setter.
 */
using System;

namespace Obrotro.Agent.Tools.AgentConfiguration.Utils
{
    public sealed class MsiHandle : IDisposable
    {
        #region Construcors

        public MsiHandle(IntPtr handle)
        {
            _msiHandle = handle;
        }

        public MsiHandle()
        {
            _msiHandle = IntPtr.Zero;
        }

        #endregion

        #region Dispose Pattern

        ~MsiHandle()
        {
            Dispose();
        }

        #endregion

        #region Private Fields
        private IntPtr _msiHandle = IntPtr.Zero;
        #endregion

        #region Public Properties
        public IntPtr Handle
        {
            set
            {
                _msiHandle = value;
            }
            get
            {
                return _msiHandle;
            }
        }
        #endregion

        #region Disposable

        /// <summary>
        /// Does nothing when no handle is held. Otherwise it suppresses finalization, closes the
        /// handle and zeroes the field whatever the close returns, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_msiHandle != IntPtr.Zero)
            {
                GC.SuppressFinalize(this);

                if (_msiHandle != IntPtr.Zero)
                {
                    Msi.CloseHandle(this);
                }

                _msiHandle = IntPtr.Zero;
            }
        }

        #endregion
    }
}
