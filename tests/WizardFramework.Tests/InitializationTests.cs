using System.Windows.Threading;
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
        /// The wizards and Licensing.UI.Common's Utilities resolve the dialog services that the installer and the
        /// configuration tool register at start, on their silent paths too, where WPF cannot load (here, under Mono).
        /// </summary>
        [Fact]
        public void InitializationRegistersTheDialogServicesWithoutWpf()
        {
            var container = new UnityContainer();

            CommonControlsInitialization.Initialize(container, Dispatcher.CurrentDispatcher, "License Server");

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
