/*
 * Lets the user pick which price list a cash register uses. The constructor loads all price lists
 * from the resolved service and puts an id-less "none" entry first. Assigning CashRegister then
 * selects that register's active list, or falls back to the first entry. Save stores the
 * selection, publishes a price-changed event when the choice differs from the last known one for a
 * register with an id, and then makes the new id the baseline. The CashRegister setter depends on
 * the constructor having filled PriceLists already.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.PriceLists.Models;
using Brinevex.Pos.PriceLists.Services;
using Brinevex.Data;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Common.Text;

namespace Brinevex.Pos.PriceLists.Pro
{
    [MinVersion(VersionConstants.MIN_VERSION)]
    [Region("CashRegister")]
    public partial class CashRegiseterPriceListPlugin : UserControl, ICashRegisterPlugin, INotifyPropertyChanged
    {
        #region Private members

        private CashRegister _cashRegister;

        private IPriceListService Service { get; } = BrinevexContainer.Resolve<IPriceListService>();

        private PriceList _selectedPriceList;

        #endregion

        #region Properties

        /// <summary>
        /// True when the selected id differs from the baseline. A null id, meaning the "none"
        /// entry, counts as a change only if a list was active before. Example: the baseline is 5
        /// and the user picks "none", so null is compared with 5 and the result is true.
        /// </summary>
        private bool HasChanges
        {
            get
            {
                var id = SelectedPriceList.Id;

                if (id == null)
                {
                    return currentPriceListId != null;
                }

                return !id.Equals(currentPriceListId);
            }
        }

        #endregion

        private object currentPriceListId;

        public event PropertyChangedEventHandler PropertyChanged;

        public CashRegiseterPriceListPlugin()
        {
            InitializeComponent();

            (Content as FrameworkElement).DataContext = this;

            LoadPriceLists();
        }

        public virtual void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void LoadPriceLists()
        {
            PriceLists = Service.GetPriceLists().ToList();
            // The entry gets no id and goes to index 0, so every First() fallback in the
            // CashRegister setter selects it.
            PriceLists.Insert(0, new PriceList() { Name = TranslationService.GetTranslation("PriceLists.Settings.PriceList.None") });
        }

        #region ICashRegisterPlugin implementation

        public CashRegister CashRegister
        {
            get => _cashRegister;
            set
            {
                _cashRegister = value;

                // A register without an id has no stored selection to look up.
                if(value.Id != null)
                {
                    var current = Service.GetActivePriceList(CashRegister);

                    // This id is read when the register is assigned. HasChanges compares
                    // against it, and Save updates it after each save.
                    currentPriceListId = current?.Id;

                    if(current != null)
                    {
                        // If the active list's id matches none of the loaded lists, the "none"
                        // entry is selected.
                        _selectedPriceList = PriceLists.FirstOrDefault(x => x.Id?.Equals(current?.Id) ?? false) ?? PriceLists.First();
                    }
                    else
                    {
                        _selectedPriceList = PriceLists.First();
                    }
                }
                else
                {
                    _selectedPriceList = PriceLists.First();
                }

                // The setter writes the backing field directly, so the binding has to be notified
                // here.
                OnPropertyChanged(nameof(SelectedPriceList));
            }
        }

        public PriceList SelectedPriceList
        {
            get => _selectedPriceList;
            set
            {
                if (_selectedPriceList != value)
                {
                    _selectedPriceList = value;

                    OnPropertyChanged(nameof(SelectedPriceList));
                }
            }
        }

        public string DisplayName { get; }
        public List<PriceList> PriceLists { get; set; }

        public int DisplayIndex => 100;

        public void Initialize()
        {
        }

        public bool Save()
        {
            // The selection is stored on every call, whether or not it changed.
            Service.Save(new PriceListSelection(SelectedPriceList, CashRegister));

            if(HasChanges && CashRegister.Id != null) 
            {
                EventAggregator.Instance
                    .GetEvent<PriceListPriceChangedEvent>()
                    .Publish(new PriceListPriceChangedEventArgs(SelectedPriceList.Id));
            }

            // This runs after the check, so the next Save compares against what was just stored.
            currentPriceListId = SelectedPriceList.Id;

            return true;
        }

        #endregion
    }
}
