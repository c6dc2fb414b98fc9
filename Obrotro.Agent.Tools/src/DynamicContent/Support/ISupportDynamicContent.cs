/*
 * Internal contract for types that accept DependencyObject children through a single add method.
 */
using System.Windows;

namespace Obrotro.Agent.Tools.DynamicContent.Support
{
    internal interface ISupportDynamicContent
    {
        void AddDynamicChild(DependencyObject child);
    }
}
