using System.Windows.Threading;
using Obrotro.Console.Common;
using Obrotro.Console.CommonControls;
using Obrotro.Console.CommonControls.DialogHost;
using Obrotro.Console.CommonControls.Services;
using Obrotro.MetaInstaller.UI.Common.Utilities;
using Unity;
using Xunit;

namespace WizardFramework.Tests
{
    public class InitializationTests
    {
        /// <summary>
        /// The installer and the configuration tool call both initializers on their silent paths too: they must
        /// run where WPF cannot load (here, under Mono) and leave the dialog services resolvable.
        /// </summary>
        [Fact]
        public void InitializersRegisterTheServicesWithoutWpf()
        {
            var container = new UnityContainer();
            ICommonLog log = new NullLog();

            CommonInitialization.Initialize(container, "License Server Installer", "10.0", "LSI", log);
            CommonControlsInitialization.Initialize(container, Dispatcher.CurrentDispatcher, "License Server");

            Assert.Same(log, container.Resolve<ICommonLog>());
            Assert.NotNull(container.Resolve<IMessageDialog>());
            Assert.True(container.IsRegistered<IDialogHost>());
        }

        [Fact]
        public void ReplaceCharactersReplacesEachCharacterInTurn()
        {
            Assert.Equal("a b c", "a-b_c".ReplaceCharacters("-_", ' '));
        }
    }
}
