// Stand-in for FastReport's data dictionary: holds the registered data sources and the
// parameters of a report.
using FastReport.Data;
using System.Collections.Generic;
using System.Data;
using System.Linq;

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
