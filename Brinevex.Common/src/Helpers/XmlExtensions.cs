using System.Linq;
using System.Xml.Linq;

namespace Brinevex.Common.Helpers
{
    public static class XmlExtensions
    {
        /// <summary>
        /// The names from below the document's root element down to this element, joined by the
        /// separator: &lt;Language&gt;&lt;Order&gt;&lt;Save/&gt; gives "Order.Save".
        /// </summary>
        public static string GetPath(this XElement element, string separator)
        {
            return string.Join(separator, element.AncestorsAndSelf().Reverse().Skip(1).Select(x => x.Name.LocalName));
        }
    }
}
