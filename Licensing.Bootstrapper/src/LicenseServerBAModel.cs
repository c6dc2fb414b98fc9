/*
 * Wraps the running BootstrapperApplication so other code can reach the engine and command through
 * one object. It also carries a window handle and an integer result that any holder can read and
 * set. It has no logic of its own beyond these pass-throughs.
 */
namespace Licensing.Bootstrapper
{
    #region Using Directives
    using System;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    #endregion

    public class LicenseServerBAModel
    {
        private BootstrapperApplication bootstrapper;
        private IntPtr windowHandle = IntPtr.Zero;

        public LicenseServerBAModel(BootstrapperApplication BA)
        {
            bootstrapper = BA;
        }

        public BootstrapperApplication Bootstrapper
        {
            get
            {
                return bootstrapper;
            }
        }

        public Engine Engine
        {
            get
            {
                // Each access reads the engine from the bootstrapper again instead of keeping a
                // copy.
                return this.Bootstrapper.Engine;
            }
        }

        public Command Command
        {
            get
            {
                return this.Bootstrapper.Command;
            }
        }

        public IntPtr WindowHandle
        {
            get
            {
                return windowHandle;
            }

            set
            {
                windowHandle = value;
            }
        }

        /// <summary>
        /// This is a plain settable value. Nothing in this class reads it or sets it.
        /// </summary>
        public int Result { get; set; }
    }
}
