using System.Windows.Documents;

namespace Obrotro.Console.CommonControls.Text
{
    /// <summary>
    /// Hyperlink of the console's pages; styled in the base resource dictionary.
    /// </summary>
    public class ObrotroHyperlink : Hyperlink
    {
    }
}
