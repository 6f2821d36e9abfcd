namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A permission by name; a user may use it when the user's access level reaches Level.
    /// </summary>
    public class SecurityKey
    {
        public SecurityKey()
        {
        }

        public SecurityKey(string name)
        {
            Name = name;
        }

        public SecurityKey(string name, int level) : this(name)
        {
            Level = level;
        }

        public string Name { get; set; }

        public int Level { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Heading under which the key is listed.
        /// </summary>
        public string SecurityGroup { get; set; }
    }
}
