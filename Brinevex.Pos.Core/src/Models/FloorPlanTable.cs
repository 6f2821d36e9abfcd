namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A table placed on a floor plan; its name is the order number used for the table.
    /// </summary>
    public class FloorPlanTable
    {
        public object Id { get; set; }

        public string Name { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public bool IsRound { get; set; }
    }
}
