/*
 * Two rule directions, IN and OUT, which take the default values zero and one.
 */
namespace Licensing.Configuration
{
    enum FirewallRuleDirection { IN, OUT };
}
