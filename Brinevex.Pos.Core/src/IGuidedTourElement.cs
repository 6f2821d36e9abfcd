/*
 * Contract exposing a GuidedTourItem, Context and RunAfter strings, and whether the element has
 * been executed.
 */
using Brinevex.Wpf.Toolkit.Controls;

namespace Brinevex.Pos.Core
{
    public interface IGuidedTourElement
    {
        GuidedTourItem GuidedTourItem { get; }

        string Context { get; }
        string RunAfter { get; }

        bool IsExecuted { get; }
    }
}
