/*
 * Holds the data for a user feedback form and sends it to the API service on a background thread.
 * The Feedback property creates a UserFeedback on first read outside design mode, with a maximum
 * rating of 5 and the account email filled in; Email and Message read and write through that
 * object. Send checks the email, sets IsBusy, and then the worker adds the device and license IDs
 * and submits the feedback. The completion handler clears IsBusy, then either shows a confirmation
 * and runs the current workflow task or shows a general error.
 */
using Brinevex.Common.Helpers;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using LicenseManager = Brinevex.Realm.Client.LicenseManager;

namespace Brinevex.Pos.Feedback.ViewModels
{
    public class FeedbackViewModel : ValidatedViewModel
    {
        /// <summary>
        /// Null until the Feedback getter first runs outside design mode.
        /// </summary>
        private UserFeedback _feedback;

        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FeedbackViewModel() : base()
        {
        }

        [Required]
        public string Email
        {
            get
            {
                return this.Feedback.Email;
            }
            set
            {
                _feedback.Email = value;
            }
        }

        [Required]
        public string Message
        {
            get
            {
                return this.Feedback?.Message;
            }
            set
            {
                // Notification is raised only when the text actually changes, so assigning the
                // same value is silent.
                if (this.Feedback.Message != value)
                {
                    this.Feedback.Message = value;
                    this.OnPropertyChanged(nameof(FeedbackViewModel.Message));
                }
            }
        }

        public UserFeedback Feedback
        {
            get
            {
                // In design mode no object is created and the getter returns null.
                if (_feedback == null && IsInDesignMode == false)
                {
                    // Ratings for this form run up to 5.
                    _feedback = new UserFeedback { MaxRating = 5 };

                    _feedback.Email = BrinevexContainer.Resolve<IApplicationService>().GetAccountEmail();
                }

                return _feedback;
            }
            set
            {
                _feedback = value;
            }
        }

        internal void Send()
        {
            // An invalid address returns before IsBusy is set, so nothing is sent and the page
            // stays usable.
            if (StringHelper.IsValidEmail(this.Email) == false)
            {
                ShowNotification(TranslationService.GetTranslation("Feedback.Error.InvalidEmail"), NotificationMessageType.Error);
                return;
            }

            // While this is true, the view's CanSave keeps Save disabled until the completion
            // handler resets it.
            IsBusy = true;

            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += (sender, e) =>
                {
                    // DoWork runs on a thread-pool thread, so the device ID is read just before
                    // the send.
                    this.Feedback.DeviceId = BrinevexContainer.Resolve<IApplicationService>().GetApplicationId();

                    if (LicenseManager.LicenseExists)
                    {
                        // A failure to read the license is only logged, and the feedback is still
                        // sent without a license ID.
                        try
                        {
                            // Attach current license ID
                            this.Feedback.LicenseId = LicenseManager.License?.Data?.Id;
                        }
                        catch (Exception ex)
                        {
                            logger.Error("Error reading license from file for feedback.", ex);
                        }
                    }

                    try
                    {
                        BrinevexContainer.Resolve<IApiService>().SendFeedback(this.Feedback);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);

                        // A stored exception marks the send as failed for the completion handler;
                        // a successful send leaves Result null.
                        e.Result = ex;
                    }
                };

                worker.RunWorkerCompleted += (sender, e) =>
                {
                    // BackgroundWorker raises this on the synchronization context that started it,
                    // so UI calls here run on the UI thread.
                    IsBusy = false;

                    if (e.Result == null)
                    {
                        ShowDialog(TranslationService.GetTranslation("Feedback.Confirmation.Message"), TranslationService.GetTranslation("Feedback.Confirmation.Title"));

                        // After the user confirms, the workflow moves on to its current task.
                        BrinevexContainer.Resolve<WorkflowExecutor>().ExecuteCurrentTask();
                    }
                    else
                    {
                        ShowNotification(TranslationService.GetTranslation("Feedback.Error.General"), NotificationMessageType.Error);
                    }
                };

                worker.RunWorkerAsync();
            }
        }
    }
}
