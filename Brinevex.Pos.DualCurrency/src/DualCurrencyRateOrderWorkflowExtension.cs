/*
 * Shows the exchange-rate page at most once per application run in the order workflow, when dual
 * currency is enabled and set to show at start. Execute publishes the page through the
 * view-request event, and the step completes only after the user continues on that page.
 */
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.DualCurrency.Views;
using System;
using Brinevex.Workflow;
using Brinevex.Pos.Core.Models;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;

namespace Brinevex.Pos.DualCurrency
{
    [MinVersion("1.43")]
    public class DualCurrencyRateOrderWorkflowExtension : OrderWorkflowExtensionBase
    {
        /// <summary>
        /// Static, so every instance shares it and nothing resets it while the process runs.
        /// </summary>
        private static bool isExecuted = false;

        public override void Initialize()
        {
        }

        public override void Execute(WorkflowContext context)
        {
            var view = new ExchangeRateView();
            view.ExchangeRateChanged += OnExchangeRateChanged;
            EventAggregator.Instance.GetEvent<ViewRequestEvent>().Publish(new ViewRequestPayload(view));
        }

        private void OnExchangeRateChanged(object sender, EventArgs e)
        {
            ((ExchangeRateView)sender).ExchangeRateChanged -= OnExchangeRateChanged;
            OnCompleted();
        }

        public override bool ShouldExecute(WorkflowContext context)
        {
            var result = Configuration<Config>.Instance.IsEnabled && Configuration<Config>.Instance.ShowOnApplicationStart && !isExecuted;
            // Set even when the result is false, so enabling the feature later in the same run
            // does not bring up the page.
            isExecuted = true;
            return result;
        }
    }
}
