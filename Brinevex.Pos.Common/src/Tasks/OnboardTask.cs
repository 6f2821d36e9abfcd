using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks
{
	public class OnboardTask : BrinevexWorkflowTask
	{
		public override bool AcceptsBack
		{
			get { return false; }
		}

		/// <summary>
		/// On first run, signs in the user with id 1 and starts a new order of that user under the
		/// given number, or the next one, before taking "Onboard".
		/// </summary>
		public override void Execute()
		{
            if (Session.Get<bool>("FirstRun"))
            {
                Session.Set(Singleton<UserFacade>.Instance.GetUserById(1));
                var orderNumber = Context.GetVariable<string>("OrderNumber");

                Order = new Order()
				{
					OrderNumber = orderNumber ?? Singleton<OrderFacade>.Instance.GetNextOrderNumber(),
					User = Session.Get<User>()
				};

                ChooseTransition("Onboard");
            }
            else
            {
                ChooseTransition("Continue");
            }
        }
	}
}
