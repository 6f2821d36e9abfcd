/*
 * Collects messages from a price change; Messages stays null until the first AddMessage creates
 * the list, so a reader must allow for null when nothing was added.
 */
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.MovingAveragePrice.Models
{
    public class MovingAveragetPriceChangeResult
    {
        public List<MessageDescriptor> Messages { get; set; }

        public void AddMessage(MessageDescriptor message)
        {
            if (Messages == null)
            {
                Messages = new List<MessageDescriptor>();
            }

            Messages.Add(message);
        }
    }
}
