using System.IO;
using System.Xml.Serialization;
using Brinevex.Realm.Models;

namespace Brinevex.Realm.Client
{
    public static class LicenseExtension
    {
        /// <summary>
        /// The licence data as XML, the text that its signature covers.
        /// </summary>
        public static string ToXml(LicenseData data)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(LicenseData)).Serialize(writer, data);
                return writer.ToString();
            }
        }
    }
}
