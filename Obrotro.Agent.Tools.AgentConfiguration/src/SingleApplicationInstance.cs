/*
 * Uses one named mutex, owned by the first process that creates it, so a later process can tell
 * that another instance is already running.
 */
using System.Threading;

namespace Obrotro.Agent.Tools.AgentConfiguration {
    public static class SingleApplicationInstance {
        private static Mutex s_singleInstance = null;
        private const string MutexId = @"Obrotro.Agent.Tools.AgentConfiguration";

        /// <remarks>
        /// Only the Top level App object should use this.
        /// </remarks>
        public static bool IsFirstInstance() {
            bool result;
            // The flag is true only when this call created the mutex, which this thread then owns;
            // otherwise the handle is disposed.
            Mutex singleInstance = new Mutex(true, MutexId, out result);
            if (result) {
                // Kept in a static field so the mutex stays open and owned for the life of the
                // process.
                s_singleInstance = singleInstance;
            } else {
                singleInstance.Dispose();
            }
            return result;
        }

        public static void ReleaseInstance() {
            if (s_singleInstance != null) {
                // Must run on the thread that called IsFirstInstance, because a Mutex can only be
                // released by its owning thread.
                s_singleInstance.ReleaseMutex();
            }
        }
    }
}
