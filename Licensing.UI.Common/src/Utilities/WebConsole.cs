/*
 * Enumeration of web consoles, with a single member, SLS.
 */
namespace Licensing.UI.Common.Utilities
{
    public enum WebConsole
    {
        SLS
    }
}
