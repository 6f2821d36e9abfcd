/*
 * Drives a password reset workflow across its pages. The user enters an email, then either
 * requests a reset email or skips straight ahead, enters the code from the email, and sets a new
 * password. Each command calls a handler that calls OnContinue on success and otherwise shows a
 * notification. User, Email and Code are shared across the steps: the email step looks up User,
 * the code step rebuilds a token from Email and User, and the password step saves User. Reset
 * emails are rate limited through two application properties that hold the last request time and a
 * request count.
 */
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using BCrypt.Net;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using System.Reflection;
using Brinevex.Common.Logging;
using Brinevex.Realm.Models;
using Brinevex.Realm;

namespace Brinevex.Pos.ViewModels
{
    public class ResetPasswordViewModel : WorkflowViewModel
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The reset password workflow's view model, shared by its pages.
        /// </summary>
        public static ResetPasswordViewModel Current => GetCurrent<ResetPasswordViewModel>();

        /// <summary>
        /// Application property keys: REQUEST_COUNT_KEY stores how many reset emails were sent, and
        /// LAST_REQUEST_TIME_KEY stores the UTC ticks of the last successful send.
        /// </summary>
        private const string REQUEST_COUNT_KEY = "Password.Reset.Request.Count";
        private const string LAST_REQUEST_TIME_KEY = "Password.Reset.Request.Time";

        private string _password;
        private string _passwordConfirmation;
        /// <summary>
        /// Number of reset emails allowed before the 24 hour wait applies.
        /// </summary>
        private const int MAX_ATTEMPTS = 3;
        private string _email;

        private IUserService UserService => BrinevexContainer.Resolve<IUserService>();
        private IApiService ApiService => BrinevexContainer.Resolve<IApiService>();
        private IApplicationService ApplicationService => BrinevexContainer.Resolve<IApplicationService>();
        public RelayCommand SendEmail { get; set; }
        public RelayCommand ValidateCode { get; set; }
        public RelayCommand SkipSendingEmail { get; set; }
        public RelayCommand SetPassword { get; set; }

        public ResetPasswordViewModel()
        {
            // In design mode the commands are left null.
            if (IsInDesignMode)
            {
                return;
            }

            SendEmail = new RelayCommand(x =>
            {
                OnSendEmail();

            }, x =>
            {
                return !IsBusy && !IsEmailEmpty;
            });

            ValidateCode = new RelayCommand(x =>
            {
                OnValidateCode();
            }, x =>
            {
                return !IsBusy && !string.IsNullOrEmpty(Code);
            });

            SkipSendingEmail = new RelayCommand(x =>
            {
                OnSkipEmail();
            }, x =>
            {
                return !IsBusy && !IsEmailEmpty;
            });

            // Unlike the other commands this one ignores IsBusy; it is enabled once both password
            // fields are non-empty and equal.
            SetPassword = new RelayCommand(x =>
            {
                OnSetPassword();
            }, x =>
            {
                return IsPasswordValid;
            });
        }

        /// <summary>
        /// The email must still belong to a user, and ValidateUserEmail sets User from it, but
        /// nothing is sent before the workflow moves on; a missing user shows the thrown message.
        /// </summary>
        private void OnSkipEmail()
        {
            try
            {
                // directly validate email
                ValidateUserEmail();

                OnContinue();
            }
            catch (Exception ex)
            {
                ShowNotification(ex.Message, Core.NotificationMessageType.Error);
            }
        }

