using System.Xml.Serialization;

namespace Brinevex.Common.Logging
{
    /// <summary>
    /// A per-type log level, stored as a &lt;Logger&gt; element of Log.properties. Type is matched
    /// as a prefix of the declaring type's full name.
    /// </summary>
    public class TypeProperties
    {
        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public LogLevel Level { get; set; }
    }
}
