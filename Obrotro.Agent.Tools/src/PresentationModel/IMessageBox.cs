using System.Windows;

namespace Obrotro.Agent.Tools.PresentationModel
{
    /// <summary>
    /// A message box shown either by one of the Show calls or by filling Data and calling Invoke.
    /// </summary>
    public interface IMessageBox : ISyncInvoker
    {
        MessageBoxData Data { get; set; }

        MessageBoxResult Show(string messageBoxText);

        MessageBoxResult Show(string messageBoxText, string caption);

        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button);

        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon);

        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult);

        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options);
    }
}
