/*
 * Three protocol values: TCP is pinned at zero, UDP is one and ANY is two.
 */
namespace Licensing.Configuration
{
    enum FirewallProtocol
    {
        TCP=0,
        UDP,
        ANY
    };
}
