using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// View model of moving the current order, or some of its rounds, to another order, or all
    /// orders to another user. One instance serves the pages of a transfer workflow.
    /// </summary>
    public class TransferViewModel : WorkflowViewModel
    {
        private User _user;
        private string _orderNumber;
        private TaxSummary _summary;

        public TransferViewModel()
        {
            Transfer = new RelayCommand(x => OnTransfer(item => true), x => CanTransfer);
            SelectOrder = new RelayCommand(x => OnContinue("SelectOrder"));
            Rounds = new RelayCommand(x => OnContinue("Rounds"), x => CanTransfer);
            SelectUser = new RelayCommand(x => OnContinue("SelectUser"));
            TransferAll = new RelayCommand(x => OnTransferAll(), x => User != null);
            Cancel = new RelayCommand(x => OnAbort());
        }

        /// <summary>
        /// The transfer workflow's view model.
        /// </summary>
        public static TransferViewModel Current => GetCurrent<TransferViewModel>();

        public RelayCommand Transfer { get; }
        public RelayCommand SelectOrder { get; }
        public RelayCommand Rounds { get; }
        public RelayCommand SelectUser { get; }
        public RelayCommand TransferAll { get; }
        public RelayCommand Cancel { get; }

        /// <summary>
        /// The order to move from: the workflow's "Order" variable.
        /// </summary>
        public Order Order => Executor.Current.GetVariable<Order>("Order");

        /// <summary>
        /// The user whose order receives the items; null means the signed-in user.
        /// </summary>
        public User User
        {
            get => _user;
            set
            {
                _user = value;
                OnPropertyChanged(nameof(User));
            }
        }

        public string OrderNumber
        {
            get => _orderNumber;
            set
            {
                _orderNumber = value;
                OnPropertyChanged(nameof(OrderNumber));
            }
        }

        /// <summary>
        /// Totals of the lines selected for the transfer.
        /// </summary>
        public TaxSummary Summary
        {
            get => _summary;
            private set
            {
                _summary = value;
                OnPropertyChanged(nameof(Summary));
            }
        }

        /// <summary>
        /// A target order is named, and it is not the order itself.
        /// </summary>
        private bool CanTransfer => !string.IsNullOrEmpty(OrderNumber) &&
            !(OrderNumber == Order?.OrderNumber && (User == null || User.Id.Equals(Session.Get<User>().Id)));

        public void LoadSummary()
        {
            Summary = TaxHandlerResolver.GetInstance().GetSummary(Order, Order.Where(x => x.IsSelectedForPayment));
        }

        /// <summary>
        /// Moves the lines of the given rounds.
        /// </summary>
        public void TransferRounds(IEnumerable<int> rounds)
        {
            var moved = rounds.ToList();

            OnTransfer(item => moved.Contains(item.RoundNumber), null);
        }

        /// <summary>
        /// Hands OrderRepository.Transfer the lines that stay as "Source" and the lines that move
        /// as "Target", on the target order (the stored one's id, if any). An unsaved order is
        /// saved first, so that it has its id.
        /// </summary>
        private void OnTransfer(Func<OrderItem, bool> moves, string transitionName = "Transfer")
        {
            var user = User ?? Session.Get<User>();

            if (Order.Id == null)
            {
                OrderFacade.Instance.Save(Order);
            }

            var source = (Order)Order.Clone();
            var target = new Order { Id = OrderFacade.Instance.GetOrder(OrderNumber, user.Id).Id, OrderNumber = OrderNumber, User = user };

            foreach (var item in source.Where(moves).ToList())
            {
                source.Remove(item);
                target.Add(item);
            }

            Executor.Current.SetVariable("Source", source);
            Executor.Current.SetVariable("Target", target);

            OnContinue(transitionName);
        }

        private void OnTransferAll()
        {
            Executor.Current.SetVariable("User", User);
            OnContinue("TransferAll");
        }
    }
}
