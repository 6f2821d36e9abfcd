/*
 * Backs the form that creates or edits one user: it exposes the user's fields for binding, holds
 * the typed password, and validates and saves through the user facade. The AccessLevel limit
 * starts at the logged-in user's level and becomes unbounded when that level equals the facade's
 * highest level. Assigning User resets the password requirement, so a user without an Id must
 * supply a password and its confirmation. Save runs its checks in a fixed order, then model
 * validation, then the facade save. It returns true on success and null when any step stops it.
 */
using Brinevex.Common.Helpers;
using Brinevex.Common.Logging;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using Brinevex.Pos.Facade;
using Brinevex.Pos.ViewModels;
using Brinevex.Pos.Common;
using System;
using System.Linq;
using Brinevex.Common.Text;
using System.Reflection;
using Brinevex.Modularity.Infrastructure;

namespace Brinevex.Pos.Users.ViewModels
{

    /// <summary>
    /// Provides binding members for User view
    /// </summary>
    public class UserViewModel : ValidatedViewModel
    {
        private static ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region Binding/validation properties

        /// <summary>
        /// Backing field for user
        /// </summary>
        private User _user;

        /// <summary>
        /// Backing field for password
        /// </summary>
        private string _password;

        /// <summary>
        /// Backing field for password confirmation
        /// </summary>
        private string _passwordConfirmation;

        #endregion

        /// <summary>
        /// Set on each User assignment: true when the edited user's level equals the highest
        /// assigned level; used by the missing-email check.
        /// </summary>
        private bool isUserWithMaxAccessLevel;
        /// <summary>
        /// Highest access level from the facade, filled in by the constructor; it stays 0 in design
        /// mode.
        /// </summary>
        private int maxAssignedAccessLevel;
        /// <summary>
        /// Starts at the logged-in user's level and is exposed through MaxAccessLevel as the upper
        /// limit for AccessLevel.
        /// </summary>
        private int _maxAccessLevel = Session.Get<User>().AccessLevel;

        public UserViewModel() : base()
        {
            if (!IsInDesignMode)
            {
                // The assignment inside the comparison both stores the facade maximum and compares
                // against it. Example: a logged-in level of 10 with a maximum of 10 lifts the
                // limit to int.MaxValue, while a level of 5 keeps the limit at 5.
                if (this.MaxAccessLevel == (maxAssignedAccessLevel = Singleton<UserFacade>.Instance.GetMaxAccessLevel()))
                {
                    _maxAccessLevel = int.MaxValue;
                }
            }
        }

        #region Binding/validation properties

        /// <summary>
        /// Gets or sets indicator whether password is to be modified
        /// </summary>
        public bool IsChangingPassword { get; set; }

        /// <summary>
        /// Gets or sets user
        /// </summary>
        public User User
        {
            get
            {
                // Reading with no user set creates an empty one through the setter, so flags and
                // required fields are set as for a new user.
                if (_user == null)
                    User = new User();
                   
                return _user;
            }
            set
            {
                _user = value;

                // Needs a non-null user, since its AccessLevel is read here.
                isUserWithMaxAccessLevel = maxAssignedAccessLevel == value.AccessLevel;

                // Set required fields when creating new object.
                SetPasswordRequiredFields();

                // An empty property name tells bindings that every property changed, so all fields
                // reread the new user.
                OnPropertyChanged(string.Empty);
            }
        }

        protected virtual void SetPasswordRequiredFields()
        {
            if (User.Id == null)
            {
                // The check keeps both names from being added again when another new user is
                // assigned.
                if (!RequiredFields.Contains(nameof(Password)))
                {
                    RequiredFields.Add(nameof(Password));
                    RequiredFields.Add(nameof(PasswordConfirmation));
                }
            }
            // Clear required fields when updating.
            else
            {
                RequiredFields.Remove(nameof(Password));
                RequiredFields.Remove(nameof(PasswordConfirmation));
            }
        }

        /// <summary>
        /// Gets whether this user is new
        /// </summary>
        public bool IsNewUser
        {
            get
            {
                // A user without an Id has not been saved yet.
                return (User.Id == null);
            }
        }

        /// <summary>
        /// Gets or sets first name
        /// </summary>
        [Required]
        public string FirstName
        {
            get
            {
                return User?.FirstName;
            }
            set
            {
                User.FirstName = value;

                OnPropertyChanged(nameof(FirstName));
            }
        }

        /// <summary>
        /// Gets or sets password
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                // The typed password is kept here and is copied onto User only by Save.
                _password = value;

                OnPropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// Gets or sets password confirmation
        /// </summary>
        public string PasswordConfirmation
        {
            get
            {
                return _passwordConfirmation;
            }
            set
            {
                _passwordConfirmation = value;

                OnPropertyChanged(nameof(PasswordConfirmation));
            }
        }

        /// <summary>
        /// Gets or sets access level
        /// </summary>
        public int AccessLevel
        {
            get
            {
                return User.AccessLevel;
            }
            set
            {
                User.AccessLevel = value;

                OnPropertyChanged(nameof(AccessLevel));
            }
        }

