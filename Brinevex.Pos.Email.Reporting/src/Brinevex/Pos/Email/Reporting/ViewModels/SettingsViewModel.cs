/*
 * Edits the email-report settings on the object returned by Clone on the shared
 * Configuration<Config>.Instance, so edits stay in this view model until Save persists that object
 * and reloads the shared instance. The constructor turns the saved report file names into
 * ReportItem rows by matching them against Reports, which puts an entry carrying only a Name in
 * front of the ReportDefaults list. When the constructor or a removal leaves no rows, a row for
 * that first entry is appended. Business hours are shown as separate hour and minute values, and
 * each setter rebuilds the stored DateTime. The test command saves first and then sends the daily
 * email on a BackgroundWorker, with IsTestInProgress set for as long as that runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Common.Text;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Core;
using Brinevex.Common.Logging;
using Brinevex.Pos.Common;

namespace Brinevex.Pos.Email.Reporting.ViewModels
{
    public class SettingsViewModel : Brinevex.Pos.ViewModels.ViewModelBase
    {
        #region Public methods

        /// <summary>
        /// Rows with a null Path are dropped and Distinct removes repeats, so the paths [A, null,
        /// A, B] are stored as [A, B]. config and Config are the same object, and the reload
        /// afterwards lets readers of the shared instance see what was saved.
        /// </summary>
        public void Save()
        {
            var config = Config;

            var reports = SelectedReports.Where(r => r.Path != null).Select(r => r.Path).Distinct().ToList();

            config.Reports = reports;

            Config.Save();

            Configuration<Config>.Instance.Reload();
        }

        #endregion

        #region ReportItem

        /// <summary>
        /// One row of the report selection; each row gets its own Guid, so two rows that point at
        /// the same file stay distinct.
        /// </summary>
        public class ReportItem
        {
            public Guid Uid => this._uid;
            readonly Guid _uid;

            public string Path { get; set; }

            public ReportItem(Report report)
            {
                this._uid = Guid.NewGuid();

                Path = report.FileName;
            }
        }

        #endregion

        #region Private fields

        static readonly ILogger _logger = LoggerFactory.GetLogger<SettingsViewModel>();

        #endregion

        #region Properties

        /// <summary>
        /// Assigned in the constructor from Clone of the shared configuration; the business-hour
        /// and Interval setters write here.
        /// </summary>
        public Config Config { get; set; }

        public bool IsConfigured { get; private set; }

        /// <summary>
        /// Writes straight into Config and raises change notification; nothing is persisted until
        /// Save.
        /// </summary>
        public int Interval
        {
            get
            {
                return Config.Interval;
            }
            set
            {
                Config.Interval = value;

                OnPropertyChanged(i.a(13270));
            }
        }

		List<Report> _reports;
		/// <summary>
		/// Built on first read; ReportDefaults.Defaults returns a new list on each read, so the
		/// Insert does not change later Defaults results. Index 0 is the inserted entry, which new
		/// rows use.
		/// </summary>
		public List<Report> Reports
		{
			get
			{
				if (_reports == null)
				{
					_reports = ReportDefaults.Defaults;
					_reports.Insert(0, new Report { Name = i.a(13277) });
				}

				return _reports;
			}
		}

        public ObservableCollection<ReportItem> SelectedReports { get; set; }

        static List<int> _hours;
        /// <summary>
        /// A static cache filled once with 0 to 23 and shared by every instance.
        /// </summary>
        public List<int> Hours => _hours ?? (_hours = new List<int>(GetHours()));

        IEnumerable<int> GetHours()
        {
            for(var i = 0; i < 24; i++)
            {
                yield return i;
            }
        }

        static List<int> _minutes;
        /// <summary>
        /// A static cache filled once with 0 to 59.
        /// </summary>
        public List<int> Minutes => _minutes ?? (_minutes = new List<int>(GetMinutes()));

        IEnumerable<int> GetMinutes()
        {
            for (var i = 0; i < 60; i++)
            {
                yield return i;
            }
        }

        /// <summary>
        /// Keeps the minute and zeroes the seconds on day one of year one, so only the time of day
        /// counts: a start of 09:30 set to hour 8 becomes 08:30. An hour outside 0 to 23 makes the
        /// DateTime constructor throw ArgumentOutOfRangeException.
        /// </summary>
        public int BusinessHoursStartHour
        {
            get
            {
                return Config.BusinessHoursStart.Hour;
            }

            set
            {
                Config.BusinessHoursStart = new DateTime(1, 1, 1, value, Config.BusinessHoursStart.Minute, 0);
            }
        }

        /// <summary>
        /// Keeps the hour; a minute outside 0 to 59 throws in the same way.
        /// </summary>
        public int BusinessHoursStartMinute
        {
            get
            {
                return Config.BusinessHoursStart.Minute;
            }
            set
            {
                Config.BusinessHoursStart = new DateTime(1, 1, 1, Config.BusinessHoursStart.Hour, value, 0);
            }
        }

        /// <summary>
        /// Same rebuild as the start hour, applied to BusinessHoursEnd.
        /// </summary>
        public int BusinessHoursEndHour
        {
            get
            {
                return Config.BusinessHoursEnd.Hour;
            }

            set
            {
                Config.BusinessHoursEnd = new DateTime(1, 1, 1, value, Config.BusinessHoursEnd.Minute, 0);
            }
        }

        public int BusinessHoursEndMinute
        {
            get
            {
                return Config.BusinessHoursEnd.Minute;
            }
            set
            {
                Config.BusinessHoursEnd = new DateTime(1, 1, 1, Config.BusinessHoursEnd.Hour, value, 0);
            }
        }

        bool _isTestInProgress;
        /// <summary>
        /// True from the start of a background test send until its completion handler runs, whether
        /// or not the send failed.
        /// </summary>
        public bool IsTestInProgress
		{
			get
			{
				return _isTestInProgress;
			}
			set
			{
				_isTestInProgress = value;

				OnPropertyChanged(i.a(13222));
			}
		}

		public RelayCommand Test { get; set; }

		public RelayCommand AddReport { get; set; }

		public RelayCommand RemoveReport { get; set; }

		#endregion

		#region Ctor

		/// <summary>
		/// In design mode nothing is set up, and Config, the commands and SelectedReports stay
		/// null. Stored names are matched with case-sensitive string Equals, names with no match
		/// are dropped, and rows follow the order of Config.Reports.
		/// </summary>
		public SettingsViewModel()
		{
			if (!IsInDesignMode)
			{
				Config = Configuration<Config>.Instance.Clone() as Config;

				IsConfigured = BrinevexContainer.Resolve<IEmailService>().IsConfigured;

				Test = new RelayCommand(HandlePreviewCommand);
				Test = new RelayCommand(HandleSendCommand);
				AddReport = new RelayCommand(HandleAddReportCommand);
				RemoveReport = new RelayCommand(HandleRemoveReportCommand);

				SelectedReports = new ObservableCollection<ReportItem>();

				Config.Reports.ForEach(r =>
				{
					var report = Reports.Where(re => re.FileName != null).FirstOrDefault(re => re.FileName.Equals(r));

					if(report != null)
					{
						SelectedReports.Add(new ReportItem(report));
					}
				});

				if (SelectedReports.Count == 0)
				{
					AddReportItemToEnd();
				}
			}
		}

        /// <summary>
        /// The new row points at Reports[0], the entry carrying only a Name.
        /// </summary>
        void AddReportItemToEnd()
        {
            SelectedReports.Add(new ReportItem(Reports[0]));
        }

        /// <summary>
        /// When the last row is removed a fresh row is appended, so the list never ends up empty
        /// this way.
        /// </summary>
        void RemoveReportItem(ReportItem item)
        {
            SelectedReports.Remove(item);

            if (SelectedReports.Count == 0)
            {
                AddReportItemToEnd();
            }
        }

        #endregion

        #region Private methods

        private void HandlePreviewCommand(object obj)
		{
			SendTestEmail();
        }

		private void HandleSendCommand(object obj)
		{
			SendTestEmail();
        }

		void HandleAddReportCommand(object obj)
		{
            AddReportItemToEnd();
        }

		void HandleRemoveReportCommand(object obj)
		{
            // The command parameter must be a ReportItem; any other object throws
            // InvalidCastException.
            RemoveReportItem((ReportItem)obj);
        }

        /// <summary>
        /// When the tester cannot send, an error is shown and the tester is disposed at once.
        /// Otherwise Save and SendDailyEmail both run on the worker thread, so the test uses the
        /// settings as they are on screen.
        /// </summary>
        private void SendTestEmail()
		{
			var tester = new TestMailSender();
			{
				if (!tester.CanSend)
				{
					ShowNotification(TranslationService.GetTranslation(i.a(13295)), NotificationMessageType.Error);

					tester.Dispose();

					return;
				}

				IsTestInProgress = true;

				var backgroundWorker = new BackgroundWorker();
				{
					backgroundWorker.DoWork += (sender, e) =>
					{
						Save();

						tester.SendDailyEmail();
					};

					backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
					{
						// e.Error holds an exception thrown by Save or by SendDailyEmail; it is
						// logged and its message is inserted into the translated text.
						if (e.Error != null)
						{
							_logger.Error(e.Error);

							ShowNotification(string.Format(TranslationService.GetTranslation(i.a(13237)), e.Error.Message), NotificationMessageType.Error);
						}

						IsTestInProgress = false;

						backgroundWorker.Dispose();
						tester.Dispose();
					};

					// The completion handler disposes the worker and tester once the work has
					// finished.
					backgroundWorker.RunWorkerAsync();
				}
			}
		}

		#endregion
	}
}
