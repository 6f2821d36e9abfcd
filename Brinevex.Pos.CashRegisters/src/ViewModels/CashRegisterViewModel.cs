/*
 * Wraps a single cash register for editing: the bound Name is marked Required for validation, and
 * Save validates the model and then inserts or updates it through the cash register service
 * resolved from the container. Failures are reported as error notifications, and Save returns
 * false.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using Brinevex.Pos.Facade.Services;
using System;
using System.Linq.Expressions;
using Brinevex.Pos.Core;
using Brinevex.Pos.ViewModels;

namespace Brinevex.Pos.CashRegisters.ViewModels
{
    public class CashRegisterViewModel : ValidatedViewModel
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<CashRegisterViewModel>();
          
        private CashRegister _cashRegister;

        public CashRegister CashRegister
        {
            get
            {
                return _cashRegister;
            }
            set
            {
                _cashRegister = value;

                // An empty property name tells WPF bindings that every property changed, so Name
                // and validation refresh when a new register is assigned.
                OnPropertyChanged(string.Empty);
            }
        }

        [Required]
        public string Name
        {
            get
            {
                return CashRegister?.Name;
            }
            // Assumes CashRegister is already set; only the getter tolerates null.
            set
            {
                CashRegister.Name = value;

                OnPropertyChanged(nameof(Name));
            }
        }

        public bool Save()
        {
            logger.Debug("Save cash register " + CashRegister.Name);

            var result = ModelValidator.Validate(CashRegister);

            if (!result.IsValid)
            {
                ShowNotification(result.Message, NotificationMessageType.Error);
                return false;
            }

            try
            {
                // A null Id marks a register that was never stored, so it is inserted; any other
                // Id updates the existing record.
                if (CashRegister.Id == null)
                {
                    BrinevexContainer.Resolve<ICashRegisterService>().Insert(CashRegister);
                }
                else
                {
                    BrinevexContainer.Resolve<ICashRegisterService>().Update(CashRegister);
                }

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
