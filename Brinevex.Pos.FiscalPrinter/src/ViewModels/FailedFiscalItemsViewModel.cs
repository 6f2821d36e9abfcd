using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.FiscalPrinter.ViewModels
{
    /// <summary>
    /// Represents ViewModel for the dialog shown after failed writing of items to the fiscal printer.
    /// Shows list of items that are not written.
    /// </summary>
    public class FailedFiscalItemsViewModel : ViewModelBase
    {
        public RelayCommand CopyToClipboard { get; set; }

        public FailedFiscalItemsViewModel()
        {
            this.CopyToClipboard = new RelayCommand(x => this.OnCopyToClipboard());
        }


        /// <summary>
        /// Each line reads as "[ PLU ] Name", one product per line, then a success notification is
        /// shown.
        /// </summary>
        private void OnCopyToClipboard()
        {
            System.Windows.Clipboard.SetText(string.Join(Environment.NewLine, this.Items.Select(x => string.Format("[ {0} ] {1}", x.PLU, x.Name))));

            EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(TranslationService.GetTranslation("FiscalPrinter.Check.AddProducts.Error.FailedProducts.Copy.Info"), NotificationMessageType.Success));
        }

        /// <summary>
        /// Gets enumerable of products from the current workflow varible.
        /// </summary>
        public IEnumerable<Product> Items
        {
            // Read on every access from the current workflow context, so it follows whatever the
            // failing task stored last.
            get
            {
                return BrinevexContainer.Resolve<WorkflowExecutor>().Current.GetVariable<IEnumerable<Product>>("FAILED_FISCAL_ITEMS");
            }
        }

        /// <summary>
        /// Gets or sets NoSelection property as required by <see cref="Brinevex.Pos.Common.Behaviors.ListViewSelectionBehavior"/> behavior.
        /// </summary>
        public Product NoSelection
        {
            // Always null, so the list never keeps a selection; the setter only raises the change
            // notification.
            get
            {
                return null;
            }
            set
            {
                this.OnPropertyChanged(nameof(NoSelection));
            }
        }
    }
}