        /// <summary>
        /// Gets access level for the user
        /// </summary>
        public decimal MaxAccessLevel
        {
            get
            {
                // Returns the logged-in user's level, or int.MaxValue for the top-level user.
                return _maxAccessLevel;
            }
        }

        /// <summary>
        /// Gets whether user is editing currently logged in user
        /// </summary>
        public bool IsEditingSelf
        {
            get
            {
                // Compares the session user's Id with the edited user's Id; returns false before
                // any user is set.
                if (_user != null)
                {
                    return Session.Get<User>().Id.Equals(User?.Id);
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets email
        /// </summary>
        public string Email
        {
            get
            {
                return User?.Email;
            }
            set
            {
                // Only a changed value is stored, after passing through TrimToNull, and only then
                // is PropertyChanged raised.
                if (User.Email != value)
                {
                    User.Email = value.TrimToNull();

                    OnPropertyChanged(nameof(Email));
                }
            }
        }

        #endregion

        /// <summary>
        /// Performs validation and raises saving of user
        /// </summary>
        public virtual bool? Save()
        {
            // The first failed check shows a message and returns null without saving. Example:
            // password "a" with confirmation "b" stops here before any facade call.
            if (Password != PasswordConfirmation)
            {
                ShowNotification(TranslationService.GetTranslation("Users.User.Error.PasswordConfirmationMatch"), NotificationMessageType.Error);
                return null;
            }
            else if (IsChangingPassword == false)
            {
                // Skipped when only the password is changing: a disabled user who still has open
                // orders cannot be saved.
                if (!User.IsEnabled &&
                    // IsDisabled and Has open orders
                    Singleton<OrderFacade>.Instance.HasOpenOrders(User) == true)
                {
                    ShowDialog(TranslationService.GetTranslation("Users.User.Error.Disable.OpenOrders"),
                            TranslationService.GetTranslation("Users.User.Error.Disable.OpenOrders.Title"),
                            DialogType.Warning);
                    return null;
                }
                else
                {
                    if (!string.IsNullOrEmpty(User.Email))
                    {
                        User duplicateUser = Singleton<UserFacade>.Instance.GetUserByEmail(User.Email);

                        // The duplicate check applies to new and existing users; only the edited
                        // user itself may already hold the email.
                        if (duplicateUser != null && !duplicateUser.Id.Equals(User.Id))
                        {
                            ShowNotification(TranslationService.GetTranslation("Users.User.Error.DuplicateEmail"), NotificationMessageType.Error);
                            return null;
                        }
                    }
                    else
                    {

                        // With no email, saving oneself or a top-level user needs confirmation in
                        // the missing-email dialog; a false or null result cancels the save.
                        if (IsEditingSelfOrUserWithMaxAccessLevel())
                        {

                            bool? result = ShowDialog(BrinevexContainer.GetInstance<IEmailMissingWarningDialog>());

                            if (!result.GetValueOrDefault())
                                return null;
                        }
                    }
                }
            }

            // Model validation runs on every path that reaches here, including password-only
            // changes.
            var validationResult = ModelValidator.Validate(User);

            if (!validationResult.IsValid)
            {
                ShowNotification(validationResult.Message, NotificationMessageType.Error);
                return null;
            }
            else
            {
                try
                {
                    // The typed password goes onto the model only now; for an existing user with
                    // nothing typed, this is null or empty.
                    User.Password = Password;

                    Singleton<UserFacade>.Instance.Save(User);

                    OnUserSaved();
                }
                catch (InvalidPasswordException)
                {
                    // Both password fields are emptied so they must be typed again.
                    ShowNotification(TranslationService.GetTranslation("Users.User.Error.InvalidPassword"), NotificationMessageType.Error);

                    // Clear passwords.
                    Password = this.PasswordConfirmation = string.Empty;
                    return null;
                }
                catch (Exception e)
                {
                    logger.Error(e);

                    ShowNotification(e.Message, NotificationMessageType.Error);

                    return null;
                }

                return true;
            }
        }

        /// <summary>
        /// Checks if trying to save self or user with max access level
        /// </summary>
        /// <returns></returns>
        private bool IsEditingSelfOrUserWithMaxAccessLevel()
        {
            // True when editing oneself, when the user had the top level when assigned, or when
            // the current AccessLevel is at or above a fresh facade maximum. Example: with a
            // maximum of 10, raising a level-5 user to 10 in the form counts.
            return IsEditingSelf || isUserWithMaxAccessLevel || !(User.AccessLevel < Singleton<UserFacade>.Instance.GetMaxAccessLevel());
        }

        /// <summary>
        /// Hook for derived views; the base shows a success notification.
        /// </summary>
        protected virtual void OnUserSaved()
        {
            ShowNotification(TranslationService.GetTranslation("Users.User.Saved"), NotificationMessageType.Success);
        }
    }
}
