using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Brinevex.Db.Properties;
using Brinevex.Db.ViewModels;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Xunit;

namespace Brinevex.Tests.Db
{
    /// <summary>
    /// No SQL Server runs here: the tool's scripts are checked by the T-SQL parser and against the
    /// SQL of the Pro repositories.
    /// </summary>
    public class DatabaseToolTests
    {
        private static TSqlFragment Parse(string sql)
        {
            var fragment = new TSql160Parser(true).Parse(new StringReader(sql), out var errors);

            return errors.Count == 0 ? fragment : null;
        }

        [Fact]
        public void AnEmptyOrMalformedDatabaseNameIsRefusedBeforeAnythingRuns()
        {
            var viewModel = new MainViewModel();

            foreach (var name in new[] { "", "1Pos", "pos-", "A", "Pos 1", "Pos];DROP DATABASE [x" })
            {
                viewModel.ErrorMessage = null;
                viewModel.DatabaseName = name;

                viewModel.CreateDatabase.Execute(null);

                Assert.StartsWith("Only letters", viewModel.ErrorMessage);
                Assert.False(viewModel.IsBusy);
                Assert.False(viewModel.IsCompleted);
            }
        }

        [Fact]
        public void TheScriptsAreTSqlNamingTheChosenDatabase()
        {
            const string name = "Pos_2-b";
            var scripts = new[]
            {
                Resources.T1.Replace("[Path]", name),
                Resources.T2.Replace("[DatabaseName]", name),
                Resources.T3.Replace("[DatabaseName]", name),
                Resources.T4.Replace("[DatabaseName]", name),
                Resources.Restore.Replace("[DatabaseName]", name).Replace("[BackupFile]", @"C:\Backup\pos.bak").Replace("[LogicalNameData]", "Pos").Replace("[LogicalNameDataPath]", @"C:\Data\Pos_2-b.mdf").Replace("[LogicalNameLog]", "Pos_log").Replace("[LogicalNameLogPath]", @"C:\Data\Pos_2-b_log.ldf"),
                Resources.Repair.Replace("[DatabaseName]", name),
                Resources.Repair2.Replace("[DatabaseName]", name),
            };

            foreach (var script in scripts)
            {
                Assert.NotNull(Parse(script));
                Assert.Contains($"[{name}]", script);
                Assert.DoesNotMatch(@"\[(Path|DatabaseName|BackupFile|LogicalName\w*)\]", script);
            }

            foreach (var query in new[] { Resources.GetLogicalDataName, Resources.GetLogicalLogName })
            {
                Assert.NotNull(Parse(query.Replace("[DatabaseName]", name)));
                Assert.Contains($"N'{name}'", query.Replace("[DatabaseName]", name));
            }

            var fileList = Resources.GetFileListQuery.Replace("[BackupFile]", @"C:\Backup\pos.bak");
            Assert.NotNull(Parse(fileList));
            Assert.Contains("AS DataName", fileList);
            Assert.Contains("AS LogName", fileList);
        }

        /// <summary>
        /// Every table that the Pro repositories' SQL names is created by T1 to T4, and every column
        /// that they insert or update is one of its columns.
        /// </summary>
        [Fact]
        public void TheCreateScriptsHoldTheTablesAndColumnsOfTheProRepositories()
        {
            var created = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            var creation = new Statements();
            foreach (var script in new[] { Resources.T1, Resources.T2, Resources.T3, Resources.T4 })
            {
                Parse(script.Replace("[Path]", "Pos").Replace("[DatabaseName]", "Pos")).Accept(creation);
            }
            foreach (var table in creation.Creates)
            {
                created[table.SchemaObjectName.BaseIdentifier.Value] = new HashSet<string>(table.Definition.ColumnDefinitions.Select(c => c.ColumnIdentifier.Value), StringComparer.OrdinalIgnoreCase);
            }
            created["DocumentItemPriceView"] = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "DocumentItemId", "Price" };

            var used = new Statements();
            var parsed = 0;
            Type[] types;
            try
            {
                types = typeof(Brinevex.Networking.Data.UserRepository).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // The screens' types need WPF, which does not load here.
                types = ex.Types.Where(t => t != null).ToArray();
            }
            foreach (var field in types
                .Where(t => t.Namespace == "Brinevex.Networking.Data")
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(f => f.FieldType == typeof(string)))
            {
                var sql = Parse((string)field.GetValue(null) ?? "");
                if (sql != null)
                {
                    sql.Accept(used);
                    parsed++;
                }
            }

            Assert.True(parsed > 100);
            var missing = used.Tables.Where(t => !created.ContainsKey(t)).Distinct().ToList();
            Assert.Empty(missing);
            var missingColumns = used.Columns.Where(c => !created[c.Table].Contains(c.Column)).Select(c => c.Table + "." + c.Column).Distinct().ToList();
            Assert.Empty(missingColumns);
        }

        private class Statements : TSqlFragmentVisitor
        {
            private readonly HashSet<string> cteNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            private readonly List<string> tables = new List<string>();

            public List<CreateTableStatement> Creates { get; } = new List<CreateTableStatement>();

            public List<(string Table, string Column)> Columns { get; } = new List<(string, string)>();

            public IEnumerable<string> Tables => tables.Where(t => !cteNames.Contains(t));

            public override void Visit(CreateTableStatement node) => Creates.Add(node);

            public override void Visit(CommonTableExpression node) => cteNames.Add(node.ExpressionName.Value);

            public override void Visit(NamedTableReference node)
            {
                var name = node.SchemaObject;
                if (name.SchemaIdentifier == null && name.DatabaseIdentifier == null)
                {
                    tables.Add(name.BaseIdentifier.Value);
                }
            }

            public override void Visit(InsertStatement node)
            {
                if (node.InsertSpecification.Target is NamedTableReference target)
                {
                    Columns.AddRange(node.InsertSpecification.Columns.Select(c => (target.SchemaObject.BaseIdentifier.Value, c.MultiPartIdentifier.Identifiers.Last().Value)));
                }
            }

            public override void Visit(UpdateStatement node)
            {
                if (node.UpdateSpecification.Target is NamedTableReference target && node.UpdateSpecification.FromClause == null)
                {
                    Columns.AddRange(node.UpdateSpecification.SetClauses.OfType<AssignmentSetClause>().Select(c => (target.SchemaObject.BaseIdentifier.Value, c.Column.MultiPartIdentifier.Identifiers.Last().Value)));
                }
            }
        }
    }
}
