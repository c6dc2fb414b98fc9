using Licensing.Common;
using Obrotro.Agent.Tools.AgentConfiguration.PInvoke;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;

namespace Obrotro.Agent.Tools.AgentConfiguration.Utils
{
  /// <summary>
  /// Manager for Windows service tasks: static calls by service name, or an instance for one named
  /// service.
  /// </summary>
  public class WindowsService
  {
    /// <summary>
    /// Default timeout period to wait for a service to start or stop.
    /// </summary>
    public const int DefaultServiceTimeoutSeconds = 300;

    /// <summary>
    /// Default value in milliseconds for sleeping in loops waiting for service statuses to change.
    /// </summary>
    private const int DefaultSleepMilliseconds = 250;

    /// <summary>
    /// Name of the service an instance manages.
    /// </summary>
    private readonly string _serviceName;

    /// <summary>
    /// Create a manager for the named service.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    public WindowsService(string serviceName)
    {
      _serviceName = serviceName;
    }

    /// <summary>
    /// Start this service.
    /// </summary>
    /// <param name="timeout">Maximum time to wait for the service to start.</param>
    /// <returns>Status of the Windows service starting.</returns>
    public WindowsServiceStatus Start(TimeSpan timeout)
    {
      return Start(_serviceName, timeout);
    }

    /// <summary>
    /// Stop this service.
    /// </summary>
    /// <param name="timeout">Maximum time to wait for the service to stop.</param>
    /// <returns>Status of the Windows service stopping.</returns>
    public WindowsServiceStatus Stop(TimeSpan timeout)
    {
      return Stop(_serviceName, timeout);
    }

    /// <summary>
    /// Wait for this service to be updated to the specified status.
    /// </summary>
    /// <param name="waitForService">The status of the service to wait for.</param>
    /// <param name="timeout">Maximum time to wait for the service to reach the status.</param>
    /// <returns>Status of the Windows service after waiting for the specified status.</returns>
    public WindowsServiceStatus WaitFor(WaitForService waitForService, TimeSpan timeout)
    {
      return WaitFor(_serviceName, waitForService, timeout);
    }

    /// <summary>
    /// Start the named service.
    /// </summary>
    /// <param name="serviceName">Name of the service to start.</param>
    /// <returns>Status of the Windows service starting.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="serviceName"/> is <c>null</c> or empty.</exception>
    public static WindowsServiceStatus Start(string serviceName)
    {
      if (string.IsNullOrEmpty(serviceName))
      {
        throw new ArgumentNullException(nameof(serviceName));
      }

      // The array holds exactly this one name, so element 0 is this service's result.
      return Start(new string[] { serviceName }, TimeSpan.FromSeconds(DefaultServiceTimeoutSeconds))[0];
    }

    /// <summary>
    /// Start the named service.
    /// </summary>
    /// <param name="serviceName">Name of the service to start.</param>
    /// <param name="timeout">Maximum time to wait for the service to start.</param>
    /// <returns>Status of the Windows service starting.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="serviceName"/> is <c>null</c> or empty.</exception>
    public static WindowsServiceStatus Start(string serviceName, TimeSpan timeout)
    {
      if (string.IsNullOrEmpty(serviceName))
      {
        throw new ArgumentNullException(nameof(serviceName));
      }

      return Start(new string[] { serviceName }, timeout)[0];
    }

    /// <summary>
    /// Start the named services.
    /// </summary>
    /// <param name="serviceNames">Names of the services to start.</param>
    /// <returns>Status of each service being started.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="serviceNames"/> is <c>null</c>.</exception>
    public static WindowsServiceStatus[] Start(string[] serviceNames)
    {
      if (serviceNames == null)
      {
        throw new ArgumentNullException(nameof(serviceNames));
      }

      // The default timeout grows with the number of names: three names allow 900 seconds in
      // total. An empty array returns an empty result without waiting.
      return Start(serviceNames, TimeSpan.FromSeconds(WindowsService.DefaultServiceTimeoutSeconds * serviceNames.Length));
    }

