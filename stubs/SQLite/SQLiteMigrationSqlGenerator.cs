// Replacement for SQL Server: System.Data.SQLite.EF6 has no migration SQL generator, so EF6's automatic
// migrations of GardanixContext are turned into SQLite DDL here. Only the operations that the model's
// migrations produce are written: tables (with their foreign keys), indexes, added columns, the history rows and raw SQL.
// A column whose declared length alone changes needs nothing, as SQLite does not enforce lengths.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GARDANIX.Stubs.SQLite
{
    public class SQLiteMigrationSqlGenerator : MigrationSqlGenerator
    {
        private DbProviderManifest manifest;

        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            var services = DbConfiguration.DependencyResolver.GetService<DbProviderServices>("System.Data.SQLite.EF6");
            manifest = services.GetProviderManifest(providerManifestToken);
            var operations = migrationOperations.ToList();
            var created = new HashSet<string>(operations.OfType<CreateTableOperation>().Select(t => Name(t.Name)));
            var statements = new List<MigrationStatement>();
            foreach (var operation in operations)
            {
                string sql;
                if (operation is CreateTableOperation)
                {
                    var table = (CreateTableOperation)operation;
                    // Foreign keys of tables created in the same batch are written inside CREATE
                    // TABLE, where EF6's SQL Server generator emits separate ALTER TABLE ADD
                    // CONSTRAINT statements that SQLite does not accept.
                    sql = CreateTable(table, operations.OfType<AddForeignKeyOperation>().Where(f => Name(f.DependentTable) == Name(table.Name)));
                }
                else if (operation is AddForeignKeyOperation && created.Contains(Name(((AddForeignKeyOperation)operation).DependentTable)))
                    continue;
                else if (operation is CreateIndexOperation)
                {
                    var index = (CreateIndexOperation)operation;
                    sql = string.Format("CREATE {0}INDEX {1} ON {2} ({3})", index.IsUnique ? "UNIQUE " : "", Quote(IndexName(index.Table, index.Name)),
                        Quote(Name(index.Table)), string.Join(", ", index.Columns.Select(Quote)));
                }
                else if (operation is DropIndexOperation)
                {
                    var index = (DropIndexOperation)operation;
                    sql = "DROP INDEX IF EXISTS " + Quote(IndexName(index.Table, index.Name));
                }
                else if (operation is AlterColumnOperation && LengthOnly((AlterColumnOperation)operation))
                    continue;
                else if (operation is AddColumnOperation)
                {
                    var column = (AddColumnOperation)operation;
                    sql = string.Format("ALTER TABLE {0} ADD COLUMN {1}", Quote(Name(column.Table)), Column(column.Column, true));
                }
                else if (operation is DropTableOperation)
                    sql = "DROP TABLE IF EXISTS " + Quote(Name(((DropTableOperation)operation).Name));
                else if (operation is HistoryOperation)
                {
                    foreach (var tree in ((HistoryOperation)operation).CommandTrees)
                        statements.Add(new MigrationStatement { Sql = History(services, tree) });
                    continue;
                }
                else if (operation is SqlOperation)
                    sql = ((SqlOperation)operation).Sql;
                else
                    throw new NotSupportedException("SQLite migrations do not support " + operation.GetType().Name);
                statements.Add(new MigrationStatement { Sql = sql });
            }
            return statements;
        }

        private string CreateTable(CreateTableOperation table, IEnumerable<AddForeignKeyOperation> foreignKeys)
        {
            var key = table.PrimaryKey;
            var identity = key != null && key.Columns.Count == 1 ? table.Columns.FirstOrDefault(c => c.Name == key.Columns[0] && c.IsIdentity && IsInteger(c)) : null;
            var lines = table.Columns.Select(c => c == identity ? Quote(c.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL" : Column(c, false)).ToList();
            if (key != null && identity == null)
                lines.Add("PRIMARY KEY (" + string.Join(", ", key.Columns.Select(Quote)) + ")");
            foreach (var fk in foreignKeys)
                lines.Add(string.Format("FOREIGN KEY ({0}) REFERENCES {1} ({2}){3}", string.Join(", ", fk.DependentColumns.Select(Quote)),
                    Quote(Name(fk.PrincipalTable)), string.Join(", ", fk.PrincipalColumns.Select(Quote)), fk.CascadeDelete ? " ON DELETE CASCADE" : ""));
            return "CREATE TABLE " + Quote(Name(table.Name)) + " (\n    " + string.Join(",\n    ", lines) + "\n)";
        }

        private string Column(ColumnModel column, bool adding)
        {
            var sql = new StringBuilder(Quote(column.Name)).Append(' ').Append(StoreType(column));
            if (column.IsNullable == false)
                sql.Append(" NOT NULL");
            var value = column.DefaultValue ?? (adding && column.IsNullable == false ? column.ClrDefaultValue : null);
            if (value != null)
                sql.Append(" DEFAULT ").Append(Literal(value));
            else if (!string.IsNullOrEmpty(column.DefaultValueSql))
                sql.Append(" DEFAULT (").Append(column.DefaultValueSql).Append(')');
            return sql.ToString();
        }

        private string StoreType(ColumnModel column)
        {
            var storeType = column.StoreType ?? manifest.GetStoreType(column.TypeUsage).EdmType.Name;
            return column.MaxLength.HasValue && column.Type == PrimitiveTypeKind.String ? storeType + "(" + column.MaxLength + ")" : storeType;
        }

        private static bool LengthOnly(AlterColumnOperation alter)
        {
            var old = alter.Inverse is AlterColumnOperation ? ((AlterColumnOperation)alter.Inverse).Column : null;
            return old != null && old.Type == alter.Column.Type && old.IsNullable == alter.Column.IsNullable;
        }

        private static bool IsInteger(ColumnModel column)
        {
            return column.Type == PrimitiveTypeKind.Int32 || column.Type == PrimitiveTypeKind.Int64 || column.Type == PrimitiveTypeKind.Int16;
        }

        // The history rows: the provider's own SQL for the command tree, with its parameters written in as literals.
        private static string History(DbProviderServices services, DbCommandTree tree)
        {
            using (var command = services.CreateCommandDefinition(tree).CreateCommand())
            {
                var sql = command.CommandText;
                foreach (var parameter in command.Parameters.Cast<DbParameter>().OrderByDescending(p => p.ParameterName.Length))
                {
                    var name = parameter.ParameterName.StartsWith("@") ? parameter.ParameterName : "@" + parameter.ParameterName;
                    sql = sql.Replace(name, Literal(parameter.Value));
                }
                return sql;
            }
        }

        private static string Literal(object value)
        {
            if (value == null || value is DBNull)
                return "NULL";
            if (value is byte[])
                return "X'" + BitConverter.ToString((byte[])value).Replace("-", "") + "'";
            if (value is bool)
                return (bool)value ? "1" : "0";
            if (value is DateTime)
                return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
            if (value is string || value is Guid)
                return "'" + value.ToString().Replace("'", "''") + "'";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // SQLite has no schemas, and its index names are global to the database.
        private static string Name(string name)
        {
            var dot = name.IndexOf('.');
            return dot < 0 ? name : name.Substring(dot + 1);
        }

        private static string IndexName(string table, string index)
        {
            return Name(table) + "_" + index;
        }

        private static string Quote(string name)
        {
            return "\"" + name + "\"";
        }
    }
}
