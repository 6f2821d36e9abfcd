using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using System;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.Dialogs
{
    /// <summary>
    /// From and to dates; OK raises PeriodSelected with both and closes with true.
    /// </summary>
    [MapType(typeof(IPeriodSelection))]
    public partial class PeriodSelection : ModalDialog, IPeriodSelection
    {
        public event EventHandler<SelectedPeriodEventArgs> PeriodSelected;

        public PeriodSelection()
        {
            InitializeComponent();
        }

        public override bool AllowBackdrop => true;

        public string Title { get => title.Text; set => title.Text = value; }

        public DateTime Start { get => start.SelectedDate.GetValueOrDefault(); set => start.SelectedDate = value; }

        public DateTime End { get => end.SelectedDate.GetValueOrDefault(); set => end.SelectedDate = value; }

        /// <summary>
        /// A missing date or an end before the start keeps the dialog open.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (start.SelectedDate == null || end.SelectedDate == null || End < Start)
            {
                return;
            }

            PeriodSelected?.Invoke(this, new SelectedPeriodEventArgs(Start, End));
            DialogResult = true;
        }
    }
}
