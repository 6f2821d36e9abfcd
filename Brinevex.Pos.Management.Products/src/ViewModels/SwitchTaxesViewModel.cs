/*
 * Backs the dialog that replaces one tax with another. Taxes supplies the choices and is read from
 * the product facade once. OldTax and NewTax hold the chosen pair. Replace hands that pair to the
 * product service and returns true on success. On failure it returns false after logging the error
 * and showing it.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    /// <summary>
    /// Moves everything that uses one tax to another (IProductService.ReplaceTax).
    /// </summary>
    public class SwitchTaxesViewModel : ValidatedViewModel
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<SwitchTaxesViewModel>();

        private Tax oldTax;
        private Tax newTax;
        private List<Tax> taxes;

        /// <summary>
        /// Cached on first read, so both pickers list the same Tax instances.
        /// </summary>
        public List<Tax> Taxes => taxes ?? (taxes = Singleton<ProductFacade>.Instance.GetTaxes().ToList());

        /// <summary>
        /// Both properties carry Required, but Replace doesn't check them itself; it passes
        /// whatever is set to the service.
        /// </summary>
        [Required]
        public Tax OldTax
        {
            get { return oldTax; }
            set
            {
                oldTax = value;
                OnPropertyChanged(nameof(OldTax));
            }
        }

        [Required]
        public Tax NewTax
        {
            get { return newTax; }
            set
            {
                newTax = value;
                OnPropertyChanged(nameof(NewTax));
            }
        }

        public bool Replace()
        {
            try
            {
                // The service does the whole replacement. An exception from it is logged and
                // shown, and Replace returns false instead of rethrowing.
                BrinevexContainer.Resolve<IProductService>().ReplaceTax(OldTax, NewTax);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                ShowNotification(ex.Message, NotificationMessageType.Error);
                return false;
            }
        }
    }
}
