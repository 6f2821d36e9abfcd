using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core.Models;
using System.ComponentModel;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// View model of adding a customer during payment; saving hands the customer to the workflow
    /// as its "Customer" variable.
    /// </summary>
    public class AddCustomerViewModel : WorkflowViewModel, IDataErrorInfo
    {
        public AddCustomerViewModel()
        {
            Cancel = new RelayCommand(x => OnAbort());
        }

        public RelayCommand Cancel { get; }

        public Customer Customer { get; } = new Customer { IsCustomer = true };

        public string Name
        {
            get => Customer.Name;
            set
            {
                Customer.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// The name is required.
        /// </summary>
        public string this[string columnName] => columnName == nameof(Name) && string.IsNullOrWhiteSpace(Name)
            ? string.Format(TranslationService.GetTranslation("Validations.Required.Error.Message"), nameof(Name))
            : null;

        public string Error => this[nameof(Name)];

        public void OnSave()
        {
            Executor.Current.SetVariable("Customer", Customer);
            OnContinue();
        }
    }
}
