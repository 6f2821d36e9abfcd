using System;

namespace Brinevex.Workflow
{
    public class Transition : ICloneable
    {
        public Transition()
        {
            // new Guid() is Guid.Empty; the manager overwrites it from the id attribute.
            this.ID = new Guid();
        }

        /// <summary>
        /// Gets or sets an ID for current transition.
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// Gets or sets the name for current transition.
        /// </summary>
        public string Name { get; set; }

        public string TaskID { get; set; }

        public TransitionType Type { get; set; }

        public object Clone()
        {
            // Shallow copy; the Guid and strings are shared by value or are immutable.
            return MemberwiseClone() as Transition;
        }

        public override string ToString()
        {
            // Falls back to the type name when no name is set.
            return this.Name ?? base.ToString();
        }
    }
}
