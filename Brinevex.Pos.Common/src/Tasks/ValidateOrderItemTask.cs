/*
 * Runs the order item validators one by one against the current order and "Item". It reverts on
 * the first failure and takes the default transition once all pass. Validation starts on the UI
 * dispatcher after Execute returns, and each validator reports back through its Validated event,
 * so results may arrive later.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Workflow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Task = Brinevex.Workflow.Task;

namespace Brinevex.Pos.Common.Tasks
{
    public class ValidateOrderItemTask : BrinevexWorkflowTask
	{
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// The index of the next validator to run; Execute resets it so each run starts from the
        /// first validator.
        /// </summary>
        private int index;

        /// <summary>
        /// Cached on first read, so a later change to the "Item" variable is not seen by this task
        /// instance.
        /// </summary>
        private OrderItem _item;
        private OrderItem Item
		{
			get
			{
				if (_item == null)
				{
					_item = Context.GetVariable<OrderItem>("Item");
				}

				return _item;
			}
		}

		/// <summary>
		/// Static, so the validators are located once and shared by all instances of this task.
		/// </summary>
		private static List<IOrderItemValidator> _handlers;
		private List<IOrderItemValidator> Handlers
		{
			get
			{
				if (_handlers == null)
				{
					_handlers = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IOrderItemValidator>().ToList();
				}

				return _handlers;
			}
		}

        public override bool AcceptsBack
        {
            get { return false; }
        }

		public override void Execute()
		{
			index = 0;
			if (Handlers.Any())
			{
                if (Context.GetVariable<bool>("REPEAT_ITEM"))
                {
                    // A repeated item is refused outright if any validator disallows repeat
                    // rounds: the workflow ends and that validator's message is shown.
                    var validatorNotAllowingRepeatRound = Handlers.FirstOrDefault(x => !x.AllowRepeatRound);

                    if(validatorNotAllowingRepeatRound != null)
                    {
                        Context.End(this);
                        EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(validatorNotAllowingRepeatRound.NotAllowedMessage, NotificationMessageType.Error));

                        return;
                    }
                }

                // ContextIdle queues the first validator to run once the dispatcher is idle,
                // rather than inside this call.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { RunNextValidator(); }), DispatcherPriority.ContextIdle);
            }
            else
            {
                ChooseTransition();
            }
		}

        private void RunNextValidator()
        {
            var validator = Handlers[index];
            // Incremented before validating, so in OnValidated the index counts the validators
            // already used. With two validators, the second success finds index 2 equal to the
            // count and transitions; a skipped voided item counts as a pass.
            index++;
            if (Item.IsCanceled && validator.SkipOnVoid)
            {
                OnValidated(true);
            }
            else
            {
                // Removing before adding keeps a handler left attached from a previous run from
                // firing twice.
                validator.Validated -= OnValidated;
                validator.Validated += OnValidated;
                validator.Validate(Order, Item);  
            }
        }

		private void OnValidated(object sender, OrderItemValidationEventArgs e)
		{
            ((IOrderItemValidator)sender).Validated -= OnValidated;

            OnValidated(e.IsValid);
		}

        private void OnValidated(bool isValid)
        {
            if (!isValid)
            {
                ChooseTransition(TransitionType.Revert);
            }
            else if (index < Handlers.Count)
            {
                RunNextValidator();
            }
            else
            {
                ChooseTransition();
            }
        }
    }
}
