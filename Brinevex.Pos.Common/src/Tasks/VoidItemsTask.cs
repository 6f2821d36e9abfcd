using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Common.Tasks
{
    /// <summary>
    /// Voids every item in "Items" that is not already canceled, and credits it to "AUTH_USER", or
    /// to the signed-in user when no authorization was asked.
    /// </summary>
    public class VoidItemsTask : BrinevexWorkflowTask
    {
        public override bool AcceptsBack
        {
            get { return false; }
        }

        public override void Execute()
        {
            var items = Context.GetVariable<List<OrderItem>>("Items");

            // The user who authorized the void, else the signed-in user who voids
            var user = Session.Get<User>("AUTH_USER") ?? Session.Get<User>();

            // Void items
            foreach (var item in items)
            {
                if(!item.IsCanceled)
                {
                    // A void is recorded as a negated quantity; for example, 2 becomes -2.
                    item.Quantity = -item.Quantity;
                    item.VoidedBy = user;
                    item.DateVoided = DateTime.Now;
                    item.HasChanges = true;
                }
            }
            // Remove authenticated user
            Session.Remove("AUTH_USER");

            ChooseTransition();
        }
    }
}
