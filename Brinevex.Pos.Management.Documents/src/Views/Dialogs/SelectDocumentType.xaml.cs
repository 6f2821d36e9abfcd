/*
 * Code-behind for a modal dialog that asks which document type to create. Its Save command is
 * enabled only while the view model has a selection. Running it publishes a create-document event
 * carrying that type and then closes the dialog.
 */
using Brinevex.Pos.Management.Documents.Events;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Documents.ViewModels;
using Brinevex.Pos.Presentation.Views.Dialogs;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Brinevex.Pos.Management.Documents.Views.Dialogs
{
    [Pos.Core.MapType(typeof(ISelectDocumentTypeDialog))]
    public partial class SelectDocumentType : ModalDialog, ISelectDocumentTypeDialog
    {
        public SelectDocumentType() : base()
        {
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));

            this.RestoreFocus = false;
        }

        public override bool AllowBackdrop => true;

        protected override void FocusContent()
        {
            // Deferred to background priority so focus is set after pending dispatcher work such
            // as layout, and lands on the Save button.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.Focus();
                this.btnSave.Focus();
                FocusManager.SetFocusedElement(this, this.btnSave);
            }), DispatcherPriority.Background);
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            EventAggregator.Instance.GetEvent<CreateDocumentEvent>().Publish(new CreateDocumentPayload
            {
                DocumentType = this.viewModel.SelectedItem
            });

            this.Close();
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            // WPF command routing queries this whenever it requeries, so Save stays disabled until
            // a type is chosen.
            e.CanExecute = this.viewModel.SelectedItem != null;
        }
    }
}
