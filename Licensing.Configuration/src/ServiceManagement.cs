/*
 * Starts, stops, sets the startup type of, and registers with a failover cluster three Windows
 * services named by fixed strings, plus a fourth that only the cluster registration touches. Each
 * public method works through the services one after another and reports percentage milestones
 * through the OperationProgress event. Failures come back as an OperationResult. Most failure
 * paths in the start, auto-startup and registration methods also record a result in
 * InstallationEnvironment.ResultHandler. No state is kept between calls other than the event's
 * subscribers, and every call builds its own WindowsService objects.
 */
namespace Licensing.Configuration
{
    #region using
    using System;
    using System.Diagnostics;
    using Licensing.Common;
    using Obrotro.Agent.Tools.AgentConfiguration.Utils;
    #endregion

    /// <summary>
    /// Every method here builds its WindowsService objects and sc process settings locally, so one
    /// call never sees objects left by another.
    /// </summary>
    public class ServiceManagement
    {
        /// <summary>
        /// Raised synchronously on the calling thread by StartServices, StopServices and
        /// SetLsServicesStartupTypesToAuto. SetLsServicesStartupTypesToDisabled and
        /// RegisterServices never raise it.
        /// </summary>
        public event EventHandler<ProgressEventArgs> OperationProgress;

        /// <summary>
        /// Clamps the value into 0..100 before raising the event, so subscribers never see an
        /// out-of-range percentage. For example, 120 is sent as 100 and -5 as 0.
        /// </summary>
        private void UpdateProgress(int currentProgress)
        {
            if (currentProgress > 100)
            {
                currentProgress = 100;
            }

            if (currentProgress < 0)
            {
                currentProgress = 0; // reset if negative
            }

            // The state is always Configuring, whichever operation is reporting progress.
            ProgressEventArgs args = new ProgressEventArgs(currentProgress, InstallationState.Configuring);
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot turn the invocation into a null call.
            EventHandler<ProgressEventArgs> handler = this.OperationProgress;

            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Start SLS and Port services
        /// </summary>
        /// <returns>
        /// Success or failure
        /// </returns>
        public OperationResult StartServices()
        {
            // Each stage gets its own timeout: 10 s for the web services service, 7 s for
            // licensing, 5 s for the port service, and 2 s for the final checks.
            TimeSpan timeout = TimeSpan.FromMilliseconds(10000); // 10 sec
            #region ObrotroWebServicesForLicensing
            WindowsService wsWebServices = new WindowsService("ObrotroWebServicesForLicensing");

            // A service that is already running is left alone here. Only the licensing service is
            // restarted when found running.
            if (!WindowsService.IsServiceRunning("ObrotroWebServicesForLicensing"))
            {
                Log.TraceInfo("{0} not started. Starting service ", "ObrotroWebServicesForLicensing");
                // A TimedOut result is not an error here. The service is left to finish starting,
                // and the final checks from progress 90 onward decide whether the run succeeds.
                WindowsServiceStatus status = wsWebServices.Start(timeout);
                // Only Failed ends the method early. Any other status lets the method carry on to
                // the next service.
                switch (status)
                {
                    case WindowsServiceStatus.Failed:
                        Log.TraceError("{0} is failed to start ", "ObrotroWebServicesForLicensing");
                        InstallationEnvironment.ResultHandler.SetResult(OperationResult.WSLServiceStartFailure);
                        return OperationResult.WSLServiceStartFailure;

                    case WindowsServiceStatus.TimedOut:
                        Log.TraceInfo("{0} is taking more time to start ", "ObrotroWebServicesForLicensing");
                        break;

                    default: // All is well
                        Log.TraceInfo("{0} is up and running ", "ObrotroWebServicesForLicensing");
                        break;
                }
            }
            else
            {
                // Already in running state
                Log.TraceInfo("{0} is running ", "ObrotroWebServicesForLicensing");
            }

            #endregion

            #region ObrotroLicensing

            // Progress reaches 30 only after the first service has been handled without a Failed
            // status.
            UpdateProgress(30);
            timeout = TimeSpan.FromMilliseconds(7000);
            WindowsService wsLicensingService = new WindowsService("Obrotro Licensing");
            // Either way this block ends with a start attempt: a stopped service is started, and a
            // running one is stopped and started again.
            if (!WindowsService.IsServiceRunning("Obrotro Licensing"))
            {
                Log.TraceInfo("{0} not started. Starting service ", "Obrotro Licensing");
                WindowsServiceStatus status = wsLicensingService.Start(timeout);
                
                switch (status)
                {
                    case WindowsServiceStatus.Failed:
                        Log.TraceError("{0} is failed to start ", "Obrotro Licensing");
                        InstallationEnvironment.ResultHandler.SetResult(OperationResult.LicensingServiceStartFailure);
                        return OperationResult.LicensingServiceStartFailure;
                    case WindowsServiceStatus.TimedOut:
                        Log.TraceInfo("{0} is taking more time to start ", "Obrotro Licensing");
                        break;

                    default: // All is well
                        Log.TraceInfo("{0} is up and running ", "Obrotro Licensing");
                        break;
                }
            }
            else
            {
               Log.TraceInfo("{0} is already running", "Obrotro Licensing");
                WindowsServiceStatus status;

                // stop first
                status = wsLicensingService.Stop(timeout);

                // Only Failed aborts. A TimedOut stop goes on to the running check below, which
                // waits further if the service has not stopped yet.
                if (status == WindowsServiceStatus.Failed)
                {
                    Log.TraceError("{0} is failed to stop", "Obrotro Licensing");
                    // A stop failure during the restart returns ServiceStopError directly, while
                    // start failures report LicensingServiceStartFailure.
                    return OperationResult.ServiceStopError;
                }

                // wait for it to stop if it's taking some time
                if (WindowsService.IsServiceRunning("Obrotro Licensing"))
                {
                    // Only Failed aborts here too. A wait that returns TimedOut still falls
                    // through to the Start call below.
                    status = wsLicensingService.WaitFor(WaitForService.ToStop, timeout);

                    // check for failures
                    if (status == WindowsServiceStatus.Failed)
                    {
                        Log.TraceError(" wait for {0} to stop has failed", "Obrotro Licensing");
                        return OperationResult.ServiceStopError;
                    }
                }

                // now start the service.
                status = wsLicensingService.Start(timeout);
                // After a restart, TimedOut is again tolerated; the 2 s wait at the end makes the
                // final decision.
                switch (status)
                {
                    case WindowsServiceStatus.Failed:
                        Log.TraceError(" {0} is failed to start", "Obrotro Licensing");
                        InstallationEnvironment.ResultHandler.SetResult(OperationResult.LicensingServiceStartFailure);
                        return OperationResult.LicensingServiceStartFailure;
                    case WindowsServiceStatus.TimedOut:
                        Log.TraceInfo(" {0} is taking more time to start", "Obrotro Licensing");
                        break;

                    default: // All is well
                        Log.TraceInfo(" {0} is taking more time to start", "Obrotro Licensing");
                        break;
                }
            }

            #endregion

            #region ObrotroLSPortService

            // Progress 60 marks that the licensing service has been started or restarted without a
            // Failed status.
            UpdateProgress(60);
            timeout = TimeSpan.FromMilliseconds(5000);

            WindowsService wsPortService = new WindowsService("GalretiaLSPortSvc");
            // The port service is handled like the web services service: it is started only if not
            // running, and the 5 s timeout applies.
            if (!WindowsService.IsServiceRunning("GalretiaLSPortSvc"))
            {
                Log.TraceInfo("{0} not started. Starting service ", "GalretiaLSPortSvc");
                switch (wsPortService.Start(timeout))
                {
                    case WindowsServiceStatus.Failed:
                        Log.TraceError("{0} is failed to start ", "GalretiaLSPortSvc");
                        InstallationEnvironment.ResultHandler.SetResult(OperationResult.SupportServiceStartFailure);
                        return OperationResult.SupportServiceStartFailure;
                    case WindowsServiceStatus.TimedOut:
                        Log.TraceInfo("{0} is taking more time to start ", "GalretiaLSPortSvc");
                        break;

                    default: // All is well
                        Log.TraceInfo("{0} is up and running ", "GalretiaLSPortSvc");
                        break;
                }
            }
            else
            {
                Log.TraceInfo("{0} is running ", "GalretiaLSPortSvc");
            }

            #endregion

            // The final checks run in the order licensing, port, web services. Each waits up to 2
            // s, and only for a service not yet reported as running.
            UpdateProgress(90);
            timeout = TimeSpan.FromMilliseconds(2000);
            
            // Wait until both services are actually up because because we might be in the process of attempting restart and services might not
            // be running, but in pending start state.
            if (!WindowsService.IsServiceRunning("Obrotro Licensing"))
            {
                Log.TraceInfo("{0} is not started yet", "Obrotro Licensing");
                // A fresh WindowsService object is built for the wait instead of reusing the one
                // from the restart block.
                wsLicensingService = new WindowsService("Obrotro Licensing");
                WindowsServiceStatus status = wsLicensingService.WaitFor(WaitForService.ToStart, timeout);

                // Anything other than Successful counts as failure here, including a second TimedOut.
                // This is the point where a slow start finally becomes an error.
                if (status != WindowsServiceStatus.Successful)
                {
                    Log.TraceError("Wait for {0} to start has failed with {1}", "Obrotro Licensing", status.ToString());
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.LicensingServiceStartFailure);
                    return OperationResult.LicensingServiceStartFailure;
                }
            }

            // Progress 93 is reached only if the licensing service is running or came up within
            // the 2 s wait.
            UpdateProgress(93);
            if (!WindowsService.IsServiceRunning("GalretiaLSPortSvc"))
            {
                Log.TraceInfo("{0} is not started yet", "GalretiaLSPortSvc");
                // A fresh object is built again, as for the licensing service above.
                wsPortService = new WindowsService("GalretiaLSPortSvc");

                WindowsServiceStatus status = wsPortService.WaitFor(WaitForService.ToStart, timeout);
                if (status != WindowsServiceStatus.Successful)
                {
                    Log.TraceError("Wait for {0} to start has failed with {1}", "GalretiaLSPortSvc", status.ToString());
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.SupportServiceStartFailure);
                    return OperationResult.SupportServiceStartFailure;
                }
            }

