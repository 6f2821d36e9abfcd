using System;

namespace Brinevex.Pos.Common
{
	public class AuthorizationPayload
	{
		/// <summary>
		/// Flags, so Dialog | ToastMessage requests both notifications; None shows neither.
		/// </summary>
		[Flags]
		public enum ErrorNotification
		{
			None = 0,
			/// <summary>
			/// Dialog window should be shown in case of unauthorized action
			/// </summary>
			Dialog = 1,
			/// <summary>
			/// Toast message should be shown in case of unauthorized action
			/// </summary>
			ToastMessage = 2
		};

		/// <summary>
		/// By default an authorization returns to the previous task on both success and failure,
		/// and shows a dialog.
		/// </summary>
		public bool ReturnToPreviousTaskOnSuccess { get; set; } = true;
		public bool ReturnToPreviousTaskOnFailure { get; set; } = true;
		public ErrorNotification Notification { get; set; } = ErrorNotification.Dialog;
		public bool IsAuthorizationAllowed { get; set; } = true;

		public AuthorizationPayload(string securityKey)
		{
			SecurityKey = securityKey;
		}

		/// <summary>
		/// Each overload sets one more option and chains to the shorter one, so the defaults stay
		/// for the rest.
		/// </summary>
		public AuthorizationPayload(string securityKey, bool returnToPreviousTaskOnSuccess) : this(securityKey)
		{
			ReturnToPreviousTaskOnSuccess = returnToPreviousTaskOnSuccess;
		}

		public AuthorizationPayload(string securityKey, bool returnToPreviousTaskOnSuccess, bool returnToPreviousTaskOnFailure) : this(securityKey, returnToPreviousTaskOnSuccess)
		{
			ReturnToPreviousTaskOnFailure = returnToPreviousTaskOnFailure;
		}

		public string SecurityKey { get; set; }
		public string UnauthorizedMessage { get; set; }
		public string Title { get; set; }
	}
}
