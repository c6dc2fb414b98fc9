/*
 * Manages URL reservations (URL ACLs) in the Windows HTTP Server API through P/Invoke. It can list
 * the reserved URL prefixes, add a reservation with a security descriptor, and delete one. Each
 * public method first makes sure HttpInitialize has run. It then reads the current reservations,
 * so it acts only when the URL is absent (reserve) or present (remove). Native status codes come
 * back as uint values, and ExceptionWrapper turns any non-zero code into a logged Win32Exception.
 * Unmanaged buffers are allocated and freed inside the wrapper that makes each call, and Dispose
 * calls HttpTerminate if initialization succeeded.
 */
using Obrotro.Agent.Tools.AgentConfiguration.Exceptions;
using Obrotro.Agent.Tools.AgentConfiguration.PInvoke;
using Obrotro.Agent.Tools.AgentConfiguration.Logging;

using Unity;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Obrotro.Agent.Tools.AgentConfiguration.Utils
{
    public class HttpApi : IDisposable
    {
        // When performing a delete operation (or update) without specifying the sddl we get a NativeErrorCode =87
        // other valid options are "D:P(A;;GA;;;BA)(A;;GA;;;SY)" or "D:(A;;GX;;;{0})", which would insert the users SID into the security descripter.
        // https://msdn.microsoft.com/en-us/library/ms717797.aspx
        public static class SampleDescriptors
        {
            /// <summary>
            /// SDDL strings that each grant generic execute to one SID. Pass one as the sddl
            /// argument of ReserveUrl, RemoveUrlReservation or ReserveUrls.
            /// </summary>
            public const string NetworkService = "D:(A;;GX;;;S-1-5-20)";
            public const string BrokerAgentService = "D:(A;;GX;;;S-1-5-80-1644962145-3725076467-2175993199-4005059230-3516689904)";
            public const string WorkstationAgentService = "D:(A;;GX;;;S-1-5-80-3034156332-2544749427-1608259134-1317875859-4063208518)";
        }

        /// <summary>
        /// Win32 status codes compared against the uint results of the native calls.
        /// HTTP_INITIALIZE_CONFIG is the flag passed to both HttpInitialize and HttpTerminate, so
        /// the two calls stay paired.
        /// </summary>
        private const uint ERROR_SUCCESS = 0;
        private const uint ERROR_INSUFFICIENT_BUFFER = 122;
        private const uint ERROR_ALREADY_EXISTS = 183;
        private const uint ERROR_NO_MORE_ITEMS = 259;
        private const uint HTTP_INITIALIZE_CONFIG = 2;

        /// <summary>
        /// Set only after HttpInitialize returns success, so a failed initialization leaves it
        /// false and the next public call tries again. Dispose clears it, after which a later
        /// public call re-initializes.
        /// </summary>
        private bool initialized;
        private readonly IUnityContainer _container;
        /// <summary>
        /// Static so the static helpers can log. Every construction replaces it, so all instances
        /// log through whichever logger was resolved last.
        /// </summary>
        private static ILogger _logger;

        /// <summary>
        /// The logger is resolved before Initialize because ExceptionWrapper logs any
        /// initialization failure. A failed HttpInitialize throws out of the constructor.
        /// </summary>
        public HttpApi(IUnityContainer container)
        {
            _container = container;
            _logger = container.Resolve<ILogger>();

            Initialize();
        }

        /// <summary>
        /// Passes false, so the finalizer does not reach HttpTerminate; only an explicit Dispose
        /// does.
        /// </summary>
        ~HttpApi()
        {
            Dispose(false);
        }

        /// <summary>
        /// Shape shared by every native wrapper here: no arguments, returns the raw Win32 status.
        /// </summary>
        private delegate uint CallWrapper();

        private void Initialize()
        {
            if (!initialized)
            {
                ExceptionWrapper(HttpInitialize);

                initialized = true;
            }
        }

        /// <summary>
        /// Runs the native call and turns a non-zero status into a Win32Exception carrying that
        /// code. Any exception, whether built from the status or thrown by the call itself, is
        /// logged with the method that ran and rethrown unchanged. Example: a status of 183 becomes
        /// a Win32Exception whose NativeErrorCode is 183, which ReserveUrl then checks.
        /// </summary>
        private static void ExceptionWrapper(CallWrapper operation)
        {
            try
            {
                var result = operation();

                if (result != ERROR_SUCCESS)
                {
                    throw new Win32Exception(Convert.ToInt32(result));
                }
            }
            catch (Win32Exception w32Exe)
            {
                _logger.LogInfo("Operation '{0}' result ({1}) message ({2})", operation.Method, w32Exe.NativeErrorCode, w32Exe.Message);
                throw;
            }
            catch (Exception exe)
            {
                _logger.LogInfo("Operation '{0}' exception: {1}", operation.Method, exe);
                throw;
            }
        }

        /// <summary>
        /// Reserves one URL prefix unless the exact string is already listed. ERROR_ALREADY_EXISTS
        /// from the native call is swallowed; any other Win32Exception propagates after
        /// ExceptionWrapper has logged it.
        /// </summary>
        public void ReserveUrl(string url, string sddl)
        {
            _logger.LogInfo("ReserveUrl(url={0}, sddl={1})", url, sddl);

            Initialize();

            // List<string>.Contains compares strings exactly and case-sensitively. A prefix that
            // differs only in case or in a trailing slash counts as absent and is sent to
            // HttpSetServiceConfiguration.
            if (!EnumerateUrlReservations().Contains(url))
            {
                // Set security ACLS to allow network service to bind and respond to HTTP calls...
                // This allows the Agent's registrar service to be contactable by the other Obrotro components.
                try
                {
                    ExceptionWrapper(() => HttpSetServiceConfigurationWrapper(url, sddl));

                    _logger.LogInfo("Finished reserving url={0}", url);
                }
                catch (Win32Exception w32Exe)
                {
                    // out of the two possible runtime exceptions def see if we have got 183 for which we do not have any text representation yet. 
                    // However for some reason we seem to get this runtime exceptio on win7 when rerunning a script that replaces the link local address. 
                    // Have set this to raise an informational error. 
                    if (w32Exe.NativeErrorCode == ERROR_ALREADY_EXISTS)
                    {
                        /* Happens on win7 when calling SetServiceConfiguration with an insert action, when the ReserveURL already exists.
                         * result={183} message={AddUrl failed. }
                         * at HttpAPI.AgentConfiguration.App.HttpAPIWrapper.ExceptionWrapper(UInt32 result) at HttpAPI.AgentConfiguration.App.HttpAPIWrapper.HttpSetServiceConfigurationWrapper(String url, String sddl)
                         */
                    }
                    else
                    {
                        // Every other code reaches the caller, and the reservation is not made.
                        throw;
                    }
                }
            }
            else
            {
                _logger.LogInfo("url={0} already reserved. Taking no action.", url);
            }
        }

        /// <summary>
        /// Deletes a reservation only if the exact URL is listed. The sddl goes along because the
        /// native delete takes the same URL ACL set structure as the insert. Any non-zero status
        /// throws through ExceptionWrapper.
        /// </summary>
        public void RemoveUrlReservation(string url, string sddl)
        {
            _logger.LogInfo("RemoveUrlReservation(url={0}, sddl={1})", url, sddl);

            Initialize();

            if (EnumerateUrlReservations().Contains(url))
            {
                // The processes that uses the URL cannot be running: they must
                // be stopped beforehand. Otherwise, the reservation will stay in
                // place after HttpDeleteServiceConfiguration() has returned...
                ExceptionWrapper(() => HttpDeleteServiceConfigurationWrapper(url, sddl));

                _logger.LogInfo("Finished removing url={0}", url);
            }
            else
            {
                _logger.LogInfo("url={0} not found in list of reserved URL's. Taking no action.", url);
            }
        }

        public void ReserveUrls(IList<ComponentUrl> inputUrls, string sddl)
        {
            _logger.LogInfo("ReserveUrls(inputUrls.Count={0}, sddl={1})", inputUrls.Count, sddl);

            Initialize();

            // Read once before the loop, so removals and additions made for earlier components are
            // not reflected here. RemoveUrlReservation and ReserveUrl each re-read the live list
            // before acting.
            var registeredUrls = EnumerateUrlReservations();

            foreach (var element in inputUrls)
            {
                // && binds tighter than ||, so this reads: Url missing, or SslUrl set and missing.
                if (!registeredUrls.Contains(element.Url) || element.SslUrl != null && !registeredUrls.Contains(element.SslUrl))
                {
                    foreach (var regUrl in registeredUrls)
                    {
                        // A substring match, not a prefix match: any reservation containing Path
                        // anywhere is removed, whatever its scheme or port. This includes the
                        // component's own Url when only the SslUrl was missing.
                        if (regUrl.Contains(element.Path))
                        {
                            // Leftover from a previous installation, remove it.
                            RemoveUrlReservation(regUrl, sddl);
                        }
                    }
                    ReserveUrl(element.Url, sddl);
                    if (element.SslUrl != null)
                    {
                        ReserveUrl(element.SslUrl, sddl);
                    }
                }
            }
        }

        /// <summary>
        /// Pages through the URL ACL store with tokens 0, 1, 2 and so on until GetNextUrl returns
        /// null at ERROR_NO_MORE_ITEMS. Any other failure is logged and rethrown, so callers get
        /// either the whole list, possibly empty, or an exception.
        /// </summary>
        private static ICollection<string> EnumerateUrlReservations()
        {
            ICollection<string> urlEntries = new List<string>();

            uint token = 0;
            string result = null;

            try
            {
                while ((result = GetNextUrl(token++)) != null)
                {
                    urlEntries.Add(result);
                }
            }
            catch (Exception exception)
            {
                _logger.LogInfo("GetNextUrl exception: {0}", exception);
                throw;
            }

            return urlEntries;
        }

        /// <summary>
        /// Sets the shared API version to 1.0 before the call. HTTP_INITIALIZE_CONFIG asks for
        /// initialization of configuration calls only, which is all this class makes.
        /// </summary>
        private static uint HttpInitialize()
        {
            UnsafeNativeWindowsMethods.version = new UnsafeNativeWindowsMethods.HTTPAPI_VERSION(1, 0);

            return UnsafeNativeWindowsMethods.HttpInitialize(UnsafeNativeWindowsMethods.version, HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
        }

        /// <summary>
        /// Uses the same flag as HttpInitialize. Its status is returned, but Dispose does not look
        /// at it.
        /// </summary>
        private static uint HttpTerminate()
        {
            return UnsafeNativeWindowsMethods.HttpTerminate(HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
        }

        /// <summary>
        /// Returns the URL prefix at position token, or null past the last entry. The first query
        /// passes a zero-length output buffer to learn the needed size through
        /// ERROR_INSUFFICIENT_BUFFER. The buffer is then reallocated to that size and the query
        /// repeated.
        /// </summary>
        private static string GetNextUrl(uint token)
        {
            var inputConfigQuery = new UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_URLACL_QUERY
            {
                QueryDesc = UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryNext,
                KeyDesc = new UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_URLACL_KEY(string.Empty),

                dwToken = token
            };

            var inputConfigInfoQueryLength = Marshal.SizeOf(typeof(UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_URLACL_QUERY));

            var pInputConfigInfoQuery = Marshal.AllocCoTaskMem(inputConfigInfoQueryLength);

            // fDeleteOld is false because the block was just allocated and holds no earlier
            // structure to free.
            Marshal.StructureToPtr(inputConfigQuery, pInputConfigInfoQuery, false);

            // A zero-byte block, so the finally always has a valid pointer to free whether or not
            // the second query ran.
            var outputConfigInfoQuery = Marshal.AllocCoTaskMem(0);
            var outputConfigInfoQueryLength = 0;

            try
            {
                var result = UnsafeNativeWindowsMethods.HttpQueryServiceConfiguration(IntPtr.Zero, UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, pInputConfigInfoQuery, inputConfigInfoQueryLength, outputConfigInfoQuery, 0, out outputConfigInfoQueryLength, IntPtr.Zero);

                if (ERROR_INSUFFICIENT_BUFFER == result)
                {
                    Marshal.FreeCoTaskMem(outputConfigInfoQuery);
                    outputConfigInfoQuery = Marshal.AllocCoTaskMem(outputConfigInfoQueryLength);

                    result = UnsafeNativeWindowsMethods.HttpQueryServiceConfiguration(IntPtr.Zero, UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, pInputConfigInfoQuery, inputConfigInfoQueryLength, outputConfigInfoQuery, outputConfigInfoQueryLength, out outputConfigInfoQueryLength, IntPtr.Zero);
                }

                // The input block is freed before the switch, since none of the branches read it.
                Marshal.FreeCoTaskMem(pInputConfigInfoQuery);

                switch (result)
                {
                    case ERROR_SUCCESS:
                        // Read while outputConfigInfoQuery is still allocated. The finally frees
                        // that block only after the URL string has been copied into a managed
                        // string.
                        var infoSet = (UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_URLACL_SET)Marshal.PtrToStructure(outputConfigInfoQuery, typeof(UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_URLACL_SET));
                        return infoSet.KeyDesc.UrlPrefix;
                    case ERROR_NO_MORE_ITEMS:
                        return null;
                    default:
                        // Any other status ends the enumeration with this exception.
                        throw new Win32Exception(Convert.ToInt32(result), "HttpQueryServiceConfiguration failed");
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(outputConfigInfoQuery);
            }
        }

        /// <summary>
        /// Returns the raw status so ExceptionWrapper decides whether it is an error.
        /// DestroyStructure frees the strings marshalled into the block, so it must run before
        /// FreeCoTaskMem releases the block itself.
        /// </summary>
        private static uint HttpSetServiceConfigurationWrapper(string url, string sddl)
        {
            var inputConfigInfo = GetConfig(url, sddl);

            var result = UnsafeNativeWindowsMethods.HttpSetServiceConfiguration(IntPtr.Zero, UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, inputConfigInfo.InputConfigInfo, inputConfigInfo.Size, IntPtr.Zero);

            Marshal.DestroyStructure(inputConfigInfo.InputConfigInfo, typeof(UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_URLACL_SET));
            Marshal.FreeCoTaskMem(inputConfigInfo.InputConfigInfo);

            return result;
        }

        /// <summary>
        /// Mirrors the insert wrapper, calling HttpDeleteServiceConfiguration with the same
        /// allocation and the same release order.
        /// </summary>
        private static uint HttpDeleteServiceConfigurationWrapper(string url, string sddl)
        {
            var inputConfigInfo = GetConfig(url, sddl);

            var result = UnsafeNativeWindowsMethods.HttpDeleteServiceConfiguration(IntPtr.Zero, UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, inputConfigInfo.InputConfigInfo, inputConfigInfo.Size, IntPtr.Zero);

            Marshal.DestroyStructure(inputConfigInfo.InputConfigInfo, typeof(UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_URLACL_SET));
            Marshal.FreeCoTaskMem(inputConfigInfo.InputConfigInfo);

            return result;
        }

        /// <summary>
        /// Pairs the unmanaged pointer from GetConfig with the byte size the native calls expect.
        /// </summary>
        private class ConfigRecord
        {
            public IntPtr InputConfigInfo { get; set; }
            public int Size { get; set; }
        }


        /// <summary>
        /// Allocates an unmanaged copy of the URL ACL set. The caller owns the pointer and must
        /// free its strings with DestroyStructure, then the block with FreeCoTaskMem. fDeleteOld is
        /// false because the block is freshly allocated.
        /// </summary>
        private static ConfigRecord GetConfig(string url, string sddl)
        {
            // The key carries the URL, and the parameter carries the SDDL string.
            var config = new UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_URLACL_SET()
            {
                KeyDesc = new UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_URLACL_KEY(url), // The URL being registered
                ParamDesc = new UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_URLACL_PARAM(sddl) // The user to reserve the URL for
            };

            var pConfig = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(UnsafeNativeWindowsMethods.HTTP_SERVICE_CONFIG_URLACL_SET)));
            Marshal.StructureToPtr(config, pConfig, false);

            return new ConfigRecord()
            {
                InputConfigInfo = pConfig,
                Size = Marshal.SizeOf(config)
            };
        }

        /// <summary>
        /// After the terminate, the finalizer is suppressed, since it would only call
        /// Dispose(false).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Calls HttpTerminate only on explicit disposal and only if initialized. Exceptions from
        /// it are swallowed so Dispose does not throw, and the flag is cleared so a second Dispose
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (initialized)
                {
                    try
                    {
                        HttpTerminate();
                    }
                    catch (Exception)
                    {
                        /* ignored */
                    }

                    initialized = false;
                }
            }
        }
    }
}
