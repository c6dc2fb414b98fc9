/*
 * Pairs a settable visibility flag with an event using dependency-property change arguments.
 */
using System.Windows;

namespace Obrotro.Agent.Tools.DynamicContent.Support
{
    public interface ISupportVisiblity
    {
        bool IsVisible { get; set; }
        event DependencyPropertyChangedEventHandler VisibilityChanged;
    }
}
