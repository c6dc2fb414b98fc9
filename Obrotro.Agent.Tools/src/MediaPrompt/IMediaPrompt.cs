/*
 * Configures a path prompt through settable texts, an initial path and a validation predicate.
 */
using System;

namespace Obrotro.Agent.Tools.MediaPrompt
{
    public interface IMediaPrompt
    {
        string Title { get; set; }
        string Description { get; set; }
        string SelectedPath { get; set; }
        string InvalidSelectionMessage { get; set; }
        /// <summary>
        /// The predicate receives a candidate path string and returns whether it counts as a valid
        /// selection.
        /// </summary>
        Func<string, bool> ValidatePathFunc { get; set; }
        MediaPromptResult Show();
    }
}
