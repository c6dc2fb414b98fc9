/*
 * Wraps a WPF common dialog passed in by a subclass and forwards showing, resetting and Tag to it.
 * Unity sets Container by property injection.
 */
using Unity;
using System.Windows.Controls;

namespace Obrotro.Agent.Tools.PresentationModel.Internal
{
    internal abstract class CommonDialog<T> : ICommonDialog, ISyncInvoker, IHaveContainer
        where T : Microsoft.Win32.CommonDialog
    {
        protected CommonDialog(T dialog)
        {
            Dialog = dialog;
        }

        public bool? Invoke()
        {
            // ShowDialog gives true or false for the button that closed the dialog, so the
            // nullable result comes from the wrapped dialog.
            return Dialog.ShowDialog();
        }

        public void Reset()
        {
            Dialog.Reset();
        }

        public object Tag
        {
            get { return Dialog.Tag; }
            set { Dialog.Tag = value; }
        }
        
        [Dependency]
        public IUnityContainer Container { get; set; }

        protected T Dialog { get; private set; }
    }
}
