using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// View model of the starting cash of the business day: saving records it for the signed-in
    /// user and marks it as set in this session.
    /// </summary>
    public class StartingCashViewModel : WorkflowViewModel
    {
        private decimal _amount;
        private bool _isCashOut;

        public StartingCashViewModel()
        {
            Continue = new RelayCommand(x => Save(), null, Constants.SECURITY_KEY_OPEN_STARTING_CASH);
        }

        /// <summary>
        /// Saves the starting cash.
        /// </summary>
        public RelayCommand Continue { get; }

        /// <summary>
        /// The amount; it cannot be negative, cash out is chosen by IsCashOut.
        /// </summary>
        public decimal Amount
        {
            get => _amount;
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(Amount));
                }

                _amount = value;
                OnPropertyChanged(nameof(Amount));
            }
        }

        public bool IsCashOut
        {
            get => _isCashOut;
            set
            {
                _isCashOut = value;
                OnPropertyChanged(nameof(IsCashOut));
            }
        }

        public void Save()
        {
            var service = BrinevexContainer.Resolve<ICashRegisterService>();

            service.InsertStartingCash(new StartingCashRecord
            {
                User = Session.Get<User>(),
                CashRegister = service.Current,
                Amount = Amount,
                StartingCashType = IsCashOut ? StartingCashType.CashOut : StartingCashType.CashIn
            });

            Session.Set("StartingCashSetInSession", true);
            OnContinue();
        }
    }
}
