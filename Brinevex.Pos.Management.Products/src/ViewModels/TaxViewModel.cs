/*
 * Edits one Tax through the Name, Rate and IsFixed properties, each of which reads and writes the
 * wrapped Tax directly. Save runs the model validator, then stores the tax through the product
 * service. It returns true only when both steps succeed.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using System;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    /// <summary>
    /// Edits one tax: its name and rate, checked and stored by the product service.
    /// </summary>
    public class TaxViewModel : ValidatedViewModel
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<TaxViewModel>();

        /// <summary>
        /// Holds null until a tax is set or first read; the Tax getter then creates an empty one.
        /// </summary>
        private Tax _tax;

        public Tax Tax
        {
            // A fresh Tax is created on first read, so the wrapped properties never read through
            // null.
            get { return _tax ?? (_tax = new Tax()); }
            set
            {
                _tax = value;
                // An empty property name is passed so that bindings refresh Name, Rate and IsFixed
                // together when the whole tax changes.
                OnPropertyChanged(string.Empty);
            }
        }

        [Required]
        public string Name
        {
            get { return Tax.Name; }
            set
            {
                Tax.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// No Required attribute here, so a rate of zero is kept as entered.
        /// </summary>
        public decimal Rate
        {
            get { return Tax.Rate; }
            set
            {
                Tax.Rate = value;
                OnPropertyChanged(nameof(Rate));
            }
        }

        public bool IsFixed
        {
            get { return Tax.IsFixed; }
            set
            {
                Tax.IsFixed = value;
                OnPropertyChanged(nameof(IsFixed));
            }
        }

        public bool Save(bool showNotifications)
        {
            // Validation errors are always shown, whatever showNotifications says.
            var result = ModelValidator.Validate(Tax);

            if (!result.IsValid)
            {
                ShowNotification(result.Message, NotificationMessageType.Error);
                return false;
            }

            try
            {
                // Failures of the service are always logged, but they are shown only when
                // showNotifications is true. In either case Save returns false.
                BrinevexContainer.Resolve<IProductService>().SaveTax(Tax);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                if (showNotifications)
                {
                    ShowNotification(ex.Message, NotificationMessageType.Error);
                }

                return false;
            }
        }
    }
}
