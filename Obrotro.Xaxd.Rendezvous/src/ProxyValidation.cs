using System;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Obrotro.Xaxd.Rendezvous
{
    public class ProxyValidation
    {
        /// <summary>
        /// Outcomes of ValidateProxy: one success value and one value for each way validation can
        /// fail.
        /// </summary>
        public enum ProxyValidationResult
        {
            ValidProxyString,
            BlankProxyString,
            InvalidProtocol,
            InvalidUri,
            NotHostPortFormat,
            WinHttpError,
        }

        /// <summary>
        /// The url argument is only used on the PAC path, as the address the PAC script resolves a
        /// proxy for.
        /// </summary>
        public static ProxyValidationResult ValidateProxy(string proxyString, string url)
        {
            // Whitespace-only strings count as blank, so "   " returns BlankProxyString.
            if(string.IsNullOrWhiteSpace(proxyString))
            {
                Log.Default.TraceError("ProxyConfig.ValidateProxy: Proxy string is null or blank");
                return ProxyValidationResult.BlankProxyString;
            }

            if (proxyString.EndsWith(".pac", StringComparison.InvariantCultureIgnoreCase))
            {
                // Validate URI
                Uri pacUri;
                if(!Uri.TryCreate(proxyString, UriKind.Absolute, out pacUri))
                {
                    return ProxyValidationResult.InvalidUri;
                }
                if(!pacUri.Scheme.StartsWith("http",StringComparison.InvariantCultureIgnoreCase) && !pacUri.Scheme.StartsWith("https",StringComparison.InvariantCultureIgnoreCase))
                {
                    Log.Default.TraceError("ProxyConfig.ValidateProxy: Proxy string '{0}' does not start with http:// or https://", proxyString);
                    return ProxyValidationResult.InvalidProtocol;
                }

                // Verify the PAC URL is reachable and can be read.
                IntPtr sessionHandle = IntPtr.Zero;
                // These start as zero so the finally block can free them whether or not
                // WinHttpGetProxyForUrl was reached.
                IntPtr proxyInfoProxyIntPtr = IntPtr.Zero;
                IntPtr proxyInfoProxyBypassIntPtr = IntPtr.Zero;
                try
                {
                    // The session is opened with the NoProxy access type, so the session itself
                    // goes direct rather than through a proxy.
                    sessionHandle = WinHttp.WinHttpOpen("BrokerAgent", WinHttp.AccessType.NoProxy, null, null, 0);

                    if (sessionHandle == IntPtr.Zero)
                    {
                        WinHttp.ErrorCodes errorCode = (WinHttp.ErrorCodes)Marshal.GetLastWin32Error();
                        Log.Default.TraceError("ProxyConfig.ValidateProxy: WinHttpOpen failed with error {0}.", errorCode);
                        return ProxyValidationResult.WinHttpError;
                    }

                    // Prepare auto-proxy options using the PAC URL.
                    WinHttp.WINHTTP_AUTOPROXY_OPTIONS autoProxyOptions = new WinHttp.WINHTTP_AUTOPROXY_OPTIONS();
                    autoProxyOptions.Flags = WinHttp.AutoProxyFlags.AutoProxyConfigUrl;
                    autoProxyOptions.AutoConfigUrl = proxyString;

                    // Call WinHttpGetProxyForUrl with our target URL.
                    Log.Default.TraceInformation("ProxyConfig.ValidateProxy: Calling WinHttpGetProxyForUrl for URL {0}", url);
                    WinHttp.WINHTTP_PROXY_INFO proxyInfo;
                    if (!WinHttp.WinHttpGetProxyForUrl(sessionHandle, url, ref autoProxyOptions, out proxyInfo))
                    {
                        WinHttp.ErrorCodes errorCode = (WinHttp.ErrorCodes)Marshal.GetLastWin32Error();
                        Log.Default.TraceError("ProxyConfig.ValidateProxy: WinHttpGetProxyForUrl failed with error {0}", errorCode);
                        return ProxyValidationResult.WinHttpError;
                    }

                    // The pointers are saved before any parsing, so the finally block still frees
                    // them if the parsing below throws.
                    proxyInfoProxyIntPtr = proxyInfo.Proxy;
                    proxyInfoProxyBypassIntPtr = proxyInfo.ProxyBypass;
                    string proxyResult = Marshal.PtrToStringUni(proxyInfo.Proxy);
                    if(proxyResult == null)
                    {
                        // A NULL result from WinHttpGetProxyForUrl indicates that the proxy search returned DIRECT.
                        Log.Default.TraceInformation("ProxyConfig.ValidateProxy: PAC file query returned \"DIRECT\", indicating no proxy to be used");
                        return ProxyValidationResult.ValidProxyString;
                    }

                    // Only the first entry of the proxy list is used, for example "p1:8080; p2:80"
                    // gives host "p1" and port 8080. A result with no port makes the index or
                    // parse throw, and the catch below turns that into WinHttpError.
                    string[] proxyTokens = Regex.Split(proxyResult, ";|\\s")[0].Split(':');
                    WebProxy webProxy = new WebProxy(proxyTokens[0], Int32.Parse(proxyTokens[1], NumberFormatInfo.InvariantInfo));

                    // The bypass list goes through the same parsing, so entries that WebProxy
                    // rejects also end in the catch.
                    string proxyBypassString = Marshal.PtrToStringUni(proxyInfo.ProxyBypass);
                    // "<local>" is matched exactly and maps to BypassProxyOnLocal. Any other
                    // non-empty value is split on semicolons and whitespace.
                    if (proxyBypassString == "<local>")
                    {
                        webProxy.BypassProxyOnLocal = true;
                    }
                    else if (!string.IsNullOrEmpty(proxyBypassString))
                    {
                        webProxy.BypassList = Regex.Split(proxyBypassString, ";|\\s");
                    }
                    return ProxyValidationResult.ValidProxyString;
                }
                catch(Exception ex)
                {
                    // Every exception from the PAC path, including parse errors in the returned
                    // proxy string, is reported as WinHttpError.
                    Log.Default.TraceError("ProxyConfig.ReadProxyConfigViaPac: Exception occurred while trying to read proxy setting from registry - {0}", ex);
                    return ProxyValidationResult.WinHttpError;
                }
                finally
                {
                    if(sessionHandle != IntPtr.Zero)
                    {
                        WinHttp.WinHttpCloseHandle(sessionHandle);
                    }
                    // Marshal.FreeHGlobal does nothing for IntPtr.Zero, so these calls are
                    // harmless when no proxy info was returned.
                    Marshal.FreeHGlobal(proxyInfoProxyIntPtr);
                    Marshal.FreeHGlobal(proxyInfoProxyBypassIntPtr);
                }
            }
            // Strip http/https scheme if present.
            else if (proxyString.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) || proxyString.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
            {
                proxyString = proxyString.Substring(proxyString.IndexOf("://", StringComparison.InvariantCultureIgnoreCase) + 3);
                Log.Default.TraceInformation("ProxyConfig.ValidateProxy: Detected http/https protocol prefix in proxy string, truncated to {0}",proxyString);
            }
            else if (proxyString.StartsWith("socks5://", StringComparison.InvariantCultureIgnoreCase))
            {
                Log.Default.TraceError("ProxyConfig.ValidateProxy: Detected unsupported socks5 protocol prefix in proxy string");
                return ProxyValidationResult.InvalidProtocol;
            }

            // Strings that are not PAC, http or socks5 also arrive here directly. "host" gives one
            // part, and an IPv6 form such as "::1:80" gives more than two, so both return
            // NotHostPortFormat.
            string[] parts = proxyString.Split(':');
            if(parts.Length != 2)
            {
                Log.Default.TraceError("ProxyConfig.ValidateProxy: Proxy string not in host:port format");
                return ProxyValidationResult.NotHostPortFormat;
            }
            int port;
            // The port parse has no range check of its own. Signs and surrounding whitespace are
            // allowed by NumberStyles.Integer.
            if(!Int32.TryParse(parts[1], NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out port))
            {
                Log.Default.TraceError("ProxyConfig.ValidateProxy: Could not parse port from proxy string");
                return ProxyValidationResult.NotHostPortFormat;
            }
            try
            {
                // The WebProxy is built only to test the host and port. Only UriFormatException is
                // mapped to InvalidUri, and any other exception propagates to the caller.
                new WebProxy(parts[0],port);
            }
            catch(UriFormatException e)
            {
                Log.Default.TraceError("ProxyConfig.ValidateProxy: Invalid URI format. Details: {0}", e);
                return ProxyValidationResult.InvalidUri;
            }
            return ProxyValidationResult.ValidProxyString;
        }
    }
}
