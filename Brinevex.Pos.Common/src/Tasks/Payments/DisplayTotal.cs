/*
 * Shows order amounts on the customer display when a display service resolves and is enabled. With
 * a "PAYMENTS" context variable it shows the amount paid and the change. Without it, it shows only
 * the total. Any exception during display is logged and swallowed, and the default transition is
 * chosen either way, so a display problem never halts the workflow.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;
using System;
using System.Linq;
using System.Reflection;

namespace Brinevex.Pos.Common.Tasks.Payments
{
    public class DisplayTotal : BrinevexWorkflowTask
    {
        private static ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override bool AcceptsBack
        {
            get
            {
                return false;
            }
        }

        public override void Execute()
        {
            var service = BrinevexContainer.Resolve<ICustomerDisplayService>();

            if(service != null && service.IsEnabled)
            {
                try
                {
                    var payments = Context.GetVariable<System.Collections.Generic.IEnumerable<Payment>>("PAYMENTS");

                    var total = Order.TotalToPay;

                    if (payments != null)
                    {
                        // Paid is the sum of all recorded payment amounts.
                        var paid = payments.Sum(x=> x.Amount);

                        // Change is paid minus TotalToPay: paid 50.00 with total 42.30 shows 7.70,
                        // and an underpayment shows a negative value.
                        service.Display(
                            new CustomerDisplayLine(TranslationService.GetTranslation("CustomerDisplay.Paid"), paid.ToString(StringFormatExtension.MoneyFormat)),
                            new CustomerDisplayLine(TranslationService.GetTranslation("CustomerDisplay.Change"), (paid - total).ToString(StringFormatExtension.MoneyFormat))
                            );
                    }
                    else
                    {
                        // The first line is passed as null, so only the total line is supplied.
                        service.Display(null, new CustomerDisplayLine (TranslationService.GetTranslation("CustomerDisplay.Total"), total.ToString(StringFormatExtension.MoneyFormat)));
                    }   
                }catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }

            ChooseTransition();
        }
	}
}
