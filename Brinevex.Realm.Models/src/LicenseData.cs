/*
 * Holds one store's license record and the products it covers, shaped for XmlSerializer. Each
 * ShouldSerialize method follows that serializer's naming pattern, so unset or default members are
 * left out of the XML. The overall expiry is not stored; it is computed from the products on every
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Brinevex.Realm.Models
{
    public class LicenseData : ICloneable
    {
        private List<LicensedProduct> _products;

        public Guid? Id { get; set; }

        public Guid StoreId { get; set; }

        public string ActivationKey { get; set; }

        public string LicensedTo { get; set; }

        public string Email { get; set; }

        public string TaxNumber { get; set; }

        public string Note { get; set; }

        [XmlArrayItem("Product")]
        public List<LicensedProduct> Products
        {
            // Creates the list on first read, so Products never returns null, even after null is
            // assigned.
            get => _products == null ? (_products = new List<LicensedProduct>()) : _products;
            set => _products = value;
        }

        public DateTime? ValidUntil
        {
            get
            {
                // Only a time-limited product with a date makes the license expire. The result is
                // then the latest date across all products, including ones this test skips. For
                // example, dates in March and June give June.
                if (Products.Any(x => x.LicenseType != LicenseType.None && x.LicenseType != LicenseType.Permanent && x.ValidUntil.HasValue))
                {
                    return Products.Max(x => x.ValidUntil);
                }

                return null;
            }
        }

        public int Version { get; set; } = 1;

        public object Clone()
        {
            // This is a shallow copy: once the product list exists, the clone and the original
            // share it.
            return MemberwiseClone();
        }

        public bool ShouldSerializeId()
        {
            return Id.HasValue;
        }

        public bool ShouldSerializeEmail()
        {
            return !string.IsNullOrEmpty(Email);
        }

        public bool ShouldSerializeStoreId()
        {
            return StoreId != Guid.Empty;
        }

        public bool ShouldSerializeLicensedTo()
        {
            return !string.IsNullOrEmpty(LicensedTo);
        }

        public bool ShouldSerializeProducts()
        {
            return Products.Any();
        }

        public bool ShouldSerializeNote()
        {
            return !string.IsNullOrEmpty(Note);
        }

        public bool ShouldSerializeVersion()
        {
            // The default of 1 is omitted, so a missing element reads back as 1.
            return Version > 1;
        }

        public bool ShouldSerializeValidUntil()
        {
            return ValidUntil.HasValue;
        }

        public bool ShouldSerializeActivationKey()
        {
            return !string.IsNullOrEmpty(ActivationKey);
        }

        public bool ShouldSerializeTaxNumber()
        {
            return !string.IsNullOrEmpty(TaxNumber);
        }
    }
}
