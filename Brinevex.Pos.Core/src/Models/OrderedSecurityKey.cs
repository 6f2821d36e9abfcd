namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A security key with a position in the list of keys and a description.
    /// </summary>
    public class OrderedSecurityKey : SecurityKey
    {
        public OrderedSecurityKey(string name) : base(name)
        {
        }

        public OrderedSecurityKey(string name, int index) : base(name)
        {
            Index = index;
        }

        public int Index { get; set; }

        public string Description { get; set; }
    }
}
