/*
 * Holds the message text a SimpleMessage view binds to; the constructor sets the field directly,
 * so no change notification is raised for the first text, while the Message setter goes through
 * OnPropertyChanged.
 */
using Obrotro.MetaInstaller.UI.Common.ViewModels;

namespace Obrotro.MetaInstaller.UI.Common.Controls
{
    /// <summary>
    /// The text a <see cref="SimpleMessage"/> shows.
    /// </summary>
    public class SimpleMessageViewModel : BaseViewModel
    {
        private string _message;

        public SimpleMessageViewModel(string message)
        {
            _message = message;
        }

        public string Message
        {
            get { return _message; }
            set { OnPropertyChanged(ref _message, value, () => Message); }
        }
    }
}
