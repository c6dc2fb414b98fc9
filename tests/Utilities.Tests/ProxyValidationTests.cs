/*
 * Checks how ProxyValidation.ValidateProxy sorts proxy strings into results, passing the same
 * destination URL for every row.
 */
using Obrotro.Xaxd.Rendezvous;
using Xunit;
using R = Obrotro.Xaxd.Rendezvous.ProxyValidation.ProxyValidationResult;

public class ProxyValidationTests
{
    /// <summary>
    /// The scheme is optional and its case is ignored. An HTTPS proxy passes, a path after
    /// host:port does not, and the protocol is judged before the format, as the ftp row shows.
    /// </summary>
    [Theory]
    [InlineData("proxy.example.com:8080", R.ValidProxyString)]
    [InlineData("HTTPS://proxy.example.com:443", R.ValidProxyString)]
    [InlineData("   ", R.BlankProxyString)]
    [InlineData("socks5://proxy.example.com:1080", R.InvalidProtocol)]
    [InlineData("proxy.example.com", R.NotHostPortFormat)]
    [InlineData("http://proxy.example.com:8080/path", R.NotHostPortFormat)]
    [InlineData("bad host:8080", R.InvalidUri)]
    [InlineData("proxy.pac", R.InvalidUri)]
    [InlineData("ftp://proxy.example.com/proxy.pac", R.InvalidProtocol)]
    // winhttp.dll is absent under Mono; the failure is caught and reported, as a script that cannot be read is.
    [InlineData("http://localhost:1/proxy.pac", R.WinHttpError)]
    public void ValidateProxy_ClassifiesTheProxyString(string proxy, R expected)
    {
        Assert.Equal(expected, ProxyValidation.ValidateProxy(proxy, "http://www.example.com/"));
    }
}
