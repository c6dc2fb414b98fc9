/*
 * Code-behind for the wizard's main window. It closes itself when its MainWindowViewModel raises
 * Closing, lets the user drag it with the left mouse button, and brings itself to the front once
 * loaded. The Closing subscription follows the DataContext, so it moves to each new view model the
 * window is given.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obrotro.Console.CommonControls;
using Obrotro.MetaInstaller.WizardFramework.Properties;

namespace Obrotro.MetaInstaller.WizardFramework
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {   
        public void FocusOnBack()
        {
            ObrotroFocusManager.Focus(Back);
        }
        
        public MainWindow()            
        {
            this.InitializeComponent();
            this.DataContextChanged += DataContextChangedHandler;

            // This line ensures that the resource strings are tied to the current culture, or whichever
            // culture is set by a test harness.
            Properties.Resources.Culture = CultureInfo.CurrentCulture;

            this.MouseLeftButtonDown += (object sender, MouseButtonEventArgs args) => DragMove();

            this.Loaded += BringToTop;
        }

        private void DataContextChangedHandler(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue != null)
            {
                MainWindowViewModel model = args.OldValue as MainWindowViewModel;
                if (model != null)
                {
                    // Unhooking the old view model stops it from closing this window after it has
                    // been replaced.
                    model.Closing -= ViewModelClosing;
                }
            }

            if (args.NewValue != null)
            {
                MainWindowViewModel model = args.NewValue as MainWindowViewModel;
                // A DataContext that is not a MainWindowViewModel is ignored, and the window then
                // has no Closing handler.
                if (model != null)
                {
                    model.Closing += ViewModelClosing;
                }
            }
        }

        private void ViewModelClosing(object sender, EventArgs eventArgs)
        {
            Close();
        }

        private void BringToTop(object sender, RoutedEventArgs e)
        {
            Window window = sender as Window;
            if (window != null)
            {
                // A minimized window is restored first so that activating it makes it visible.
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }
                // Setting Topmost to true and then false raises the window above the others once
                // without keeping it always on top.
                window.Topmost = true;
                window.Activate();
                window.Focus();
                window.Topmost = false;
            }
        }
    }
}
