using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Licensing.Common
{
    /// <summary>
    /// Checks the user's choices in UserPreferences before they are applied. Each failing check
    /// records its result in the installation environment's result handler and returns it.
    /// </summary>
    public static class Validator
    {
        /// <summary>
        /// Checks the license server, vendor daemon and web services ports: each in 1..65535,
        /// no two the same, and none in use on this machine but by the installed server being upgraded.
        /// </summary>
        public static OperationResult ValidateUserInputs()
        {
            UserPreferences prefs = InstallationEnvironment.UserPrefs;
            var ports = new[]
            {
                new { Port = prefs.LSPort, Invalid = OperationResult.LSPortInvalid, InUse = OperationResult.LSPortInUse },
                new { Port = prefs.VDPort, Invalid = OperationResult.VDPortInvalid, InUse = OperationResult.VDPortInUse },
                new { Port = prefs.WSLPort, Invalid = OperationResult.WSLPortInvalid, InUse = OperationResult.WSLPortInUse }
            };

            foreach (var port in ports)
            {
                if (port.Port == null || port.Port < 1 || port.Port > ushort.MaxValue)
                {
                    return Fail(port.Invalid, port.Port);
                }
            }

            if (ports.Select(x => x.Port).Distinct().Count() != ports.Length)
            {
                return Fail(OperationResult.SamePortsValue);
            }

            foreach (var port in ports)
            {
                // The installed server that an upgrade replaces holds its own ports until then.
                bool heldByUpgradedServer = InstallationEnvironment.LaunchMode == LaunchMode.Upgrade && prefs.InstalledPorts.Contains(port.Port.Value);
                if (!heldByUpgradedServer && IsPortInUse((int)port.Port.Value))
                {
                    return Fail(port.InUse, port.Port);
                }
            }

            return OperationResult.Success;
        }

        /// <summary>
        /// Checks the install folder: a full path without invalid characters, on a drive that
        /// exists.
        /// </summary>
        public static OperationResult ValidateInstallLocation()
        {
            string installLocation = InstallationEnvironment.UserPrefs.InstallLocation;
            if (!ValidatePathForInvalidChars(installLocation) || !Path.IsPathRooted(installLocation))
            {
                return Fail(OperationResult.InvalidPath, installLocation);
            }

            if (!Directory.Exists(Path.GetPathRoot(installLocation)))
            {
                return Fail(OperationResult.InvalidDrive, installLocation);
            }

            return OperationResult.Success;
        }

        /// <summary>
        /// True when the path is not empty and no part of it holds a character that a path or a
        /// folder name may not contain.
        /// </summary>
        public static bool ValidatePathForInvalidChars(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }

            string root = Path.GetPathRoot(path);
            string[] folders = path.Substring(root.Length).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            return folders.All(folder => folder.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && folder.IndexOfAny(new[] { ':', '*', '?', '"', '<', '>', '|' }) < 0);
        }

        /// <summary>
        /// True when a TCP listener already holds the port on this machine.
        /// </summary>
        public static bool IsPortInUse(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Any, port);
            try
            {
                listener.Start();
                return false;
            }
            catch (SocketException exception)
            {
                Log.TraceInfo("Port {0} cannot be bound: {1}", port, exception.SocketErrorCode);
                return exception.SocketErrorCode == SocketError.AddressAlreadyInUse;
            }
            finally
            {
                listener.Stop();
            }
        }

        private static OperationResult Fail(OperationResult result, params object[] args)
        {
            Log.TraceError("Validation failed: {0}", result);
            InstallationEnvironment.ResultHandler.SetResult(result, args);
            return result;
        }
    }
}
