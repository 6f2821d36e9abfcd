namespace Brinevex.Pos.Print.Stations.Models
{
    /// <summary>
    /// A kitchen or bar station whose printer gets the order items of its products and groups.
    /// </summary>
    public class PrintStation
    {
        public object Id { get; set; }

        public string Name { get; set; }
    }
}
