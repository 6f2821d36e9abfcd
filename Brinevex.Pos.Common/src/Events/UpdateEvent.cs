using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Common.Events
{
    /// <summary>
    /// Posted to notify about new update.
    /// </summary>
    public class UpdateEvent : CompositeEvent<UpdateEventPayload>
    {
    }

    /// <summary>
    /// Updated event with additional update information.
    /// </summary>
    public class UpdateEventPayload
    {
        /// <summary>
        /// Leaves RunUpdate false and FileName null.
        /// </summary>
        public UpdateEventPayload()
        { 
        }

        /// <summary>
        /// Gets whether update is required.
        /// </summary>
        public bool RunUpdate { get; set; }

        /// <summary>
        /// Gets update file name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Initializes new instance of <see cref="UpdateEventPayload"/>
        /// </summary>
        public UpdateEventPayload(bool runUpdate)
        {
            RunUpdate = runUpdate;
        }

        /// <summary>
        /// Initializes new instance of <see cref="UpdateEventPayload"/>
        /// </summary>
        public UpdateEventPayload(bool runUpdate, string fileName) : this(runUpdate)
        {
            FileName = fileName;
        }
    }
}
