/*
 * Shows WPF message boxes, always on the application's dispatcher thread. Invoke takes its
 * settings from Data and writes the chosen button back into it. The Show overloads take the
 * settings as arguments instead. Each overload fills any setting it lacks with an empty caption,
 * an OK button, no icon, no default result and no options, and passes the full set to ShowCore.
 * ShowCore marshals the call to the UI thread.
 */
using Unity;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Obrotro.Agent.Tools.PresentationModel.Internal
{
    internal sealed class MessageBox : IMessageBox, ISyncInvoker, IHaveContainer
    {
        public MessageBox()
        {
            // These defaults match the ones the short Show overloads use, so Invoke with only
            // Context set behaves like Show(text).
            Data = new MessageBoxData
                   {
                       Title = String.Empty,
                       Context = String.Empty,
                       Button = MessageBoxButton.OK,
                       Icon = MessageBoxImage.None,
                       DefaultResult = MessageBoxResult.None,
                       Options = MessageBoxOptions.None
                   };            
        }

        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Callers can replace the whole object, and Invoke reads it again on each call.
        /// </summary>
        public MessageBoxData Data { get; set; }

        // ReSharper disable RedundantNameQualifier
        public bool? Invoke()
        // ReSharper restore RedundantNameQualifier
        {
            // Context is an object, so a string is shown unchanged and anything else through
            // ToString. A Context of 42 shows "42".
            var messageBoxText = Data.Context as String ?? Data.Context.ToString();
            // The chosen button is stored so the caller can read it from Data after Invoke
            // returns.
            Data.Results = ShowCore(messageBoxText, Data.Title, Data.Button, Data.Icon, Data.DefaultResult, Data.Options);
            // Any result but None counts as true, so a No or Cancel answer also returns true. Read
            // Data.Results to tell them apart.
            return Data.Results != MessageBoxResult.None;
        }

        public MessageBoxResult Show(string messageBoxText)
        {
            return ShowCore(messageBoxText, String.Empty, MessageBoxButton.OK, MessageBoxImage.None,
                            MessageBoxResult.None, MessageBoxOptions.None);
        }

        public MessageBoxResult Show(string messageBoxText, string caption)
        {
            return ShowCore(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None,
                            MessageBoxResult.None, MessageBoxOptions.None);
        }

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return ShowCore(messageBoxText, caption, button, MessageBoxImage.None,
                            MessageBoxResult.None, MessageBoxOptions.None);
        }

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return ShowCore(messageBoxText, caption, button, icon,
                            MessageBoxResult.None, MessageBoxOptions.None);
        }

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return ShowCore(messageBoxText, caption, button, icon, defaultResult, MessageBoxOptions.None);
        }

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            return ShowCore(messageBoxText, caption, button, icon, defaultResult, options);
        }

        private static MessageBoxResult ShowCore(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;
            // On the UI thread the box is shown directly and blocks until the user closes it.
            if (dispatcher.CheckAccess())
            {
                return System.Windows.MessageBox.Show(messageBoxText, caption, button, icon, defaultResult, options);
            }

            // From another thread, Invoke blocks that thread. The recursive call then runs on the
            // UI thread and takes the direct branch.
            return dispatcher.Invoke<MessageBoxResult>
                (() => ShowCore(messageBoxText, caption, button, icon, defaultResult, options));
        }
    }
}