        private void OnSendEmail()
        {
            // IsBusy disables the send, skip and code commands until the completed handler clears
            // it.
            IsBusy = true;

            using (var worker = new BackgroundWorker())
            {
                // The limit check, lookup, API call and property writes run on a worker thread;
                // exceptions are caught and passed as the result so the completed handler can tell
                // a failure from a response.
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        logger.Debug("Reading last request time.");

                        var requestCount = 0;

                        // if last request is over 24 hours counter should reset to zero!
                        var lastRequestCountProperty = ApplicationService.GetProperty(LAST_REQUEST_TIME_KEY);

                        // lastRequestCountProperty holds the LAST_REQUEST_TIME_KEY value and
                        // lastRequestTime the REQUEST_COUNT_KEY value; the count is read only when
                        // a time is stored, so without a stored time requestCount stays 0.
                        if (lastRequestCountProperty != null)
                        {
                            logger.Debug("Last request time found. Check for daily limit.");

                            var lastRequestTime = ApplicationService.GetProperty(REQUEST_COUNT_KEY);

                            if (lastRequestTime != null)
                            {
                                logger.Debug($"Daily limit record found. Current value: {lastRequestTime.Value}");

                                // A failed parse leaves 0, as TryParse does; a time that fails to
                                // parse becomes tick 0, which lies far in the past.
                                int.TryParse(lastRequestTime.Value, out requestCount);

                                var lastRequestCount = 0L;

                                long.TryParse(lastRequestCountProperty.Value, out lastRequestCount);

                                // For example, a count of 3 with the last send 30 hours ago resets
                                // to 0, and a success then stores 1. A count of 3 sent 20 hours
                                // ago throws the limit error. A count of 2 from two days ago is
                                // kept, so a success stores 3, because the reset also needs the
                                // count to have reached MAX_ATTEMPTS.
                                var lastRequestTimestamp = new DateTime(lastRequestCount, DateTimeKind.Utc);

                                // last request is over 24 hours
                                if (lastRequestTimestamp.AddDays(1) < DateTime.UtcNow && requestCount >= MAX_ATTEMPTS)
                                {
                                    // start from start
                                    requestCount = 0;
                                }
                                else if (lastRequestTimestamp.AddDays(1) > DateTime.UtcNow && requestCount >= MAX_ATTEMPTS)
                                {
                                    // wait for valid validation...
                                    throw new Exception(TranslationService.GetTranslation("Login.Reset.Error.LimitReached"));
                                }
                            }
                        }

                        // The address must belong to a user, which also sets User for the later
                        // steps, and it must then pass the email format check.
                        ValidateUserEmail();

                        if(!Brinevex.Common.Helpers.StringHelper.IsValidEmail(Email))
                        {
                            throw new Exception(TranslationService.GetTranslation("Login.Reset.Error.InvalidEmailAddress"));
                        }

                        logger.Debug($"Sending reset password request. User id: {User?.Id}");

                        var result = ApiService.SendResetPasswordRequest(User);

                        // Time and count are stored only when the API reports success, so failed
                        // sends do not use up attempts.
                        if (result != null && result.Success)
                        {
                            ApplicationService.AddProperty(new ApplicationProperty(LAST_REQUEST_TIME_KEY, DateTime.UtcNow.Ticks.ToString()));
                            ApplicationService.AddProperty(new ApplicationProperty(REQUEST_COUNT_KEY, (requestCount + 1).ToString()));
                        }

                        logger.Debug($"Send password request completed. Email sent: {result}.");

                        e.Result = result;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);

                        e.Result = ex;
                    }
                };

                // BackgroundWorker raises this on the starting thread when that thread has a
                // synchronization context, such as a UI thread, so IsBusy and notifications are
                // set there.
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    IsBusy = false;

                    // A null result gives the general error, and an exception shows its message. A
                    // response continues the workflow only when Success is true and otherwise
                    // shows its message.
                    if (e.Result != null)
                    {
                        if (e.Result is Exception)
                        {
                            ShowNotification((e.Result as Exception).Message, Core.NotificationMessageType.Error);
                        }
                        else if (e.Result is ResponseMessage)
                        {
                            if ((e.Result as ResponseMessage).Success)
                            {
                                OnContinue();
                            }
                            else
                            {
                                ShowNotification((e.Result as ResponseMessage).Message, Core.NotificationMessageType.Error);
                            }
                        }
                    }
                    else
                    {
                        logger.Warning("Response message was null. Unable to determine send message status.");

                        ShowNotification(TranslationService.GetTranslation("Login.Reset.Error.GeneralError"), Core.NotificationMessageType.Error);
                    }
                };

                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Stores the user found for Email in User and throws the translated no-such-user message,
        /// formatted with the email, when there is none; the callers catch it and show it.
        /// </summary>
        private void ValidateUserEmail()
        {
            logger.Debug("Validating user email. Searching a user with specified email address.");

            User = UserService.GetUserByEmail(Email);

            if (User == null)
            {
                throw new Exception(string.Format(TranslationService.GetTranslation("Login.Reset.Error.NoSuchUser"), Email));
            }
        }

        private void OnValidateCode()
        {
            // User is still null if neither the send nor the skip step ran; the lookup is
            // repeated, and a null User gives a null UserId in the token.
            if (User == null)
            {
                User = UserService.GetUserByEmail(Email);
            }

            try
            {
                // The code is Base64 of UTF-8 text holding a hash, a plus sign and an expiry in
                // ticks counted from the Unix epoch. Splitting at the last plus keeps earlier plus
                // signs in the hash part. Bad Base64, a non-numeric suffix or a missing plus
                // throws, and the catch reports an invalid code.
                var input = Encoding.UTF8.GetString(Convert.FromBase64String(Code));

                var last = input.LastIndexOf('+');

                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                var ticks = new DateTime(long.Parse(input.Substring(last + 1)));

                // Adding the epoch's ticks turns the count since 1970 into an absolute UTC time;
                // for example, a suffix of 0 gives 1970-01-01, which counts as expired.
                var validUntil = ticks.Add(TimeSpan.FromTicks(epoch.Ticks));

                if (validUntil < DateTime.UtcNow)
                {
                    ShowNotification(TranslationService.GetTranslation("Login.Reset.Error.Expired"), Core.NotificationMessageType.Error);

                    return;
                }

                var hash = input.Substring(0, last);

                // The expected token is rebuilt from this application's id, the email and the user
                // id, and BCrypt checks it against the hash. A code therefore passes only for the
                // same application, email and user.
                var password = new ResetPasswordRequest() { ApplicationId = ApplicationService.GetApplicationId(), Email = Email, UserId = User?.Id }.GetToken();

                if (BCrypt.Net.BCrypt.Verify(password, hash))
                {
                    OnContinue();
                }
                else
                {
                    ShowNotification(TranslationService.GetTranslation("Login.Reset.Error.InvalidCode"), Core.NotificationMessageType.Error);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                ShowNotification(TranslationService.GetTranslation("Login.Reset.Error.InvalidCode"), Core.NotificationMessageType.Error);
            }
        }

        /// <summary>
        /// Assigns the new password to User, then asks Authenticate for an empty name and that
        /// password. A returned user with a different id means the password is refused as in use;
        /// otherwise User is saved and the workflow continues.
        /// </summary>
        private void OnSetPassword()
        {
            try
            {
                User.Password = Password;

                var user = Singleton<UserFacade>.Instance.Authenticate(string.Empty, Password);

                if (user != null)
                {
                    if (user.Id != User.Id)
                    {
                        ShowNotification(TranslationService.GetTranslation("Login.Reset.Password.InUse"), Core.NotificationMessageType.Error);

                        return;
                    }
                }

                Singleton<UserFacade>.Instance.Save(User);

                ShowNotification(TranslationService.GetTranslation("Login.Reset.Password.Success"), Core.NotificationMessageType.Success);

                OnContinue();
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                ShowNotification(ex.Message, Core.NotificationMessageType.Error);
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                _email = value;

                OnPropertyChanged(nameof(Email));
                // Also signals IsEmailEmpty, which the send and skip commands test.
                OnPropertyChanged(nameof(IsEmailEmpty));
            }
        }

        public bool IsEmailEmpty => string.IsNullOrWhiteSpace(Email);

        public string Code { get; set; }
        public User User { get; set; }
        public string Password
        {
            get => _password;
            set
            {
                _password = value;

                OnPropertyChanged(nameof(Password));
                // Both password setters also signal IsPasswordValid, which enables SetPassword.
                OnPropertyChanged(nameof(IsPasswordValid));
            }
        }

        public string PasswordConfirmation
        {
            get => _passwordConfirmation;
            set
            {
                _passwordConfirmation = value;

                OnPropertyChanged(nameof(PasswordConfirmation));
                OnPropertyChanged(nameof(IsPasswordValid));
            }
        }

        public bool IsPasswordValid => !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(PasswordConfirmation) && Password == PasswordConfirmation;
    }
}
