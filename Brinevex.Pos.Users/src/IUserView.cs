/*
 * Contract for a view that exposes a settable user and edit mode and raises UserChanged.
 */
using Brinevex.Pos.Core.Models;
using System;
using Brinevex.Pos.Core;
namespace Brinevex.Pos.Users
{
    public interface IUserView
    {
        event EventHandler<UserChangedEventArgs> UserChanged;

        User User
        {
            get;
            set;
        }

        EditMode EditMode
        {
            get;
            set;
        }
    }
}
