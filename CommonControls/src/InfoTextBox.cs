using System.Windows.Controls;

namespace Obrotro.Console.CommonControls
{
    /// <summary>
    /// Text box for the information a page asks for (e.g. a path); styled in the base resource dictionary.
    /// </summary>
    public class InfoTextBox : TextBox
    {
    }
}
