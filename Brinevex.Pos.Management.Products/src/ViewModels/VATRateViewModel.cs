/*
 * View model behind a single VAT rate editor: Name and Percent read and write the wrapped VATRate,
 * and Save hands that rate to the product facade and reports success as a bool. Replacing VATRate
 * notifies every bound property at once, so the editor shows the new rate.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.ViewModels;
using System;
using System.Reflection;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    public class VATRateViewModel : ValidatedViewModel
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private VATRate _vatRate;

        public VATRateViewModel()
        {
        }

        [Required]
        public string Name
        {
            get { return VATRate?.Name; }
            set
            {
                VATRate.Name = value;
                OnPropertyChanged("Name");
            }
        }

        [Required]
        public double Percent
        {
            get
            {
                if (VATRate == null)
                    return 0;

                return Convert.ToDouble(VATRate.Percent);
            }
            set
            {
                // Percent is entered as a whole percentage but stored as a fraction, so setting 21
                // stores Rate = 0.21; the getter reads the rate's Percent property instead.
                VATRate.Rate = (decimal)value / 100;
                OnPropertyChanged("Percent");
            }
        }

        public bool Save(bool showNotifications = true)
        {
            logger.Debug(string.Format("Save product ${0}", VATRate.Name));

            try
            {
                Singleton<ProductFacade>.Instance.SaveVATRate(VATRate);

                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                // Failures are always logged and return false; the notification appears only when
                // the caller asks for it, and a false result keeps the editor from raising its
                // change event.
                if (showNotifications)
                {
                    ShowNotification(ex.Message, NotificationMessageType.Error);
                }

                return false;
            }
        }

        public VATRate VATRate
        {
            get
            {
                // Created on first read, so this getter never returns null and the Name and
                // Percent setters always have a target.
                if (_vatRate == null)
                {
                    _vatRate = new VATRate();
                }
                return _vatRate;
            }
            set
            {
                _vatRate = value;
                // An empty property name tells WPF bindings that all properties changed, so Name
                // and Percent refresh for the new rate.
                OnPropertyChanged(string.Empty);
            }
        }
    }
}
