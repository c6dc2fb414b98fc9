/*
 * Holds the settings for one message box and, in Results, the button the user chose. Only this
 * assembly can set Results.
 */
using System.Windows;

namespace Obrotro.Agent.Tools.PresentationModel
{
    public sealed class MessageBoxData
    {
        public string Title { get; set; }

        public object Context { get; set; }

        public MessageBoxButton Button { get; set; }

        public MessageBoxResult DefaultResult { get; set; }

        public MessageBoxImage Icon { get; set; }

        public MessageBoxOptions Options { get; set; }

        public MessageBoxResult Results { get; internal set; }
    }
}
