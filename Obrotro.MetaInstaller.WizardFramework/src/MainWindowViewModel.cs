using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Obrotro.Console.Common;
using Obrotro.Console.CommonControls;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.UI.Common.ViewModels;
using Obrotro.MetaInstaller.WizardFramework.Properties;
using Unity;

namespace Obrotro.MetaInstaller.WizardFramework
{
    /// <summary>
    /// Base for a wizard: subclasses supply pages through CreatePages, and navigation moves only
    /// between pages whose Enabled is true. Each page change validates the old page, then runs the
    /// new page's BackgroundThread on a worker before PageActivate is called.
    /// </summary>
    public abstract class MainWindowViewModel : BaseViewModel, IDisposable
    {
        private WizardPage _currentPage;
        private int firstPage;
        private bool _isEnabled;
        private int lastPage;
        private int pageIndex;
        private WizardOperation operation;
        private object _backgroundWorkerLock = new object();
        private BackgroundWorker workerThread;
        internal bool workerThreadComplete;
        private BackgroundWorker pleaseWaitThread;
        private PleaseWaitViewModel _pleaseWaitViewModel;
        private readonly ObservableCollection<WizardPage> _writablePages;
        private bool _disposed;

        /// <summary>
        /// The container must not be null; it is used later to resolve the dialog host and message
        /// dialog when Cancel is pressed.
        /// </summary>
        protected MainWindowViewModel(IUnityContainer container, string shortApplicationNameWithVersion)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            ShortApplicationNameWithVersion = shortApplicationNameWithVersion;
            Container = container;
            _writablePages = new ObservableCollection<WizardPage>();
            Pages = new ReadOnlyObservableCollection<WizardPage>(_writablePages);

            // GetCallingAssembly returns the assembly that called this constructor, so the data
            // templates loaded are those of the calling code, not necessarily this framework.
            AutoDataTemplateResourceDictionary.LoadAutoDataTemplates(System.Reflection.Assembly.GetCallingAssembly());
            
            operation = WizardOperation.None;
            // This worker only waits; it shows nothing itself. OpenPleaseWait runs when it
            // completes and decides whether the wait window is needed.
            pleaseWaitThread = new BackgroundWorker();
            pleaseWaitThread.WorkerSupportsCancellation = true;
            pleaseWaitThread.WorkerReportsProgress = true;
            pleaseWaitThread.DoWork += WaitForPleaseWait;
            pleaseWaitThread.RunWorkerCompleted += OpenPleaseWait;

            workerThread = new BackgroundWorker();
            workerThread.DoWork += PageThread;
            workerThread.WorkerSupportsCancellation = true;
            workerThread.WorkerReportsProgress = false;
            workerThread.RunWorkerCompleted += WorkerThreadDone;

            BackCommand =
            new SimpleParameterCommand(BackCommandExecute, BackCommandCanExecute);
            NextCommand =
            new SimpleParameterCommand(NextCommandExecute, NextCommandCanExecute);
            CancelCommand =
            new SimpleParameterCommand(CancelCommandExecute, CancelCommandCanExecute);
            CloseCommand =
            new SimpleParameterCommand(CloseCommandExecute, CloseCommandCanExecute);
            Visible = Visibility.Visible;                        
        }

        #region Constructors
        /// <summary>
        /// Return the wizard pages for this wizard.
        /// </summary>
        protected abstract IEnumerable<WizardPage> CreatePages();
        #endregion

        #region Implementation of virtual methods
        /// <summary>
        /// Must be called once after construction. Pages are added in the order CreatePages yields
        /// them, and PageIndex is set to that position, so PageIndex always equals the page's index
        /// in Pages.
        /// </summary>
        public virtual void Initialize()
        {
            int pageIndex = 0;
            foreach (WizardPage page in CreatePages())
            {
                this._writablePages.Add(page);
                page.PageIndex = pageIndex++;

                // Registers a callback method that is called when any page emits the
                // PropertyChanged event.
                // If one of the Enabled properties is changed, call setDefaultButtonState.
                page.PropertyChanged +=
                    (object o, PropertyChangedEventArgs args) =>
                    {
                        // Only a change of Enabled matters here, because it can move the first or
                        // last enabled page and so change which buttons are visible.
                        if (string.Equals(args.PropertyName, ReflectionUtilities.GetPropertyName(() => page.Enabled)))
                        {
                            SetDefaultButtonState();
                        }
                    };
            }
        }
        #endregion

