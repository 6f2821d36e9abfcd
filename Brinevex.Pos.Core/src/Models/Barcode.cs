using System;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Represents an entity Barcode.
    /// </summary>
    public class Barcode : ICloneable
    {
        public Barcode()
        {

        }

        public Barcode(string value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Barcodes compare by value, ignoring case. Throws NullReferenceException if the other
        /// barcode's Value is null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Barcode)
            {
                return ((Barcode)obj).Value.Equals(this.Value, StringComparison.OrdinalIgnoreCase);
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Uses the default string hash, which is case-sensitive, so two barcodes that are
            // equal but differ in case can hash differently, which matters for dictionaries and
            // sets.
            return (this.Value != null ? this.Value.GetHashCode() : base.GetHashCode());
        }

        /// <summary>
        /// Gets or sets the unique identifier. In the case of sqlite database it's typeof(long). In the case of SqlServer database it's typeof(int).
        /// </summary>
        public object Id { get; set; }
        /// <summary>
        /// Gets or sets the barcode value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Creates a new object that is a copy of the current instance. Navigation properties are not copied.
        /// </summary>
        public object Clone()
        {
            // Shallow copy. Id and Value are copied as references.
            return this.MemberwiseClone();
        }

        public override string ToString()
        {
            // Falls back to the type name when Value is null.
            return Value ?? base.ToString();
        }
    }
}
