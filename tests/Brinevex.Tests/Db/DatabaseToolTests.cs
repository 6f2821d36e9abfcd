/*
 * Checks the database tool without a running server. Database names are refused before any work
 * starts, and the tool's embedded scripts must parse as T-SQL once their placeholders are filled.
 * The last test checks a table-and-column map. It builds the map by parsing the create and
 * migration scripts, then parses every static string in the repository and module assemblies. Each
 * string's tables and qualified columns are collected by the Statements visitor and must appear in
 * that map. Parse is the shared gate: a null result means the text was not valid T-SQL.
 */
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
            // The parser is built with quoted identifiers on, and the parse errors come back
            // through the out list rather than as an exception.
            var fragment = new TSql160Parser(true).Parse(new StringReader(sql), out var errors);

            // Returning null on any error lets callers use NotNull as a syntax check and lets the
            // reflection query drop strings that are not SQL.
            return errors.Count == 0 ? fragment : null;
        }

        [Fact]
        public void AnEmptyOrMalformedDatabaseNameIsRefusedBeforeAnythingRuns()
        {
            var viewModel = new MainViewModel();

            // Each name is expected to be refused with the same message, whatever rule it breaks.
            foreach (var name in new[] { "", "1Pos", "pos-", "A", "Pos 1", "Pos];DROP DATABASE [x" })
            {
                // Cleared so the assertion sees only the message set by this name, not one left
                // from the previous name.
                viewModel.ErrorMessage = null;
                viewModel.DatabaseName = name;

                viewModel.CreateDatabase.Execute(null);

                // The busy and completed flags staying false show that the refusal comes before
                // the command starts any work.
                Assert.StartsWith("Only letters", viewModel.ErrorMessage);
                Assert.False(viewModel.IsBusy);
                Assert.False(viewModel.IsCompleted);
            }
        }

        [Fact]
        public void TheScriptsAreTSqlNamingTheChosenDatabase()
        {
            // A hyphen is not valid in an unquoted T-SQL identifier, so the scripts parse with
            // this name only where they quote it.
            const string name = "Pos_2-b";
            // Replace swaps the whole bracketed placeholder for the bare name, so the check for
            // the bracketed name passes only if a script adds its own brackets around it. T1 takes
            // the name through its Path placeholder.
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
                // Catches any placeholder that a script spells differently and that therefore
                // survived the replacements.
                Assert.DoesNotMatch(@"\[(Path|DatabaseName|BackupFile|LogicalName\w*)\]", script);
            }

            // These queries take the name as a Unicode string literal, not as a bracketed
            // identifier.
            foreach (var query in new[] { Resources.GetLogicalDataName, Resources.GetLogicalLogName })
            {
                Assert.NotNull(Parse(query.Replace("[DatabaseName]", name)));
                Assert.Contains($"N'{name}'", query.Replace("[DatabaseName]", name));
            }

            // This query takes only the backup path and must name its results DataName and
            // LogName.
            var fileList = Resources.GetFileListQuery.Replace("[BackupFile]", @"C:\Backup\pos.bak");
            Assert.NotNull(Parse(fileList));
            Assert.Contains("AS DataName", fileList);
            Assert.Contains("AS LogName", fileList);
        }

        /// <summary>
        /// Every table that the SQL of the Pro repositories and of the Pro modules names is created
        /// by T1 to T4 or by the Pro migration scripts that migration.exe applies, and every column
        /// that they insert, update or name through a table or its alias is one of its columns.
        /// </summary>
        [Fact]
        public void TheCreateAndProMigrationScriptsHoldTheTablesAndColumnsOfTheProRepositoriesAndModules()
        {
            // Maps each created table to its columns, both compared ignoring case.
            var created = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            var creation = new Statements();
            // The migration files are sorted so they are visited in a fixed order. When a table is
            // created twice, the later CREATE replaces the earlier column set.
            var migrations = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Migrations", "Pro"), "*.sql").Order().Select(File.ReadAllText);
            foreach (var script in new[] { Resources.T1, Resources.T2, Resources.T3, Resources.T4 }.Concat(migrations))
            {
                // A creation script that fails to parse makes Parse return null, and Accept then
                // throws, so such a script fails the test.
                Parse(script.Replace("[Path]", "Pos").Replace("[DatabaseName]", "Pos")).Accept(creation);
            }
            foreach (var table in creation.Creates)
            {
                // Only the base name is kept, so schema-qualified and unqualified creates of a
                // table share one entry. Constraints are not column definitions and add nothing.
                created[table.SchemaObjectName.BaseIdentifier.Value] = new HashSet<string>(table.Definition.ColumnDefinitions.Select(c => c.ColumnIdentifier.Value), StringComparer.OrdinalIgnoreCase);
            }
            // ALTERs are applied only after every CREATE has been recorded, so file order does not
            // matter here. An ALTER of a table never created throws KeyNotFoundException.
            foreach (var alter in creation.Alters)
            {
                created[alter.SchemaObjectName.BaseIdentifier.Value].UnionWith(alter.Definition.ColumnDefinitions.Select(c => c.ColumnIdentifier.Value));
            }
            // The CREATE TABLE and ALTER collection does not produce this name, so it is entered
            // by hand with the two columns the checked SQL may use from it.
            created["DocumentItemPriceView"] = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "DocumentItemId", "Price" };

            // Each type only locates its assembly. Every type in these assemblies is searched,
            // while the first assembly is limited to one namespace.
            var modules = new[]
            {
                typeof(Brinevex.Pos.ExpirationDate.Pro.ExpirationDateDataModule), typeof(Brinevex.Pos.MovingAveragePrice.Pro.MovingAveragePriceProModule),
                typeof(Brinevex.Pos.Mrp.Pro.Data.MrpRepository), typeof(Brinevex.Pos.Notes.Networking.Data.NotesRepository),
                typeof(Brinevex.Pos.PriceLists.Pro.Data.PriceListRepository), typeof(Brinevex.Pos.Print.Stations.Pro.Data.PrintStationRepository),
                typeof(Brinevex.Pos.StockControl.Networking.Data.StockControlRepository),
            };
            // Takes every static string field, public or not, including constants. It keeps the
            // values that parse and gives each SQL string its own visitor, so aliases and CTE
            // names from one query never resolve references in another.
            var used = Types(typeof(Brinevex.Networking.Data.UserRepository)).Where(t => t.Namespace == "Brinevex.Networking.Data")
                .Concat(modules.SelectMany(Types))
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(f => f.FieldType == typeof(string))
                .Select(f => Parse((string)f.GetValue(null) ?? ""))
                .Where(sql => sql != null)
                .Select(sql => { var statements = new Statements(); sql.Accept(statements); return statements; })
                .ToList();

            // Guards against a vacuous pass: if reflection found little or no SQL, the emptiness
            // checks below would succeed anyway.
            Assert.True(used.Count > 150);
            var missing = used.SelectMany(s => s.Tables).Where(t => !created.ContainsKey(t)).Distinct().ToList();
            Assert.Empty(missing);
            // Written as Table.Column and made distinct, so a failure lists each missing pair
            // once.
            var missingColumns = used.SelectMany(s => s.Columns).Where(c => !created[c.Table].Contains(c.Column)).Select(c => c.Table + "." + c.Column).Distinct().ToList();
            Assert.Empty(missingColumns);
        }

        private static Type[] Types(Type type)
        {
            try
            {
                // GetTypes fails as a whole when any type of the assembly cannot load.
                return type.Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // The screens' types need WPF, which does not load here.
                return ex.Types.Where(t => t != null).ToArray();
            }
        }

        /// <summary>
        /// Collects, for one parsed fragment, the tables it creates or alters, the tables it names
        /// and the columns it uses. Resolution waits until Columns and Tables are read, so the
        /// visiting order does not matter.
        /// </summary>
        private class Statements : TSqlFragmentVisitor
        {
            /// <summary>
            /// WITH-clause names, which are excluded from both results because they are not stored
            /// tables.
            /// </summary>
            private readonly HashSet<string> cteNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Every unqualified table name met, duplicates kept.
            /// </summary>
            private readonly List<string> tables = new List<string>();
            /// <summary>
            /// Maps an alias to its table and an unaliased table to itself. For example, "FROM
            /// Document d" gives d to Document, and "FROM Document" gives Document to Document.
            /// </summary>
            private readonly Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Two-part references kept raw until Columns resolves their qualifier through the
            /// aliases.
            /// </summary>
            private readonly List<(string Qualifier, string Column)> references = new List<(string, string)>();
            private readonly List<(string Table, string Column)> columns = new List<(string, string)>();

            public List<CreateTableStatement> Creates { get; } = new List<CreateTableStatement>();

            public List<AlterTableAddTableElementStatement> Alters { get; } = new List<AlterTableAddTableElementStatement>();

            /// <summary>
            /// The columns inserted and updated, and those named through a table of the statement or
            /// its alias.
            /// </summary>
            public IEnumerable<(string Table, string Column)> Columns => columns
                .Concat(references.Where(r => aliases.ContainsKey(r.Qualifier)).Select(r => (Table: aliases[r.Qualifier], r.Column)))
                .Where(c => !cteNames.Contains(c.Table));

            /// <summary>
            /// The tables named, without the aliases that a DELETE or UPDATE names as its target.
            /// </summary>
            public IEnumerable<string> Tables => tables.Where(t => !cteNames.Contains(t) && (!aliases.TryGetValue(t, out var table) || string.Equals(table, t, StringComparison.OrdinalIgnoreCase)));

            public override void Visit(CreateTableStatement node) => Creates.Add(node);

            public override void Visit(AlterTableAddTableElementStatement node) => Alters.Add(node);

            public override void Visit(CommonTableExpression node) => cteNames.Add(node.ExpressionName.Value);

            public override void Visit(NamedTableReference node)
            {
                var name = node.SchemaObject;
                // Schema- or database-qualified names are skipped, so they are never checked
                // against the created tables.
                if (name.SchemaIdentifier == null && name.DatabaseIdentifier == null)
                {
                    tables.Add(name.BaseIdentifier.Value);
                    if (node.Alias != null)
                    {
                        // The indexer lets an alias overwrite a self-mapping added earlier for the
                        // same name, for example by a DELETE target visited before its FROM.
                        aliases[node.Alias.Value] = name.BaseIdentifier.Value;
                    }
                    else
                    {
                        // TryAdd never overwrites a real alias with a self-mapping.
                        aliases.TryAdd(name.BaseIdentifier.Value, name.BaseIdentifier.Value);
                    }
                }
            }

            public override void Visit(ColumnReferenceExpression node)
            {
                var identifiers = node.MultiPartIdentifier?.Identifiers;
                // Only table.column references can be tied to a table. Bare and three-part names
                // are ignored.
                if (identifiers?.Count == 2)
                {
                    references.Add((identifiers[0].Value, identifiers[1].Value));
                }
            }

            public override void Visit(InsertStatement node)
            {
                // Only a named target is recorded. An INSERT without a column list adds nothing,
                // and Last takes the column part of a qualified column name.
                if (node.InsertSpecification.Target is NamedTableReference target)
                {
                    columns.AddRange(node.InsertSpecification.Columns.Select(c => (target.SchemaObject.BaseIdentifier.Value, c.MultiPartIdentifier.Identifiers.Last().Value)));
                }
            }

            public override void Visit(UpdateStatement node)
            {
                // With a FROM clause the target may be an alias of a joined table, so its SET
                // columns are not attributed. Only plain assignments are taken.
                if (node.UpdateSpecification.Target is NamedTableReference target && node.UpdateSpecification.FromClause == null)
                {
                    columns.AddRange(node.UpdateSpecification.SetClauses.OfType<AssignmentSetClause>().Select(c => (target.SchemaObject.BaseIdentifier.Value, c.Column.MultiPartIdentifier.Identifiers.Last().Value)));
                }
            }
        }
    }
}
