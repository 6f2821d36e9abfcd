using System;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A date that belongs to the entity with the given Id; the date may be missing.
    /// </summary>
    public class EntityDate
    {
        public EntityDate(object id, DateTime? date)
        {
            Id = id;
            Date = date;
        }

        public object Id { get; }

        public DateTime? Date { get; }
    }
}
