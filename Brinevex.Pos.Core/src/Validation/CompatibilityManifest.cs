/*
 * Root of the XML compatibility manifest. Each Plugins element is read as CompatibilityInfo, and
 * the list starts empty, not null.
 */
namespace Brinevex.Pos.Core.Validation
{
    using System.Xml.Serialization;

    using System.Collections.Generic;
    using Brinevex.Pos.Core.Validation.Compatibility;

    public class CompatibilityManifest
    {
        [XmlArrayItem("CompatibilityInfo")]
        public List<AssemblyCompatibilityInfo> Plugins { get; set; } = new List<AssemblyCompatibilityInfo>();
    }
}
