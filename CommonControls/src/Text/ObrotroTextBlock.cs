using System.Windows.Controls;

namespace Obrotro.Console.CommonControls.Text
{
    /// <summary>
    /// Text block of the console's pages; styled in the base resource dictionary.
    /// </summary>
    public class ObrotroTextBlock : TextBlock
    {
    }
}
