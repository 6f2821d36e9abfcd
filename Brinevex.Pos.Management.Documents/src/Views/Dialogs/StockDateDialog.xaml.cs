/*
 * Lets the user pick a past or present moment as a calendar date plus separate hour and minute
 * values, starting from the current time or a given date. The dialog is its own data context, and
 * only Error raises PropertyChanged. On confirm the three parts are combined and checked against
 * the current time. The result is then offered to DateSelected subscribers, who can reject it with
 * a message or let DialogResult be set to true.
 */
using Brinevex.Pos.Management.Documents.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Brinevex.Common.Text;
using Brinevex.Pos.Presentation.Views.Dialogs;

namespace Brinevex.Pos.Management.Documents.Views.Dialogs
{
    public partial class StockDateDialog : ModalDialog, INotifyPropertyChanged
    {
        private List<int> hours;
        private List<int> minutes;
        private string _error;

        public StockDateDialog()
        {
            InitializeComponent();

            // Seeds the date, hour and minute from the current moment, so the dialog opens on now.
            SetDateValues(DateTime.Now);

            // The calendar cannot go past today, but a later hour on today is still possible and
            // is rejected in OnConfirm.
            this.calendar.DisplayDateEnd = DateTime.Today;

            this.DataContext = this;
        }

        /// <summary>
        /// Runs the parameterless constructor first, then replaces its now-based values with the
        /// given date.
        /// </summary>
        public StockDateDialog(DateTime date): this()
        {
            SetDateValues(date);
        }

        public event EventHandler<StockDateEventArgs> DateSelected;
        public event PropertyChangedEventHandler PropertyChanged;

        protected override void OnShown()
        {
            base.OnShown();

            // Focus is queued on the dispatcher at Input priority instead of being set directly,
            // so it runs after work already queued at higher priority.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                btnSave.Focus();
            }), DispatcherPriority.Input);
        }

        private void SetDateValues(DateTime date)
        {
            this.SelectedDate = date;
            this.SelectedHour = date.Hour;
            this.SelectedMinute = date.Minute;
        }

        #region Properties

        public string Title { get; set; }

        public string Subtitle { get; set; }

        private IEnumerable<int> HoursCollection
        {
            get
            {
                for (int i = 0; i < 24; i++)
                {
                    yield return i;
                }
            }
        }

        private IEnumerable<int> MinutesCollection
        {
            get
            {
                for (int i = 0; i < 60; i++)
                {
                    yield return i;
                }
            }
        }

        public override bool AllowBackdrop
        {
            get
            {
                return false;
            }
        }

        public DateTime SelectedDate { get; set; }

        /// <summary>
        /// The 0–23 list is built on first access and then reused from the field.
        /// </summary>
        public List<int> Hours
        {
            get
            {
                if (hours == null)
                {
                    hours = new List<int>(this.HoursCollection);
                }
            
                return hours;
            }
        }

        public List<int> Minutes
        {
            get
            {
                if(minutes == null)
                {
                    minutes = new List<int>(this.MinutesCollection);
                }

                return minutes;
            }
        }

        public int SelectedHour { get; set; }

        public int SelectedMinute { get; set; }

        public string Error
        {
            set
            {
                _error = value;

                PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.Error)));
            }
            get
            {
                return _error;
            }
        }
        #endregion

        private void OnConfirm(object sender, RoutedEventArgs e)
        {
            // Takes only the date part of SelectedDate, so with hour 14 and minute 5 the result is
            // 14:05 on the chosen day.
            var date = SelectedDate.Date.AddHours(SelectedHour).AddMinutes(SelectedMinute);

            if(date > DateTime.Now)
            {
                this.Error = TranslationService.GetTranslation("Management.Documents.Document.StockDate.Invalid.InvalidTime");

                return;
            }

            var args = new StockDateEventArgs(date);

            // A subscriber can reject the date through IsCanceled and give the message to show in
            // its place.
            this.DateSelected?.Invoke(this, args);

            if (!args.IsCanceled)
            {
                this.DialogResult = true;
            }
            else
            {
                this.Error = args.ErrorMessage;
            }
        }
    }
}
