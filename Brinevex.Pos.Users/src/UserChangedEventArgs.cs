using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Users
{
    /// <summary>
    /// Raised by a user editor when it closes, either after a save or on cancel.
    /// </summary>
    public class UserChangedEventArgs : EventArgs
    {
        public EditMode EditMode { get; set; }
        public bool IsCanceled { get; set; }
        public User User { get; set; }
    }
}
