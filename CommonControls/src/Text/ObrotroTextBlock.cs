using System.Windows.Controls;

namespace Obrotro.Console.CommonControls.Text
{
    /// <summary>
    /// Text block of the console's pages; base of Obrotro.MetaInstaller.UI.Common's ObrotroTextBlock2.
    /// </summary>
    public class ObrotroTextBlock : TextBlock
    {
    }
}