    /// <summary>
    /// Start the named services.
    /// </summary>
    /// <param name="serviceNames">Names of the services to start.</param>
    /// <param name="timeout">Maximum time to wait for all the services to start.</param>
    /// <returns>Status of each service being started.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="serviceNames"/> is <c>null</c>.</exception>
    /// <remarks>
    /// A service that is stopped or stopping is started and waited for until it is running or stopped.
    /// A service in any other status is reported as successful.
    /// </remarks>
    public static WindowsServiceStatus[] Start(string[] serviceNames, TimeSpan timeout)
    {
      if (serviceNames == null)
      {
        throw new ArgumentNullException(nameof(serviceNames));
      }

      // Every index gets a value before return. It is set either in the loop below or when its
      // entry leaves the dictionary in the polling loop.
      WindowsServiceStatus[] statuses = new WindowsServiceStatus[serviceNames.Length];
      // Entries are keyed by position rather than name, so results line up with the input order. A
      // name given twice is tracked as two separate entries.
      Dictionary<int, ServiceController> services = new Dictionary<int, ServiceController>(serviceNames.Length);

      // Try to start the services.
      for (int index = 0; index < serviceNames.Length; index++)
      {
        ServiceController service = new ServiceController(serviceNames[index]);
        if (!WindowsService.DoesServiceExist(service))
        {
          statuses[index] = WindowsServiceStatus.None;
        }
        else
        {
          ServiceControllerStatus controllerStatus = service.Status;
          // Only stopped or stopping services are asked to start. Running, start-pending, paused
          // and other states count as Successful without any waiting.
          if (controllerStatus == ServiceControllerStatus.Stopped || controllerStatus == ServiceControllerStatus.StopPending)
          {
            try
            {
              // If Start throws, the service is never added to the dictionary, so the polling loop
              // does not wait for it.
              service.Start();
              services.Add(index, service);
            }
            catch (Win32Exception)
            {
              statuses[index] = WindowsServiceStatus.Failed;
            }
            catch (InvalidOperationException)
            {
              statuses[index] = WindowsServiceStatus.Failed;
            }
          }
          else
          {
            statuses[index] = WindowsServiceStatus.Successful;
          }
        }
      }

      // The clock starts after all start requests are sent. The timeout is one shared budget for
      // the whole set, not a budget per service.
      DateTime start = DateTime.UtcNow;
      while (services.Count > 0)
      {
        // Sleeping before the first check means every tracked service costs at least 250 ms, even
        // when it reacts at once.
        Thread.Sleep(DefaultSleepMilliseconds);

        // Note: For each loop a copy of the list is used since we don’t want to perform linq or remove while iterating.
        // Source: https://codereview.stackexchange.com/a/142358
        foreach (var item in new Dictionary<int, ServiceController>(services))
        {
          ServiceController service = item.Value;
          // ServiceController caches Status until Refresh, so without this call the loop would see
          // the same value forever.
          service.Refresh();
          ServiceControllerStatus controllerStatus = service.Status;
          switch (controllerStatus)
          {
            // A service that settles back to Stopped after a start request is reported as Failed.
            case ServiceControllerStatus.Stopped:
              {
                statuses[item.Key] = WindowsServiceStatus.Failed;
                services.Remove(item.Key);
                break;
              }

            case ServiceControllerStatus.Running:
              {
                statuses[item.Key] = WindowsServiceStatus.Successful;
                services.Remove(item.Key);
                break;
              }

            default:
              {
                // The deadline is checked only for services still in transition. One that reaches
                // Running or Stopped on the same pass is still reported by its status.
                if ((DateTime.UtcNow - start) > timeout)
                {
                  statuses[item.Key] = WindowsServiceStatus.TimedOut;
                  services.Remove(item.Key);
                }

                break;
              }
          }
        }
      }

      return statuses;
    }

    /// <summary>
    /// Stop the named service.
    /// </summary>
    /// <param name="serviceName">Name of the service to stop.</param>
    /// <returns>Status of the Windows service stopping.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="serviceName"/> is <c>null</c> or empty.</exception>
    public static WindowsServiceStatus Stop(string serviceName)
    {
      if (string.IsNullOrEmpty(serviceName))
      {
        throw new ArgumentNullException(nameof(serviceName));
      }

      return Stop(new string[] { serviceName }, TimeSpan.FromSeconds(DefaultServiceTimeoutSeconds))[0];
    }

    /// <summary>
    /// Stop the named service.
    /// </summary>
    /// <param name="serviceName">Name of the service to stop.</param>
    /// <param name="timeout">Maximum time to wait for the service to stop.</param>
    /// <returns>Status of the Windows service stopping.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="serviceName"/> is <c>null</c> or empty.</exception>
    public static WindowsServiceStatus Stop(string serviceName, TimeSpan timeout)
    {
      if (string.IsNullOrEmpty(serviceName))
      {
        throw new ArgumentNullException(nameof(serviceName));
      }

      return Stop(new string[] { serviceName }, timeout)[0];
    }

    /// <summary>
    /// Stop the named services.
    /// </summary>
    /// <param name="serviceNames">Names of the services to stop.</param>
    /// <returns>Status of each service being stopped.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="serviceNames"/> is <c>null</c>.</exception>
    public static WindowsServiceStatus[] Stop(string[] serviceNames)
    {
      if (serviceNames == null)
      {
        throw new ArgumentNullException(nameof(serviceNames));
      }

      // As with Start, three names give a 900 second budget shared by all of them.
      return Stop(serviceNames, TimeSpan.FromSeconds(WindowsService.DefaultServiceTimeoutSeconds * serviceNames.Length));
    }

