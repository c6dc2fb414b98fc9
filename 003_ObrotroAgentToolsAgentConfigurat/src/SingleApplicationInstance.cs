namespace Obrotro.Agent.Tools.AgentConfiguration {
    public static class SingleApplicationInstance {
        private static SingleInstance s_singleInstance = null;
        private const string MutexId = @"Obrotro.Agent.Tools.AgentConfiguration";

        /// <remarks>
        /// Only the Top level App object should use this.
        /// </remarks>
        public static bool IsFirstInstance() {
            // IsSingleInstance is true only when this call created the mutex, and only then does this
            // thread own it.
            SingleInstance singleInstance = new SingleInstance(MutexId);
            if (singleInstance.IsSingleInstance) {
                s_singleInstance = singleInstance;
            }
            return singleInstance.IsSingleInstance;
        }

        public static void ReleaseInstance() {
            // ReleaseMutex must run on the thread that called IsFirstInstance.
            if (s_singleInstance != null) {
                s_singleInstance.Dispose();
            }
        }
    }
}
