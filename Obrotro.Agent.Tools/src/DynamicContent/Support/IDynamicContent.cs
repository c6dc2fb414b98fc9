/*
 * Exposes one read-only content element whose type must derive from FrameworkContentElement.
 */
using System.Windows;

namespace Obrotro.Agent.Tools.DynamicContent.Support
{
    public interface IDynamicContent<T> where T : FrameworkContentElement
    {
        T InnerContentElement { get; }
    }
}
