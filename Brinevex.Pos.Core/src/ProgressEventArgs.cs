using System;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Raised as a long fiscal printer operation advances.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
    }
}
