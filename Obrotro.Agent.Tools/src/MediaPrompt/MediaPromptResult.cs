/*
 * Outcomes of a media prompt; NotSpecified, the first member, is the enum's default value.
 */
namespace Obrotro.Agent.Tools.MediaPrompt
{
    public enum MediaPromptResult
    {
        NotSpecified,
        OK,
        InvalidSelection,
        Cancelled
    }
}
