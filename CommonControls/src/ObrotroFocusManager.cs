using System;
using System.Windows;
using System.Windows.Threading;

namespace Obrotro.Console.CommonControls
{
    /// <summary>
    /// Moves the keyboard focus to an element.
    /// </summary>
    public static class ObrotroFocusManager
    {
        /// <summary>
        /// Focuses the element once pending layout and input have been processed, so an element that is only
        /// now becoming visible or enabled can take the focus.
        /// </summary>
        public static void Focus(UIElement element)
        {
            element.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => element.Focus()));
        }
    }
}
