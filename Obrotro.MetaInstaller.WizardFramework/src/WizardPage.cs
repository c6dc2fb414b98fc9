using System.Collections.ObjectModel;
using Obrotro.MetaInstaller.UI.Common.ViewModels;
using Obrotro.MetaInstaller.WizardFramework.Properties;

namespace Obrotro.MetaInstaller.WizardFramework
{
    /// <summary>
    /// Base of a wizard page: its titles, the state of the four wizard buttons while it is current, and the
    /// hooks the wizard calls as it moves to and from the page. A page with a parent is one step of that parent
    /// page; both are in the wizard's page list.
    /// </summary>
    public abstract class WizardPage : BaseViewModel
    {
        /// <summary>
        /// The wizard (a MainWindowViewModel). Held as object: that class holds WPF types, and a field of its type
        /// would keep Mono from loading any page, though the pages' rules need no WPF.
        /// </summary>
        private readonly object _mainWindowViewModel;
        private readonly ObservableCollection<WizardPage> _childPages = new ObservableCollection<WizardPage>();
        private bool _enabled = true;
        private bool _isCurrentPage;
        private bool _isCompletedPage;
        private string _pageTitle;
        private string _navigationTitle;
        private string _nextText = Resources.DefaultNextButton;
        private bool _backVisible = true;
        private bool _nextVisible = true;
        private bool _cancelVisible = true;
        private bool _closeVisible;
        private bool _backButtonEnabled = true;
        private bool _nextButtonEnabled = true;
        private bool _cancelButtonEnabled = true;
        private bool _closeButtonEnabled = true;

        protected WizardPage(MainWindowViewModel mainWindowViewModel, DataModel dataModel, WizardPage parent = null)
        {
            _mainWindowViewModel = mainWindowViewModel;
            DataModel = dataModel;
            Parent = parent;
            ChildPages = new ReadOnlyObservableCollection<WizardPage>(_childPages);
        }

        /// <summary>
        /// The model shared by the pages; handed to the page's background work.
        /// </summary>
        public DataModel DataModel { get; private set; }

        /// <summary>
        /// The page this page is a step of, or null.
        /// </summary>
        public WizardPage Parent { get; private set; }

        /// <summary>
        /// The steps of this page, in the order they were added.
        /// </summary>
        public ReadOnlyObservableCollection<WizardPage> ChildPages { get; private set; }

        /// <summary>
        /// Position of the page in the wizard's page list.
        /// </summary>
        public int PageIndex { get; internal set; }

        /// <summary>
        /// Disabled pages are skipped by navigation and not listed.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { OnPropertyChanged(ref _enabled, value, () => Enabled); }
        }

        public bool IsCurrentPage
        {
            get { return _isCurrentPage; }
            set { OnPropertyChanged(ref _isCurrentPage, value, () => IsCurrentPage); }
        }

        public bool IsCompletedPage
        {
            get { return _isCompletedPage; }
            set { OnPropertyChanged(ref _isCompletedPage, value, () => IsCompletedPage); }
        }

        /// <summary>
        /// Heading shown above the page.
        /// </summary>
        public string PageTitle
        {
            get { return _pageTitle; }
            set { OnPropertyChanged(ref _pageTitle, value, () => PageTitle); }
        }

        /// <summary>
        /// Name of the page in the wizard's page list.
        /// </summary>
        public string NavigationTitle
        {
            get { return _navigationTitle; }
            set { OnPropertyChanged(ref _navigationTitle, value, () => NavigationTitle); }
        }

        /// <summary>
        /// Text of the Next button while the page is current.
        /// </summary>
        public string NextText
        {
            get { return _nextText; }
            set { OnPropertyChanged(ref _nextText, value, () => NextText); }
        }

        public bool BackVisible
        {
            get { return _backVisible; }
            set { OnPropertyChanged(ref _backVisible, value, () => BackVisible); }
        }

        public bool NextVisible
        {
            get { return _nextVisible; }
            set { OnPropertyChanged(ref _nextVisible, value, () => NextVisible); }
        }

        public bool CancelVisible
        {
            get { return _cancelVisible; }
            set { OnPropertyChanged(ref _cancelVisible, value, () => CancelVisible); }
        }

        public bool CloseVisible
        {
            get { return _closeVisible; }
            set { OnPropertyChanged(ref _closeVisible, value, () => CloseVisible); }
        }

        public bool BackButtonEnabled
        {
            get { return _backButtonEnabled; }
            set { OnPropertyChanged(ref _backButtonEnabled, value, () => BackButtonEnabled); }
        }

        public bool NextButtonEnabled
        {
            get { return _nextButtonEnabled; }
            set { OnPropertyChanged(ref _nextButtonEnabled, value, () => NextButtonEnabled); }
        }

        public bool CancelButtonEnabled
        {
            get { return _cancelButtonEnabled; }
            set { OnPropertyChanged(ref _cancelButtonEnabled, value, () => CancelButtonEnabled); }
        }

        public bool CloseButtonEnabled
        {
            get { return _closeButtonEnabled; }
            set { OnPropertyChanged(ref _closeButtonEnabled, value, () => CloseButtonEnabled); }
        }

        /// <summary>
        /// Adds a step to this page.
        /// </summary>
        public void AddChildPage(WizardPage childPage)
        {
            _childPages.Add(childPage);
        }

        /// <summary>
        /// Called on the UI thread once the page is current and its background work is done. A result other
        /// than Success moves the wizard on to the next page.
        /// </summary>
        public virtual Result PageActivate(WizardOperation operation)
        {
            return Result.Success;
        }

        /// <summary>
        /// Called before the wizard leaves the page; a result other than Success keeps the page.
        /// </summary>
        public virtual Result PageValidate(WizardOperation operation)
        {
            return Result.Success;
        }

        /// <summary>
        /// Called after a successful <see cref="PageActivate"/>.
        /// </summary>
        public virtual void PostPageActivate(Result result)
        {
        }

        /// <summary>
        /// Work the page needs before it is shown, run on a worker thread while the wizard waits.
        /// </summary>
        public virtual void BackgroundThread()
        {
        }

        /// <summary>
        /// Called when the user has confirmed Cancel on this page; false keeps the wizard running.
        /// </summary>
        public virtual bool WizardCanceled()
        {
            return true;
        }

        /// <summary>
        /// Moves the wizard on to the next enabled page.
        /// </summary>
        protected void JumpToNextPage()
        {
            ((MainWindowViewModel)_mainWindowViewModel).PageForward();
        }
    }
}
