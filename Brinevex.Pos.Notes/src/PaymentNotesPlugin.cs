/*
 * Adds a receipt print dialog action that opens the notes editor. The framework finds it through
 * the region and plugin attributes and reads its name, order, enabled state and icon. When it
 * runs, it publishes a view request event with the view's path.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using System.Windows.Media;

namespace Brinevex.Pos.Notes
{
    [Region("ReceiptPrintDialog")]
    [Plugin]
    public class PaymentNotesPlugin : IReceiptDialogActionPlugin
    {
        /// <summary>
        /// Shared by every instance, since the icon is parsed once when the type is first used.
        /// </summary>
        static Geometry _icon = null;

        static PaymentNotesPlugin()
        {
            _icon = Geometry.Parse("M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z");
            // Freezing makes the geometry read-only in WPF, so one instance can be shared across
            // elements and threads.
            _icon.Freeze();
        }

        public string DisplayName
        {
            // Looked up on each read, so the label follows the current translation.
            get { return Brinevex.Common.Text.TranslationService.GetTranslation("Notes.Add"); }
        }

        public int DisplayIndex
        {
            get { return 1001; }
        }

        public bool IsEnabled
        {
            get { return true; }
        }

        public Geometry Icon
        {
            get { return _icon; }
        }

        public void Initialize()
        {
            // Publishes a view request for the notes page rather than opening it directly.
            EventAggregator.Instance.GetEvent<ViewRequestEvent>().Publish(new ViewRequestPayload("/Brinevex.Pos.Notes;component/Views/AddDocumentNotesView.xaml"));
        }
    }
}
