using Brinevex.Pos.Common;
using Brinevex.Realm.Models;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.ViewModels.Registration
{
    /// <summary>
    /// View model of registering the point of sale: the stores of the account loaded by the
    /// workflow ("STORES"), and the one chosen for it ("STORE_ID").
    /// </summary>
    public class RegistrationViewModel : WorkflowViewModel
    {
        private Store _selectedStore;

        public RegistrationViewModel()
        {
            Next = new RelayCommand(x => OnContinue());
            Skip = new RelayCommand(x => OnContinue("Skip"));
            Continue = new RelayCommand(x => OnSelectStore(), x => SelectedStore != null);
            Back = new RelayCommand(x => OnContinue("Back"));
            Cancel = new RelayCommand(x => OnAbort());
        }

        /// <summary>
        /// Registration page: signs in to load the account's stores.
        /// </summary>
        public RelayCommand Next { get; }

        /// <summary>
        /// Registration page: goes on without registering.
        /// </summary>
        public RelayCommand Skip { get; }

        public RelayCommand Continue { get; }

        public RelayCommand Back { get; }

        public RelayCommand Cancel { get; }

        public IEnumerable<Store> Stores => Executor.Current?.GetVariable<IEnumerable<Store>>("STORES") ?? Enumerable.Empty<Store>();

        public Store SelectedStore
        {
            get => _selectedStore;
            set
            {
                _selectedStore = value;
                OnPropertyChanged(nameof(SelectedStore));
            }
        }

        private void OnSelectStore()
        {
            Executor.Current.SetVariable("STORE_ID", SelectedStore.Id.Value);
            OnContinue();
        }
    }
}
