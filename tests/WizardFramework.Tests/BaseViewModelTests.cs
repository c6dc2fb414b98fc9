using System.Collections.Generic;
using Obrotro.MetaInstaller.UI.Common.ViewModels;
using Obrotro.MetaInstaller.WizardFramework;
using Xunit;

namespace WizardFramework.Tests
{
    /// <summary>
    /// The change notices of BaseViewModel, as the wizard's pages and models use them. (MainWindowViewModel holds
    /// WPF types, which Mono cannot load: its navigation is followed through the code.)
    /// </summary>
    public class BaseViewModelTests
    {
        /// <summary>Settings object that the model writes through to, as the pages' models do.</summary>
        private class Preferences
        {
            public string InstallLocation { get; set; }
            public int LSPort { get; set; }
        }

        /// <summary>A data model writing through to the preferences, as the pages' data models do.</summary>
        private class Model : DataModel
        {
            public Model(Preferences preferences)
            {
                UserPrefs = preferences;
            }

            protected Preferences UserPrefs { get; private set; }

            public string InstallPath
            {
                get { return UserPrefs.InstallLocation; }
                set { OnPropertyChanged(() => UserPrefs.InstallLocation, value, () => this.InstallPath); }
            }

            public int LSPort
            {
                get { return UserPrefs.LSPort; }
                set { OnPropertyChanged(() => UserPrefs.LSPort, value, () => this.LSPort); }
            }
        }

        /// <summary>A page that shows the model's path and checks it again whenever the model's path changes.</summary>
        private class Page : BaseViewModel
        {
            private bool _error;

            public Page(Model model)
            {
                Model = model;
                RegisterOnPropertyChangedHandler(() => Model.InstallPath, Check);
            }

            public Model Model { get; private set; }

            public int Checks { get; private set; }

            public string InstallPath
            {
                get { return Model.InstallPath; }
                set { OnPropertyChanged(() => Model.InstallPath, value, () => InstallPath); }
            }

            public bool Error
            {
                get { return _error; }
                set { OnPropertyChanged(ref _error, value, () => _error); }
            }

            private void Check()
            {
                Checks++;
                // Setting the same value again must not notify again, or this would never end.
                InstallPath = Model.InstallPath;
            }
        }

        private static List<string> Notices(BaseViewModel model)
        {
            var names = new List<string>();
            model.PropertyChanged += (sender, args) => names.Add(args.PropertyName);
            return names;
        }

        [Fact]
        public void FieldSetterNotifiesOnceUnderTheLambdasName()
        {
            var page = new Page(new Model(new Preferences()));
            var names = Notices(page);

            page.Error = true;
            page.Error = true;

            Assert.Equal(new[] { "_error" }, names);
        }

        [Fact]
        public void NestedSetterWritesThroughAndNotifiesEachLevel()
        {
            var preferences = new Preferences { InstallLocation = @"C:\Old" };
            var model = new Model(preferences);
            var page = new Page(model);
            var pageNotices = Notices(page);
            var modelNotices = Notices(model);

            page.InstallPath = @"D:\New";

            Assert.Equal(@"D:\New", preferences.InstallLocation);
            Assert.Equal(new[] { "InstallPath" }, modelNotices);
            Assert.Equal(new[] { "InstallPath" }, pageNotices);
            Assert.Equal(1, page.Checks);
        }

        [Fact]
        public void HandlerRunsOnlyForItsMember()
        {
            var model = new Model(new Preferences());
            var page = new Page(model);

            model.LSPort = 8082;
            Assert.Equal(0, page.Checks);

            model.InstallPath = @"E:\Server";
            Assert.Equal(1, page.Checks);
        }
    }
}
