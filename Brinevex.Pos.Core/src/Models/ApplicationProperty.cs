namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Name and value pair. ToString formats it as "Name: Value".
    /// </summary>
    public class ApplicationProperty
    {
        public ApplicationProperty()
        {

        }

        /// <summary>
        /// Sets both values as given. No check is made for null.
        /// </summary>
        public ApplicationProperty(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return $"{this.Name}: {this.Value}";
        }
    }
}
