using System;

namespace Brinevex.Workflow
{
    /// <summary>
    /// A named value of a workflow or of one of its tasks; values read from the XML are text.
    /// </summary>
    public class WorkflowVariable : ICloneable
    {
        public WorkflowVariable(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; set; }

        public object Value { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Format("{0} = {1}", Name, Value);
        }
    }
}
