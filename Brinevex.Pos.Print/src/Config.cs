/*
 * Print module configuration, loaded from and saved to Config.xml, holding an optional report font
 * and the invoice settings.
 */
using Brinevex.Pos.Core;
using System.Xml.Serialization;

namespace Brinevex.Pos.Print
{
    [Configuration("Config.xml")]
    public class Config : Configuration<Config>
    {
        public string Font { get; set; }

        /// <summary>
        /// Serialized under the element name "Invoice"; the initializer keeps the property non-null
        /// when the element is absent.
        /// </summary>
        [XmlElement("Invoice")]
        public InvoiceSettings InvoiceSettings { get; set; } = new InvoiceSettings();
    }
}
