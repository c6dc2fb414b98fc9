/*
 * Runs Windows DISM against the running system to enable the NetFx3 feature without restarting,
 * logs each step through Trace, and returns dism's exit code.
 */
using System;
using System.Diagnostics;

namespace DotNetEnabler
{
    class Program
    {
        public static int EnableDotNet()
        {
            try
            {
                Trace.WriteLine("DotNetEnabler: InstallOrEnable");
                Process dism = new Process();
                dism.StartInfo.FileName = "dism";
                dism.StartInfo.Arguments = "/online /enable-feature /norestart /featurename:NetFx3";
                dism.StartInfo.CreateNoWindow = true;
                // Shell execution must be off for CreateNoWindow to take effect.
                dism.StartInfo.UseShellExecute = false;
                dism.Start();
                // ExitCode can be read only after the process has exited, so this wait must come
                // before it.
                dism.WaitForExit();
                Trace.WriteLine("Exit Code : " + dism.ExitCode);
                return dism.ExitCode;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DotNetEnabler: Exception ex : " + ex.ToString());
                return -1;
            }

        }
        static int Main(string[] args)
        {


            // The process exits with dism's exit code, or -1 when dism could not be run, so the
            // caller sees a failure.
            return EnableDotNet();
        }
    }
}
