using System;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// An item shown on the sales screen: a product or a product group. Two items are equal when
    /// they are of the same type and have equal, non-null Ids.
    /// </summary>
    public abstract class PosItem : ICloneable
    {
        public object Id { get; set; }

        /// <summary>
        /// Same value as Id.
        /// </summary>
        public object Uid
        {
            get => Id;
            set => Id = value;
        }

        public string Name { get; set; }

        /// <summary>
        /// The group the item is in; null for a top group. Left out of XML, where an item stands
        /// inside its group (the products export), so the parent is not written again.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ProductGroup Group { get; set; }

        public string Color { get; set; }

        public byte[] Image { get; set; }

        public int Rank { get; set; }

        public abstract bool IsGroup { get; }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj != null && obj.GetType() == GetType() && Id != null && Id.Equals(((PosItem)obj).Id);
        }

        public override int GetHashCode()
        {
            return Id?.GetHashCode() ?? base.GetHashCode();
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }
    }
}
