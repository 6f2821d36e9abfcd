using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// View model of the signed-in user's profile; an empty password keeps the current one.
    /// </summary>
    public class UserProfileViewModel : ViewModelBase
    {
        public User User { get; } = (User)Session.Get<User>()?.Clone();

        public string Password { get; set; }

        public string PasswordConfirmation { get; set; }

        /// <summary>
        /// Saves the profile when both passwords match and no other user signs in with the new
        /// one, as passwords identify users at sign-in.
        /// </summary>
        public void SaveProfile()
        {
            if (Password != PasswordConfirmation)
            {
                ShowNotification(TranslationService.GetTranslation("Profile.Password.Mismatch"), NotificationMessageType.Error);
                return;
            }

            if (!string.IsNullOrEmpty(Password))
            {
                var user = Singleton<UserFacade>.Instance.Authenticate(string.Empty, Password);

                if (user != null && !user.Id.Equals(User.Id))
                {
                    ShowNotification(TranslationService.GetTranslation("Login.Reset.Password.InUse"), NotificationMessageType.Error);
                    return;
                }

                User.Password = Password;
            }

            Singleton<UserFacade>.Instance.Save(User);
            Session.Set(User);

            ShowNotification(TranslationService.GetTranslation("Profile.Saved"), NotificationMessageType.Success);
        }
    }
}
