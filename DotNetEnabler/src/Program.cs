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
                Process p = new Process();
                p.StartInfo.FileName = "dism";
                p.StartInfo.Arguments = "/online /enable-feature /norestart /featurename:NetFx3";
                p.StartInfo.CreateNoWindow = true;
                // UseShellExecute must be false for CreateNoWindow to apply; dism is then resolved
                // through the search path rather than the shell.
                p.StartInfo.UseShellExecute = false;
                p.Start();
                p.WaitForExit();
                Trace.WriteLine("Exit Code : " + p.ExitCode);
                return p.ExitCode;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DotNetEnabler: Exception ex : " + ex.ToString());
                // -1 marks a failure to launch or wait, kept apart from dism's own exit codes.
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
