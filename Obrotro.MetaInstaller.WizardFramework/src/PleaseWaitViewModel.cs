/*
 * Holds the message for a please-wait window and opens or closes one PleaseWaitView bound to
 * itself.
 */
using Obrotro.MetaInstaller.UI.Common.ViewModels;

namespace Obrotro.MetaInstaller.WizardFramework
{
    public class PleaseWaitViewModel : BaseViewModel
    {
        private string message;
        private PleaseWaitView pleaseWait;

        public PleaseWaitViewModel(string message)
        {
            Message = message;
        }

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                OnPropertyChanged(ref message, value, () => Message);
            }
        }

        public void Close()
        {
            // Does nothing when no window is open, so repeated calls have no further effect.
            if (pleaseWait != null)
            {
                pleaseWait.Close();
                pleaseWait = null;
            }
        }

        public void Show()
        {
            // Any window already open is closed first, so each view model has at most one
            // PleaseWaitView. The Topmost toggle below lifts the new window to the front without
            // pinning it there.
            if (pleaseWait != null)
            {
                pleaseWait.Close();
                pleaseWait = null;
            }
            pleaseWait = new PleaseWaitView();
            pleaseWait.DataContext = this;
            pleaseWait.Show();
            pleaseWait.Activate();
            pleaseWait.Topmost = true;
            pleaseWait.Topmost = false;
        }
    }
}
