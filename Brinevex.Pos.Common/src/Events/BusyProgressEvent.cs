/*
 * Defines a progress event whose payload holds a current value and a maximum, both of which
 * BusyPayload inherits.
 */
using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Common.Events
{
    public class BusyProgressEvent : CompositeEvent<BusyProgressPayload>
    {
    }

    public class BusyProgressPayload
    {
        public BusyProgressPayload()
        {

        }

        /// <summary>
        /// Sets only the value, so the maximum stays zero.
        /// </summary>
        public BusyProgressPayload(int value) : this()
        {
            ProgressValue = value;
        }

        public int ProgressMaximum { get; set; }
        public int ProgressValue { get; set; }
    }
}
