using System.Windows;

namespace Obrotro.Console.CommonControls.Services
{
    /// <summary>
    /// Modal Yes/No question showing any content; No and Escape answer no.
    /// </summary>
    public partial class QuestionDialog : Window
    {
        public QuestionDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Asks the question over the owner (centred on the screen without one); true when answered Yes.
        /// </summary>
        public static bool Show(Window owner, string title, object content)
        {
            var dialog = new QuestionDialog { Title = title, Owner = owner };
            dialog.Message.Content = content;
            if (owner == null)
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            return dialog.ShowDialog() == true;
        }

        private void YesClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