        #region DisposableStuff
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both workers are cancelled first, then each is waited for in turn. DoEvents keeps the UI
        /// thread pumping so that their RunWorkerCompleted handlers, which run on this thread, can
        /// finish.
        /// </summary>
        internal void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (pleaseWaitThread.IsBusy)
                    pleaseWaitThread.CancelAsync();

                if (workerThread.IsBusy)
                    workerThread.CancelAsync();

                // The wait worker is drained before its window is closed. Otherwise OpenPleaseWait
                // could still show a window after the view model has been cleared.
                while (pleaseWaitThread.IsBusy)
                    System.Windows.Forms.Application.DoEvents();

                pleaseWaitThread.Dispose();
                pleaseWaitThread = null;
                if (_pleaseWaitViewModel != null)
                {
                    _pleaseWaitViewModel.Close();
                    _pleaseWaitViewModel = null;
                }

                while (workerThread.IsBusy)
                    System.Windows.Forms.Application.DoEvents();

                workerThread.Dispose();
                workerThread = null;

                this._writablePages.Clear();

                _disposed = true;
            }
        }
        #endregion

        #region StateManagementStuff
        /// <summary>
        /// This method is called when we shut things down.  If there is a parent wizard to return
        /// to then we should change to the last page of that wizard in this method.  The default
        /// implementation is simply to shut down the parent wizard.
        /// </summary>
        protected virtual void GoToPreWizardState()
        {
            Application.Current.Shutdown();
        }

        public void PageForward()
        {
            setPage(1);
        }

        public void PageBackward()
        {
            setPage(-1);
        }

        public void RefreshPage()
        {
            setPage(0);
        }

        /// <summary>
        /// Any positive increment moves to the next enabled page, any negative one to the previous
        /// enabled page, and zero stays put unless the page has been disabled. With pages 0..4 and
        /// only 0, 2 and 4 enabled, going forward from 2 lands on 4 and going back from 2 lands on 0.
        /// </summary>
        private void setPage(int increment)
        {
            int index = GetValidPageIndex();

            //normalize increment
            if (increment < 0)
                increment = -1;
            else
                if (increment > 0)
                    increment = 1;

            if (increment < 0)
            {
                // Going back from the first enabled page leaves the wizard instead of moving,
                // through GoToPreWizardState.
                if (firstPage != index)
                {
                    do
                    {
                        index += increment;
                        if (Pages[index].Enabled)
                            break;
                    } while (firstPage < index);
                }
                else
                {
                    GoToPreWizardState();
                    //if we go back from the first page, we are quitting
                    return;
                }
            }
            else
            {
                //look for the next enabled or the last page
                do
                {
                    // With increment 0 this steps only off a disabled page, and no scan steps past
                    // lastPage, so a refresh stays on an enabled page.
                    if (index < lastPage && (increment > 0 || !Pages[index].Enabled))
                        index++;
                }
                while (!Pages[index].Enabled && index < lastPage);
            }

            WizardPage nextPage = Pages.ElementAt(index);
            // This is reached only when the scan stopped on a disabled page. The search is then
            // repeated in the opposite direction.
            if (!nextPage.Enabled)
            {
                //if we've run out the end of the list, start looking backwards for 
                //the first enabled page
                increment = -increment;
                if (increment < 0)
                {
                    do
                    {
                        index += increment;
                        if (Pages[index].Enabled)
                            break;
                    } while (firstPage < index);
                }
                else
                {
                    do
                    {
                        index += increment;
                    }
                    while (!Pages[index].Enabled && index < lastPage);
                }
            }

            if (increment < 0)
            {
                operation = WizardOperation.NavigatingBackwards;
            }
            else if (increment == 0)
            {
                operation = WizardOperation.RefreshingCurrentPage;
            }
            else
            {
                operation = WizardOperation.NavigatingForwards;
            }
            // The operation assigned above is overwritten by the CurrentPage setter, which works
            // out the direction from PageIndex, so the setter's value is the one PageActivate
            // receives.
            CurrentPage = nextPage;
        }
        #endregion

        #region PageThreadStuff
        /// <summary>
        /// This is used to start the thread that is responsible for calling the 
        /// background thread method from the current page.
        /// </summary>
        private void StartWorkerThread()
        {
            // Locking the thread while it's starting, because we don't want 
            // anything to cancel it while it's starting.
            lock (_backgroundWorkerLock)
            {
                workerThreadComplete = false;
                workerThread.RunWorkerAsync(CurrentPage.DataModel);
            }
        }

        /// <summary>
        /// This method is called when the PageThread method returns.
        /// </summary>        
        private void WorkerThreadDone(object sender, RunWorkerCompletedEventArgs e)
        {
            workerThreadComplete = true;
            if (_pleaseWaitViewModel != null)
            {
                _pleaseWaitViewModel.Close();
                _pleaseWaitViewModel = null;
            }
            IsEnabled = true;
            SetDefaultButtonState();
            // A page whose background work threw is not activated; it counts as failed.
            Result result = e.Error == null ? CurrentPage.PageActivate(operation) : Result.Error;
            if (result == Result.Success)
            {
                CurrentPage.PostPageActivate(result);
            }
            else
            {
                // If the page failed to activate, move on to the next page.
                PageForward();
            }
        }
        #endregion

        #region WhatElseShouldLiveHere
        /// <summary>
        /// Please wait doesn't show up immediately.  This gives the worker another two seconds.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        internal void WaitForPleaseWait(object sender, EventArgs args)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            long deadline = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) + 2000;

            for (int i = 0; i < 100; i++)
            {
                if (worker.CancellationPending)
                {
                    break;
                }
                if (deadline < DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond)
                {
                    break;
                }
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Indicate to the user that processing is proceeding stuff on another thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OpenPleaseWait(object sender, RunWorkerCompletedEventArgs args)
        {
            // A cancelled run means PrepareToShowPleaseWait asked for a restart while the worker
            // was busy. The wait is started again here, once the worker has really stopped.
            if (args.Cancelled)
            {
                pleaseWaitThread.RunWorkerAsync(CurrentPage.DataModel);
            }
            else
            {
                // The window is shown only if the page work is still running after the wait; fast
                // work never shows it.
                if (!workerThreadComplete)
                {
                    if (_pleaseWaitViewModel == null)
                    {
                        _pleaseWaitViewModel = new PleaseWaitViewModel(Resources.WizardPage_PleaseWait);
                    }
                    _pleaseWaitViewModel.Show();
                }
            }
        }


        /// <summary>
        /// Also refreshes firstPage and lastPage from the current Enabled flags. The result is
        /// pageIndex clamped into [firstPage, lastPage]. Throws if no page is enabled.
        /// </summary>
        private int GetValidPageIndex()
        {
            if (operation == WizardOperation.CancelingWizard)
            {
                Application.Current.Shutdown();
            }

            int i = 0;
            int index = pageIndex;
            firstPage = -1;
            lastPage = -1;

            // figure out the first and last pages
            for (; i < Pages.Count(); i++)
            {
                if (Pages.ElementAt(i).Enabled)
                {
                    if (-1 == firstPage)
                        firstPage = i;
                    lastPage = i;
                }
            }

            if (firstPage == -1)
                throw new InvalidOperationException("No wizard pages were found");

            if (index < firstPage)
                index = firstPage;

            if (lastPage < index)
                index = lastPage;

            return index;
        }

        /// <summary>
        /// Prepare the logic to start the "Please wait" thread. 
        /// When the wizard's page is loading data, applying settings, or doing
        /// preliminary work, the "Please wait" thread is started. If it is already
        /// running, it is canceled and started again once it has stopped.
        /// </summary>
        private void PrepareToShowPleaseWait()
        {
            // RunWorkerAsync would throw while the worker is busy, so a running wait is cancelled
            // instead. OpenPleaseWait then restarts it when it completes.
            if (pleaseWaitThread.IsBusy)
            {
                pleaseWaitThread.CancelAsync();
            }
            else
            {
                pleaseWaitThread.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The default thread safe method to retrieve data. Override this method to supply additional
        /// functionality.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public virtual void PageThread(object sender, DoWorkEventArgs args)
        {
            // Holding the lock keeps StartWorkerThread from starting another run while this page's
            // work is going on.
            lock (_backgroundWorkerLock)
            {
                CurrentPage.BackgroundThread();
            }
        }

        #endregion WhatElseShouldLiveHere

        #region PageManipulation
        public WizardPage CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                if (CurrentPage != value)
                {
                    // Disabled pages are ignored silently, and so is setting the same page again.
                    if (value.Enabled)
                    {
                        // Input stays disabled until WorkerThreadDone, or until the old page fails
                        // validation.
                        IsEnabled = false;

                        /* 
                         * PrepareToShowPleaseWait is used to set up the wait thread that will eventually
                         * render the "Please wait" screen if processing is taking a long time.
                         */
                        PrepareToShowPleaseWait();                        

                        // call pageValidate
                        if (CurrentPage != null)
                        {
                            operation = (this.CurrentPage.PageIndex < value.PageIndex) ? WizardOperation.NavigatingForwards : WizardOperation.NavigatingBackwards;
                            Result result = this.CurrentPage.PageValidate(operation);
                            // On failed validation the old page stays current and pageIndex is
                            // reset to it. The wait timer already started keeps running, but
                            // OpenPleaseWait sees workerThreadComplete still true from the last
                            // run and shows nothing.
                            if (result != Result.Success)
                            {
                                IsEnabled = true;
                                this.pageIndex = _currentPage.PageIndex;
                                return;
                            }
                            this.CurrentPage.IsCurrentPage = false;
                        }
                        else
                        {
                            operation = WizardOperation.InitializingWizard;
                        }

                        // IF page is valid, then fire CurrentPage.
                        // We now show something that is tied to the CurrentPage.
                        OnPropertyChanged(ref _currentPage, value, () => CurrentPage);
                        value.IsCurrentPage = true;
                        // Set the pageIndex to the value of the new page.
                        this.pageIndex = value.PageIndex;

                        // set "IsCompletedPage"
                        foreach (WizardPage page in Pages)
                        {
                            // Only pages without child pages are marked. A page counts as
                            // completed when its index is before the new current page.
                            if (page.ChildPages.Count <= 0)
                            {
                                page.IsCompletedPage = (page.PageIndex < pageIndex);
                            }
                        }

                        //page valid, so start worker thread
                        this.StartWorkerThread();
                    }
                }
            }
        }

        #endregion

        #region GeneralPurposeCommands

        #region BackCommand
        /// <summary>
        /// Executes the BackCommand.
        /// </summary>
        /// <param name="o"></param>
        private void BackCommandExecute(object o)
        {
            this.PageBackward();
        }

        /// <summary>
        /// Determines if the BackCommand can be executed.
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool BackCommandCanExecute(object arg)
        {
            return CurrentPage != null && CurrentPage.BackButtonEnabled;
        }

        public ICommand BackCommand
        {
            get;
            set;
        }

        #endregion

        #region NextCommand

        /// <summary>
        /// Executes the NextCommand.
        /// </summary>
        /// <param name="parameter"></param>
        private void NextCommandExecute(object parameter)
        {
            this.PageForward();
        }

        /// <summary>
        /// Determines if the NextCommand can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool NextCommandCanExecute(object parameter)
        {
            return CurrentPage != null && CurrentPage.NextButtonEnabled;
        }

        private ICommand _nextCommand;
        /// <summary>
        /// Exposes the NextCommand to the UI; a wizard may swap it for a page's own command.
        /// </summary>
        public ICommand NextCommand
        {
            get { return _nextCommand; }
            set
            {
                OnPropertyChanged(ref _nextCommand, value, () => NextCommand);
            }
        }
        #endregion

        #region CancelCommand

        private ICommand _cancelCommand;
        /// <summary>
        /// Exposes the CancelCommand to the UI.
        /// </summary>
        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                OnPropertyChanged(ref _cancelCommand, value, () => CancelCommand);
            }
        }

        /// <summary>
        /// Executes the Cancel Wizard Command.
        /// </summary>
        /// <param name="parameter"></param>
        private void CancelCommandExecute(object parameter)
        {
            // Both the dialog host and the message dialog are resolved from the container each
            // time Cancel is pressed.
            var dialogHost = Container.Resolve<IDialogHost>();
            if (Container.Resolve<IMessageDialog>().ShowQuestion(dialogHost, new UI.Common.Controls.SimpleMessage(new UI.Common.Controls.SimpleMessageViewModel(Obrotro.MetaInstaller.WizardFramework.Properties.Resources.CancelDialogText))))
            {
                WizardOperation previous = operation;
                operation = WizardOperation.CancelingWizard;
                if (CurrentPage != null)
                {        
                    // The page can veto the shutdown by returning false. operation then goes back
                    // to its value before the cancel, so the next navigation does not shut down.
                    if (CurrentPage.WizardCanceled())
                    {
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        operation = previous;
                    }
                }
                else
                {
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Determines if the CancelCommand can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CancelCommandCanExecute(object parameter)
        {
            return CurrentPage != null && CurrentPage.CancelButtonEnabled;
        }
        #endregion

        #region CloseCommand

        /// <summary>
        /// Executes the CloseCommand.
        /// </summary>
        /// <param name="parameter"></param>
        private void CloseCommandExecute(object parameter)
        {
            if (CurrentPage != null)
            {
                // The result of validation is ignored; the application shuts down whatever the
                // page returns.
                CurrentPage.PageValidate(WizardOperation.FinishingWizard);
                Application.Current.Shutdown();
            }
            else
            {
                throw new ArgumentException("No pages");
            }
        }

        /// <summary>
        /// Determines if the CloseCommand can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CloseCommandCanExecute(object arg)
        {
            return CurrentPage != null && CurrentPage.CloseButtonEnabled;
        }

        public ICommand CloseCommand
        {
            get;
            set;
        }
        #endregion

        #endregion GeneralPurposeCommands

        #region WindowManipulationCommands

        public event EventHandler<EventArgs> Closing;

        /// <summary>
        /// Trigger closing the wizard. Raises the Closing event.
        /// </summary>
        public void Close()
        {
            if (Closing != null)
            {
                Closing(this, new EventArgs());
            }
        }

        #endregion WindowManipulation

        #region SetDefaultStates

        private void SetDefaultButtonState()
        {
            if (CurrentPage == null)
                return;

            // Back is visible for all pages execept the first
            CurrentPage.BackVisible = true;
            // Uses firstPage and lastPage as they were last computed by GetValidPageIndex, which
            // may be out of date if Enabled has just changed.
            if (pageIndex == firstPage)
            {
                CurrentPage.BackVisible = false;
            }

            // Next is visible for all pages except the last
            {
                // The last page offers only Close. Back and Cancel are hidden there, which
                // overrides the Back setting made above.
                if (pageIndex == lastPage)
                {
                    CurrentPage.NextVisible = false;
                    CurrentPage.CloseVisible = true;

                    // last page, so cancel shouldn't be visible.
                    CurrentPage.CancelVisible = false;

                    // last page, so back shouldn't be visible.
                    CurrentPage.BackVisible = false;
                }
                else
                {
                    CurrentPage.NextVisible = true;
                    CurrentPage.CloseVisible = false;
                    CurrentPage.CancelVisible = true;
                }
            }
        }
        #endregion

        #region VisibilityGuards

        private Visibility _visible;
        public Visibility Visible
        {
            get { return _visible; }
            set
            {
                OnPropertyChanged(ref _visible, value, () => Visible);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                OnPropertyChanged(ref _isEnabled, value, () => IsEnabled);
            }
        }
        #endregion

        #region WizardPages

        public ReadOnlyObservableCollection<WizardPage> Pages { get; private set; }

        public string ShortApplicationNameWithVersion { get; private set; }

        protected IUnityContainer Container { get; set; }

        #endregion WizardPages
    }
}
