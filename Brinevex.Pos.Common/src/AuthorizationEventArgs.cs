/*
 * Event data for a user authorization check: the handler sets IsAuthorized, and User stays null
 * with the parameterless constructor.
 */
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Common
{
	public class AuthorizationEventArgs : EventArgs
	{
		public AuthorizationEventArgs()
		{
		}

		public AuthorizationEventArgs(User user)
		{
			User = user;
		}

		public User User { get; private set; }
		public bool IsAuthorized { get; set; }
	}
}