    /// <summary>
    /// Stop the named services.
    /// </summary>
    /// <param name="serviceNames">Names of the services to stop.</param>
    /// <param name="timeout">Maximum time to wait for all the services to stop.</param>
    /// <returns>Status of each service being stopped.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="serviceNames"/> is <c>null</c>.</exception>
    public static WindowsServiceStatus[] Stop(string[] serviceNames, TimeSpan timeout)
    {
      if (serviceNames == null)
      {
        throw new ArgumentNullException(nameof(serviceNames));
      }

      WindowsServiceStatus[] statuses = new WindowsServiceStatus[serviceNames.Length];
      Dictionary<int, ServiceController> services = new Dictionary<int, ServiceController>(serviceNames.Length);

      // Try to stop the services.
      for (int index = 0; index < serviceNames.Length; index++)
      {
        ServiceController service = new ServiceController(serviceNames[index]);
        if (!DoesServiceExist(service))
        {
          // Unknown names report None and are never polled.
          statuses[index] = WindowsServiceStatus.None;
        }
        else if (service.Status == ServiceControllerStatus.Stopped)
        {
          statuses[index] = WindowsServiceStatus.Successful;
        }
        else
        {
          try
          {
            // A service already stopping is not sent a second stop request; it is only waited on.
            if (service.Status != ServiceControllerStatus.StopPending)
            {
              service.Stop();
            }

            services.Add(index, service);
          }
          catch (Win32Exception)
          {
            statuses[index] = WindowsServiceStatus.Failed;
          }
          catch (InvalidOperationException)
          {
            statuses[index] = WindowsServiceStatus.Failed;
          }
        }
      }

      // The timeout counts from after all stop requests are sent and covers the whole set.
      DateTime start = DateTime.UtcNow;
      while (services.Count > 0)
      {
        Thread.Sleep(DefaultSleepMilliseconds);

        // Note: For each loop a copy of the list is used since we don’t want to perform linq or remove while iterating.
        // Source: https://codereview.stackexchange.com/a/142358
        foreach (var item in new Dictionary<int, ServiceController>(services))
        {
          ServiceController service = item.Value;
          service.Refresh();
          // Any state other than Stopped keeps polling, including a service that returns to
          // Running. Such a service ends as TimedOut, not Failed.
          if (service.Status == ServiceControllerStatus.Stopped)
          {
            statuses[item.Key] = WindowsServiceStatus.Successful;
            services.Remove(item.Key);
          }
          else if ((DateTime.UtcNow - start) > timeout)
          {
            statuses[item.Key] = WindowsServiceStatus.TimedOut;
            services.Remove(item.Key);
          }
        }
      }

      return statuses;
    }

    /// <summary>
    /// Wait for the Windows service to be updated to the specified status.
    /// </summary>
    /// <param name="serviceName">Name of the Windows service to wait for.</param>
    /// <param name="waitForService">The status of the service to wait for.</param>
    /// <returns>Status of the Windows service after waiting for the specified status.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="serviceName"/> is <c>null</c> or empty.</exception>
    public static WindowsServiceStatus WaitFor(string serviceName, WaitForService waitForService)
    {
      if (string.IsNullOrEmpty(serviceName))
      {
        throw new ArgumentNullException(nameof(serviceName));
      }

      return WaitFor(new string[] { serviceName }, waitForService, TimeSpan.FromSeconds(DefaultServiceTimeoutSeconds))[0];
    }

    /// <summary>
    /// Wait for the specified Windows service to be updated to the specified status.
    /// </summary>
    /// <param name="serviceName">Name of the Windows service to wait for.</param>
    /// <param name="waitForService">The status of the service to wait for.</param>
    /// <param name="timeout">Maximum time to wait for the service to reach the status.</param>
    /// <returns>Status of the Windows service after waiting for the specified status.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="serviceName"/> is <c>null</c> or empty.</exception>
    public static WindowsServiceStatus WaitFor(string serviceName, WaitForService waitForService, TimeSpan timeout)
    {
      if (string.IsNullOrEmpty(serviceName))
      {
        throw new ArgumentNullException(nameof(serviceName));
      }

      return WaitFor(new string[] { serviceName }, waitForService, timeout)[0];
    }

