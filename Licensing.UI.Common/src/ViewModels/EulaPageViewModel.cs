/*
 * Shows the licence agreement page of the wizard. The constructor builds the agreement file path
 * from the running assembly's folder and the selected language, sets the page titles, and starts
 * with the agreement unaccepted, Next disabled and Back hidden. A PropertyChanged handler on the
 * page itself copies Accept into NextButtonEnabled, so accepting the agreement is what unlocks
 * forward navigation. PrintCommand opens the agreement file through the shell.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Windows;
using Obrotro.MetaInstaller.UI.Common.Commands;
using Obrotro.MetaInstaller.WizardFramework;
using Licensing.Common;
using Licensing.UI.Common.DataModels;
using Licensing.UI.Common.Resources;
using Licensing.UI.Common.Utilities;

namespace Licensing.UI.Common.ViewModels
{
    public class EulaPageViewModel : BasePageViewModel
    {
        private bool _accept;

        public EulaPageViewModel(MainWindowViewModel mainWindowViewModel, BaseDataModel dataModel)
            : base(mainWindowViewModel, dataModel)
        {
            // Runs first so EulaFileName is already set when PrintCommand is created below.
            EulaFileLocation();
            this.PageTitle = UIPageStrings.EulaPage_PageTitle;
            this.NavigationTitle = UIPageStrings.EulaPage_NavigationTitle;

            // NextButtonEnabled is also set explicitly below, rather than relying on the Accept
            // assignment to reach this handler.
            PropertyChanged += EulaPageViewModelPropertyChanged;
            PrintCommand = new SimpleParameterCommand(PrintEula, CanPrintEula);

            Accept = false;
            NextButtonEnabled = false;
            BackVisible = false;
        }

        private void EulaPageViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Accept")
            {
                NextButtonEnabled = Accept; //if eula has been accepted, enable next button
            }
        }

        public string EulaFileName { get; set; }


        /// <summary>
        /// Used for printing the current version of EULA
        /// </summary>
        public SimpleParameterCommand PrintCommand { get; set; }

        public bool Accept
        {
            get
            {
                return _accept;
            }

            set
            {
                OnPropertyChanged(ref _accept, value, () => Accept);
            }
        }

        #region PrintCommand

        private bool CanPrintEula(object o)
        {
            // Printing is always allowed; PrintEula itself does nothing when the file is missing.
            return true;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider")]
        public void PrintEula(object o)
        {
            // If the language folder has no eula.rtf, nothing happens and no error is shown.
            if (File.Exists(EulaFileName))
            {
                var myProcess = new Process();
                // With shell execute, the file is opened by the program the system associates with
                // .rtf; it is not sent to a printer directly.
                myProcess.StartInfo.UseShellExecute = true;
                myProcess.StartInfo.RedirectStandardOutput = false;
                myProcess.StartInfo.FileName = EulaFileName;
                try
                {
                    myProcess.Start();
                }
                catch (Exception ex)
                {
                    // A failed launch, for example when no program is associated with .rtf, is
                    // only traced, and the page keeps working.
                    Trace.WriteLine(ex.ToString());
                    Trace.WriteLine(ex.StackTrace);
                }
                finally
                {
                    // Disposing releases only this Process object; a program that has already
                    // started keeps running.
                    myProcess.Dispose();
                }
            }
        }

        #endregion

        #region Overriden Methods
        public override Result PageActivate(WizardOperation action)
        {
            return base.PageActivate(action);
        }

        #endregion

        #region Private Methods


        private void EulaFileLocation()
        {
            var exeDirectoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            //include the language folder name
            Log.TraceInfo("Executing Directory location {0}", exeDirectoryName);
            // For an assembly in C:\App and a LanguageName of en, the path below becomes
            // C:\App\en\eula.rtf.
            var cultureDirectoryName = Path.Combine(exeDirectoryName, LanguageSelector.LanguageName);

            EulaFileName = Path.Combine(cultureDirectoryName, @"eula.rtf");
        }
        #endregion
    }
}
