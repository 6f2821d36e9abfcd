using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Presentation.Views.Dialogs;
using System.ComponentModel;
using System.Windows;

namespace Brinevex.Pos.FiscalPrinter.Views.Dialogs
{
    public partial class WriteItemErrorDialog : ModalDialog, INotifyPropertyChanged
    {
        Product _product;
        bool _remember;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteItemErrorDialog"/> class.
        /// </summary>
        /// <param name="product">The product.</param>
        public WriteItemErrorDialog(Product product)
        {
            InitializeComponent();

            Product = product;
            // Setting DataContext after Product lets bindings read the already set product, even
            // though its change notice had no listeners yet.
            DataContext = this;
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        void OnPropertyChanged(string propertyName)
        {
            // Raising with no subscribers would throw, so the event is skipped until bindings
            // attach.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Called when [continue].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnContinue(object sender, RoutedEventArgs e)
        {
            var executor = BrinevexContainer.Resolve<WorkflowExecutor>();

            // Stores the Remember choice in the current workflow's variables under this key, where
            // later workflow steps can read it.
            executor.Current.SetVariable("HIDE_PROGRAMME_FISCAL_ITEM_ERROR", Remember);
            // Closes the dialog with a true result only after the variable is stored.
            DialogResult = true;
        }

        /// <summary>
        /// Gets a value indicating whether [allow backdrop].
        /// </summary>
        public override bool AllowBackdrop
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the product.
        /// </summary>
        /// <value>The product.</value>
        public Product Product
        {
            get
            {
                return _product;
            }

            set
            {
                _product = value;
                // The name passed must match the property name exactly, or bound controls will not
                // refresh.
                OnPropertyChanged("Product");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="WriteItemErrorDialog"/> is remember.
        /// </summary>
        /// <value><c>true</c> if remember; otherwise, <c>false</c>.</value>
        public bool Remember
        {
            get
            {
                return _remember;
            }

            set
            {
                _remember = value;
                OnPropertyChanged("Remember");
            }
        }
    }
}