    /// <summary>
    /// Wait for each of the specified Windows services to be updated to the specified status.
    /// </summary>
    /// <param name="serviceNames">Names of the Windows services to wait for.</param>
    /// <param name="waitForService">The status of the service to wait for.</param>
    /// <returns>Status of each Windows service after waiting for the specified status.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="serviceNames"/> is <c>null</c>.</exception>
    public static WindowsServiceStatus[] WaitFor(string[] serviceNames, WaitForService waitForService)
    {
      if (serviceNames == null)
      {
        throw new ArgumentNullException(nameof(serviceNames));
      }

      // Three names give a 900 second budget shared by all of them.
      return WaitFor(serviceNames, waitForService, TimeSpan.FromSeconds(WindowsService.DefaultServiceTimeoutSeconds * serviceNames.Length));
    }

    /// <summary>
    /// Wait for each of the specified Windows services to be updated to the specified status.
    /// </summary>
    /// <param name="serviceNames">Names of the Windows services to wait for.</param>
    /// <param name="waitForService">The status of the service to wait for.</param>
    /// <param name="timeout">Maximum time to wait for all the services to reach the status.</param>
    /// <returns>Status of each Windows service after waiting for the specified status.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="serviceNames"/> is <c>null</c>.</exception>
    public static WindowsServiceStatus[] WaitFor(string[] serviceNames, WaitForService waitForService, TimeSpan timeout)
    {
      if (serviceNames == null)
      {
        throw new ArgumentNullException(nameof(serviceNames));
      }

      WindowsServiceStatus[] statuses = new WindowsServiceStatus[serviceNames.Length];
      Dictionary<int, ServiceController> services = new Dictionary<int, ServiceController>(serviceNames.Length);

      // Every name that exists is polled, even one already in the wanted state, so no result comes
      // back before one sleep interval. Unknown names report None, as in Start and Stop.
      for (int index = 0; index < serviceNames.Length; index++)
      {
        ServiceController service = new ServiceController(serviceNames[index]);
        if (!DoesServiceExist(service))
        {
          statuses[index] = WindowsServiceStatus.None;
        }
        else
        {
          services.Add(index, service);
        }
      }

      DateTime start = DateTime.UtcNow;
      while (services.Count > 0)
      {
        Thread.Sleep(DefaultSleepMilliseconds);

        // Note: For each loop a copy of the list is used since we don’t want to perform linq or remove while iterating.
        // Source: https://codereview.stackexchange.com/a/142358
        foreach (var item in new Dictionary<int, ServiceController>(services))
        {
          ServiceController service = item.Value;
          service.Refresh();
          // A WaitForService value outside these three never matches, so every service waited on
          // with it ends as TimedOut.
          if ((waitForService == WaitForService.ToStart && service.Status == ServiceControllerStatus.Running)
            || (waitForService == WaitForService.ToStop && service.Status == ServiceControllerStatus.Stopped)
            || (waitForService == WaitForService.ToPause && service.Status == ServiceControllerStatus.Paused))
          {
            statuses[item.Key] = WindowsServiceStatus.Successful;
            services.Remove(item.Key);
          }
          else if ((DateTime.UtcNow - start) > timeout)
          {
            statuses[item.Key] = WindowsServiceStatus.TimedOut;
            services.Remove(item.Key);
          }
        }
      }

      return statuses;
    }

    /// <summary>
    /// Check whether the specified service exists.
    /// </summary>
    /// <param name="service">Service to check if it exists.</param>
    /// <returns><c>true</c> if the service exists; otherwise <c>false</c>.</returns>
    private static bool DoesServiceExist(ServiceController service)
    {
      try
      {
        service.Refresh();
        // Reading Status is what queries the service manager. An unknown name makes it throw
        // InvalidOperationException, which marks the service as missing.
        _ = service.Status;
      }
      catch (InvalidOperationException)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Check whether the specified service is running.
    /// </summary>
    /// <param name="serviceName">Name of the Windows service to check if running.</param>
    /// <returns><c>true</c> if the service is running; otherwise <c>false</c>.</returns>
    public static bool IsServiceRunning(string serviceName)
    {
      // A null or empty name returns false here instead of throwing, unlike the other public
      // methods.
      if (!string.IsNullOrEmpty(serviceName))
      {
        using (ServiceController controller = new ServiceController(serviceName))
        {
          if (DoesServiceExist(controller) && controller.Status == ServiceControllerStatus.Running)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Check whether the specified service is stopped.
    /// </summary>
    /// <param name="serviceName">Name of the Windows service to check if stopped.</param>
    /// <returns><c>true</c> if the service is stopped; otherwise <c>false</c>.</returns>
    public static bool IsServiceStopped(string serviceName)
    {
      if (!string.IsNullOrEmpty(serviceName))
      {
        using (ServiceController controller = new ServiceController(serviceName))
        {
          if (DoesServiceExist(controller) && controller.Status == ServiceControllerStatus.Stopped)
          {
            return true;
          }
        }
      }

      return false;
    }
  }
}
