/*
 * Extends ISyncInvoker with a Reset operation and a free-form object Tag.
 */
namespace Obrotro.Agent.Tools.PresentationModel
{
    public interface ICommonDialog : ISyncInvoker
    {
        void Reset();
        object Tag { get; set; }
    }
}
