/*
 * Exposes the product settings for binding. The tax list is loaded once, when the view model is
 * created. The setters write straight into the shared configuration instance and raise change
 * notifications, but nothing is stored until Save runs.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    /// <summary>
    /// The products' settings (Products.properties): the default tax of a new product and whether
    /// a cost price change keeps the markup.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        private static Config Config => Configuration<Config>.Instance;

        public List<Tax> Taxes { get; } = Singleton<ProductFacade>.Instance.GetTaxes().ToList();

        public Tax DefaultTax
        {
            // Ids are compared by their string forms. A null stored id gives no default tax.
            get { return Taxes.FirstOrDefault(x => Config.TaxRateId != null && x.Id.ToString() == Config.TaxRateId.ToString()); }
            set
            {
                // Setting null clears the stored tax id.
                Config.TaxRateId = value?.Id;
                OnPropertyChanged(nameof(DefaultTax));
            }
        }

        public bool CostPriceMarkupChange
        {
            get { return Config.CostPriceMarkupChange; }
            set
            {
                Config.CostPriceMarkupChange = value;
                OnPropertyChanged(nameof(CostPriceMarkupChange));
            }
        }

        public bool Save()
        {
            Config.Save();
            // Returns true whenever Config.Save returns without throwing.
            return true;
        }
    }
}
