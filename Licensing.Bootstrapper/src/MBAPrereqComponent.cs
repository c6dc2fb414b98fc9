/*
 * Holds only an identifier and has no behaviour.
 */
namespace Licensing.Bootstrapper
{
    public class MBAPrereqComponent
    {
        public string ID { get; set; }
    }
}
