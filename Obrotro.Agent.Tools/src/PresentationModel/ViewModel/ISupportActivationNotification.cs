/*
 * Lets an implementer receive activation and deactivation calls, each given the sending object.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obrotro.Agent.Tools.PresentationModel.ViewModel
{
    public interface ISupportActivationNotification
    {
        void Activated(object sender);
        void Deactivated(object sender);
    }
}