            UpdateProgress(96);
            if (!WindowsService.IsServiceRunning("ObrotroWebServicesForLicensing"))
            {
                Log.TraceInfo("{0} is not started yet", "ObrotroWebServicesForLicensing");
                // The wait here reuses the object created when the method began.
                WindowsServiceStatus status = wsWebServices.WaitFor(WaitForService.ToStart, timeout);
                if (status != WindowsServiceStatus.Successful)
                {
                    Log.TraceError("Wait for {0} to start has failed with {1}", "ObrotroWebServicesForLicensing", status.ToString());
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.WSLServiceStartFailure);
                    return OperationResult.WSLServiceStartFailure;
                }
            }

            // Success means all three services were seen running or became running within the
            // final waits.
            UpdateProgress(100);
            return OperationResult.Success;
        }

        /// <summary>
        /// Stop the sls and port services
        /// </summary>
        /// <returns>
        /// Success or failure
        /// </returns>
        public OperationResult StopServices()
        {
            // Starts as Success and changes at most once, to ServiceStopError. The method never
            // returns early, so every service gets a stop attempt even after an earlier failure.
            OperationResult result = OperationResult.Success;
            // All three stops share this single 5 s timeout value.
            TimeSpan timeout = TimeSpan.FromMilliseconds(5000); // 5 sec
            #region ObrotroWebServicesForLicensing
            // The stop order is web services, port, licensing, which differs from the start order
            // of web services, licensing, port.
            WindowsService wsWebServices = new WindowsService("ObrotroWebServicesForLicensing");
            if (WindowsService.IsServiceRunning("ObrotroWebServicesForLicensing"))
            {
                Log.TraceInfo("{0} is running, stopping it", "ObrotroWebServicesForLicensing");
                // Only a Failed status counts as an error at this point. TimedOut is left to the
                // final stopped checks.
                if (wsWebServices.Stop(timeout) == WindowsServiceStatus.Failed)
                {
                    Log.TraceInfo("{0} failed to stop", "ObrotroWebServicesForLicensing");
                    result = OperationResult.ServiceStopError;
                }
            }
            #endregion

            #region ObrotroLSPortService
            // Progress moves in thirds, 33 and 66, as each stop attempt finishes, whatever its
            // outcome.
            UpdateProgress(33);

            WindowsService wsPortService = new WindowsService("GalretiaLSPortSvc");
            if (WindowsService.IsServiceRunning("GalretiaLSPortSvc"))
            {
                Log.TraceInfo("{0} is running, stopping it", "GalretiaLSPortSvc");
                if (wsPortService.Stop(timeout) == WindowsServiceStatus.Failed)
                {
                    Log.TraceError("{0} failed to stop", "GalretiaLSPortSvc");
                    // Keeps the first non-success value. Since ServiceStopError is the only
                    // failure ever assigned, any number of failures gives the same result. For
                    // example, if the web and port stops both fail, the result is still
                    // ServiceStopError.
                    result = result == OperationResult.Success ? OperationResult.ServiceStopError : result;
                }
            }

            #endregion

            #region ObrotroLicensing
            UpdateProgress(66);

            WindowsService wsLicensingService = new WindowsService("Obrotro Licensing");
            if (WindowsService.IsServiceRunning("Obrotro Licensing"))
            {
                Log.TraceInfo("{0} is running, stopping it", "Obrotro Licensing");
                if (wsLicensingService.Stop(timeout) == WindowsServiceStatus.Failed)
                {
                    Log.TraceError("{0} failed to stop", "Obrotro Licensing");
                    result = result == OperationResult.Success ? OperationResult.ServiceStopError : result;
                }
            }

            #endregion

            // check that all services are stopped
            UpdateProgress(99);
            // This verifies the end state independently of the Stop return values. A Stop that
            // returned TimedOut, or a service that was not running, still makes the result fail
            // here if the service is not reported as stopped.
            if (!WindowsService.IsServiceStopped("ObrotroWebServicesForLicensing"))
            {
                // This uses the same keep-first rule as the stop failures above. A service that
                // timed out while stopping and is still not stopped lands here.
                result = result == OperationResult.Success ? OperationResult.ServiceStopError : result;
            }

            if (!WindowsService.IsServiceStopped("GalretiaLSPortSvc"))
            {
                result = result == OperationResult.Success ? OperationResult.ServiceStopError : result;
            }

            if (!WindowsService.IsServiceStopped("Obrotro Licensing"))
            {
                result = result == OperationResult.Success ? OperationResult.ServiceStopError : result;
            }

            // StopServices never writes to ResultHandler; the caller sees failures only through
            // the returned value.
            UpdateProgress(100);
            return result;
        }

        /// <summary>
        /// Runs sc config once per service in the order licensing, web services, port, and stops at
        /// the first nonzero exit code. WaitForExit has no timeout, so a hung sc process blocks
        /// this call.
        /// </summary>
        public OperationResult SetLsServicesStartupTypesToAuto()
        {
            try
            {
                ProcessStartInfo scStartInfo = new ProcessStartInfo();
                // "sc" is resolved through the PATH. If it cannot be started, Process.Start throws
                // and the catch below maps that to LicensingServiceStartFailure.
                scStartInfo.FileName = "sc";
                // Running without the shell is what lets CreateNoWindow keep a console window from
                // appearing.
                scStartInfo.UseShellExecute = false;
                scStartInfo.CreateNoWindow = true;

                #region SLS
                // sc's syntax needs the space after "start=". Without it the option is not parsed
                // as intended.
                scStartInfo.Arguments = "config \"Obrotro Licensing\" start= auto";

                Log.TraceInfo("SetServiceAuto: {0}, {1}",
                    scStartInfo.FileName, scStartInfo.Arguments);

                // The same start info object is reused for all three runs; only Arguments changes
                // between them.
                Process licensingProcess = Process.Start(scStartInfo);
                licensingProcess.WaitForExit();
                // A nonzero exit code is the only signal of failure. The output of sc is not read.
                if (licensingProcess.ExitCode != 0)
                {
                    Log.TraceError("Failed to set service startup type to auto for {0}", "Obrotro Licensing");
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.LicensingServiceStartFailure);
                    return OperationResult.LicensingServiceStartFailure;
                }
                #endregion

                // Progress 33 marks that the licensing service is now set to start automatically.
                UpdateProgress(33);

                #region ObrotroWebServicesForLicensing
                scStartInfo.Arguments =
                    "config \"ObrotroWebServicesForLicensing\" start= auto";

                Log.TraceInfo("SetServiceAuto: {0}, {1}",
                    scStartInfo.FileName, scStartInfo.Arguments);

                Process webServicesProcess = Process.Start(scStartInfo);
                webServicesProcess.WaitForExit();
                if (webServicesProcess.ExitCode != 0)
                {
                    Log.TraceError("Failed to set service startup type to auto for {0}",
                        "ObrotroWebServicesForLicensing");
                    // Each service maps to its own start-failure code, the same codes
                    // StartServices uses for that service.
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.WSLServiceStartFailure);
                    return OperationResult.WSLServiceStartFailure;
                }
                #endregion

                // Progress 66 marks that the web services service is also set to start
                // automatically.
                UpdateProgress(66);

                #region ObrotroLSPortSvc
                scStartInfo.Arguments = "config \"GalretiaLSPortSvc\" start= auto";

                Log.TraceInfo("SetServiceAuto: {0}, {1}",
                    scStartInfo.FileName, scStartInfo.Arguments);

                Process portServiceProcess = Process.Start(scStartInfo);
                portServiceProcess.WaitForExit();
                if (portServiceProcess.ExitCode != 0)
                {
                    Log.TraceError("Failed to set service startup type to auto for {0}", "GalretiaLSPortSvc");
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.SupportServiceStartFailure);
                    return OperationResult.SupportServiceStartFailure;
                }
                #endregion
                // Progress reaches 99 only after all three sc runs exit with zero; 100 follows
                // once the try block has finished.
                UpdateProgress(99);

            }
            catch
            {
                // Any exception from any of the three steps lands here and is reported as
                // LicensingServiceStartFailure, even when the web or port step threw. Earlier
                // steps that succeeded are not rolled back.
                Log.TraceError("Failed to set service startup type to auto.");                
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.LicensingServiceStartFailure);
                return OperationResult.LicensingServiceStartFailure;
            }

            UpdateProgress(100);
            return OperationResult.Success;
        }

        /// <summary>
        /// Mirrors the auto variant but sets start= disabled. Every failure, including an
        /// exception, returns ServiceStopError. Nothing is written to ResultHandler and no progress
        /// events are raised.
        /// </summary>
        public OperationResult SetLsServicesStartupTypesToDisabled()
        {
            try
            {
                ProcessStartInfo scStartInfo = new ProcessStartInfo();
                scStartInfo.FileName = "sc";
                scStartInfo.UseShellExecute = false;
                scStartInfo.CreateNoWindow = true;

                #region SLS
                // Disabling follows the same order as enabling: licensing, web services, then
                // port.
                scStartInfo.Arguments = "config \"Obrotro Licensing\" start= disabled";

                Log.TraceInfo("SetServiceAuto: {0} {1}",
                    scStartInfo.FileName, scStartInfo.Arguments);

                Process licensingProcess = Process.Start(scStartInfo);
                licensingProcess.WaitForExit();
                if (licensingProcess.ExitCode != 0)
                {
                    Log.TraceError("Failed to set service startup type to disabled for {0}", "Obrotro Licensing");
                    // Returning here leaves the other two services with their startup type
                    // unchanged.
                    return OperationResult.ServiceStopError;
                }
                #endregion

                #region ObrotroWebServicesForLicensing
                scStartInfo.Arguments =
                    "config \"ObrotroWebServicesForLicensing\" start= disabled";

                Log.TraceInfo("SetServiceAuto: {0} {1}",
                    scStartInfo.FileName, scStartInfo.Arguments);

                Process webServicesProcess = Process.Start(scStartInfo);
                webServicesProcess.WaitForExit();
                if (webServicesProcess.ExitCode != 0)
                {
                    Log.TraceError("Failed to set service startup type to disabled for {0}",
                        "ObrotroWebServicesForLicensing");
                    // At this point the licensing service is already disabled. A failure here
                    // leaves it that way while the port service is not changed.
                    return OperationResult.ServiceStopError;
                }
                #endregion

                #region ObrotroLSPortSvc
                scStartInfo.Arguments = "config \"GalretiaLSPortSvc\" start= disabled";

                Log.TraceInfo("SetServiceAuto: {0} {1}",
                    scStartInfo.FileName, scStartInfo.Arguments);

                Process portServiceProcess = Process.Start(scStartInfo);
                portServiceProcess.WaitForExit();
                if (portServiceProcess.ExitCode != 0)
                {
                    Log.TraceError("Failed to set service startup type to disabled for {0}", "GalretiaLSPortSvc");
                    return OperationResult.ServiceStopError;
                }
                #endregion
            }
            catch
            {
                Log.TraceError("Failed to set service startup type to disabled.");
                // An exception from Process.Start, for example when sc cannot be launched, is
                // reported the same way as a nonzero exit code.
                return OperationResult.ServiceStopError;
            }

            return OperationResult.Success;
        }

        /// <summary>
        /// Register SLS and Port service with FO cluster
        /// </summary>
        /// <returns>
        /// Success or failure.
        /// </returns>
        public OperationResult RegisterServices()
        {
            // Registers four services with the failover cluster group named in UserPrefs. This
            // includes Obrotro_GTLicensingProv, which the start and stop methods never touch. It
            // stops at the first failure.
            Log.TraceInfo("Registerng services");
            // The cluster group name is read from UserPrefs on every call, so the four
            // registrations and the online step all use the current value.
            OperationResult result = InstallationEnvironment.FailoverCluster.RegisterService("Obrotro Licensing", InstallationEnvironment.UserPrefs.ClusterGroupName);
            if (result != OperationResult.Success)
            {
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.ClusterConfigurationFailure);
                // The caller receives the cluster call's own result, while ResultHandler always
                // records ClusterConfigurationFailure.
                return result;
            }

            // Registration order is licensing, port, the provider service, then web services. A
            // failure leaves any services already registered in place.
            result = InstallationEnvironment.FailoverCluster.RegisterService("GalretiaLSPortSvc",InstallationEnvironment.UserPrefs.ClusterGroupName);
            if (result != OperationResult.Success)
            {
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.ClusterConfigurationFailure);
                return result;
            }

            result = InstallationEnvironment.FailoverCluster.RegisterService("Obrotro_GTLicensingProv", InstallationEnvironment.UserPrefs.ClusterGroupName);
            if (result != OperationResult.Success)
            {
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.ClusterConfigurationFailure);
                return result;
            }

            result = InstallationEnvironment.FailoverCluster.RegisterService("ObrotroWebServicesForLicensing", InstallationEnvironment.UserPrefs.ClusterGroupName);
            if (result != OperationResult.Success)
            {
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.ClusterConfigurationFailure);
                return result;
            }

            // The group is brought online only after all four registrations have succeeded.
            result = InstallationEnvironment.FailoverCluster.BringGroupOnline(InstallationEnvironment.UserPrefs.ClusterGroupName);
            if (result != OperationResult.Success)
            {
                InstallationEnvironment.ResultHandler.SetResult(OperationResult.ClusterConfigurationFailure);
                return result;
            }

            // Reached only when all five cluster calls returned Success.
            return OperationResult.Success;
        }
    }
}
