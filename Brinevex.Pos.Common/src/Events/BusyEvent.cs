/*
 * Defines a busy event whose payload extends the progress payload with a message, icon, busy flag
 * and optional cancel command.
 */
using Brinevex.Modularity.Infrastructure.Events;
using System.Windows.Input;

namespace Brinevex.Pos.Common.Events
{
    public class BusyEvent : CompositeEvent<BusyPayload>
    {
    }

    public class BusyPayload : BusyProgressPayload
    {
        public bool ReportsProgress { get; set; }
        public string Message { get; set; }
        public object Icon { get; set; }
        public bool IsBusy { get; set; }
        public ICommand CancelCommand { get; set; }
    }
}
