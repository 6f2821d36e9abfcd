// Stand-in for FastReport's data dictionary: holds the data sources and totals that the template
// declares, the registered data sources and the parameters of a report.
using FastReport.Data;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace FastReport
{
    public class Dictionary : Base
    {
        private readonly List<Base> objects = new List<Base>();

        public override List<Base> ChildObjects => new List<Base>(objects);

        public void ClearRegisteredData()
        {
            objects.RemoveAll(x => x is TableDataSource);
        }

        /// <summary>
        /// Takes the data sources and totals that a template's dictionary declares in place of
        /// those the former template declared; registered data and parameters stay, and a declared
        /// data source of a registered one's name is that one.
        /// </summary>
        internal void Read(XElement element)
        {
            objects.RemoveAll(x => x is Total || x is TableDataSource source && source.Table == null);

            foreach (var child in element?.Elements() ?? Enumerable.Empty<XElement>())
            {
                var name = (string)child.Attribute("Name");

                if (child.Name.LocalName == nameof(Total))
                {
                    objects.Add(new Total { Name = name, Expression = (string)child.Attribute("Expression"), Parent = this });
                }
                else if (child.Name.LocalName == nameof(TableDataSource) && !objects.Any(x => x is TableDataSource && x.Name == name))
                {
                    objects.Add(new TableDataSource { Name = name, Parent = this });
                }
            }
        }

        /// <summary>
        /// A table registered under a name already in use replaces the former one.
        /// </summary>
        internal void RegisterData(DataTable table, string name)
        {
            objects.RemoveAll(x => x is TableDataSource && x.Name == name);
            objects.Add(new TableDataSource { Name = name, Table = table, Parent = this });
        }

        /// <summary>
        /// A parameter the template does not have is added.
        /// </summary>
        internal void SetParameterValue(string name, object value)
        {
            var parameter = objects.OfType<Parameter>().FirstOrDefault(x => x.Name == name);

            if (parameter == null)
            {
                objects.Add(parameter = new Parameter { Name = name, Parent = this });
            }

            parameter.Value = value;
        }
    }
}
