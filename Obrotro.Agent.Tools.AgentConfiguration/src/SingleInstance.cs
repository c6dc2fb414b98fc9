using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace Obrotro.Agent.Tools.AgentConfiguration {
    /// <summary>
    /// Keeps an application to one running instance: the first instance to create the named mutex owns it
    /// until it is disposed. The License Server configuration tool uses it.
    /// </summary>
    public sealed class SingleInstance : IDisposable {
        private const int SW_RESTORE = 9;

        private Mutex _mutex;
        private readonly bool _isSingleInstance;

        /// <param name="id">Name of the mutex, the same for every instance of the application.</param>
        public SingleInstance(string id) {
            // _isSingleInstance is true only when this call created the mutex, and only then does this
            // thread own it.
            _mutex = new Mutex(true, id, out _isSingleInstance);
        }

        /// <summary>
        /// True when no other instance held the mutex.
        /// </summary>
        public bool IsSingleInstance {
            get { return _isSingleInstance; }
        }

        /// <summary>
        /// The GUID of the entry assembly (its GuidAttribute), or null when it declares none.
        /// </summary>
        public static string GetGUID() {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly == null) {
                return null;
            }

            object[] attributes = entryAssembly.GetCustomAttributes(typeof(GuidAttribute), false);
            return attributes.Length > 0 ? ((GuidAttribute)attributes[0]).Value : null;
        }

        /// <summary>
        /// Restores and activates the main window of the other running instance of this program.
        /// </summary>
        public void BringProcessToFront() {
            Process current = Process.GetCurrentProcess();
            foreach (Process process in Process.GetProcessesByName(current.ProcessName)) {
                if (process.Id != current.Id && process.MainWindowHandle != IntPtr.Zero) {
                    ShowWindow(process.MainWindowHandle, SW_RESTORE);
                    SetForegroundWindow(process.MainWindowHandle);
                    break;
                }
            }
        }

        /// <remarks>
        /// ReleaseMutex must run on the thread that created this object.
        /// </remarks>
        public void Dispose() {
            if (_mutex != null) {
                if (_isSingleInstance) {
                    _mutex.ReleaseMutex();
                }
                _mutex.Close();
                _mutex = null;
            }
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }
}
