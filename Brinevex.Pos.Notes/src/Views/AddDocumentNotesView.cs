/*
 * Edits the current workflow document's note and internal note. The constructor copies both values
 * into properties bound by the page, and Save passes them to the notes service. It then writes
 * them back to the document, shows a success notice and closes the page. A failure shows an error
 * instead.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Presentation.Views;
using System;
using System.Windows.Input;
using Brinevex.Common.Text;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Notes.Views
{
    public partial class AddDocumentNotesView : BrinevexPage
    {
        public AddDocumentNotesView() : base()
        {
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave));

            // The document is resolved again on every access to the property.
            Note = Document.Note;
            InternalNote = Document.InternalNote;

            // Set after the copies, so the first binding reads the loaded values.
            this.DataContext = this;
        }

        public string Note { get; set; }

        public string InternalNote { get; set; }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // If no service is registered, nothing is stored, but the document is still
                // updated below.
                BrinevexContainer.Resolve<IDocumentNotesService>()?.SaveNotes(Document, Note, InternalNote);

                // Runs only after the service call returns, so an exception leaves the document
                // unchanged.
                Document.Note = Note;
                Document.InternalNote = InternalNote;

                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Core.Models.Notification(TranslationService.GetTranslation("Notes.Saved"), NotificationMessageType.Success));

                this.Close(false);
            }
            catch (Exception ex)
            {
                // Any exception shows its message as an error, and the page stays open.
                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Core.Models.Notification(ex.Message, NotificationMessageType.Error));
            }
        }

        #region Properties

        /// <summary>
        /// Reads the "Document" variable from the workflow executor's current item.
        /// </summary>
        public Document Document => BrinevexContainer.Resolve<WorkflowExecutor>().Current.GetVariable<Document>("Document");

        #endregion
    }
}
