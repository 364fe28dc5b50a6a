// Stand-in for the EntityFramework6.Npgsql package: PostgreSQL SQL for the command trees and migration
// operations that EF sends. Values go as parameters, except in history rows, which migration statements
// can only carry as literals.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;
using static Npgsql.NpgsqlSqlGenerator;

namespace Npgsql
{
    /// <summary>
    /// Turns only a small set of command-tree shapes into SQL and throws NotSupportedException for
    /// the rest, while the real Npgsql generator covers the full range of EF command trees.
    /// </summary>
    internal class NpgsqlSqlGenerator
    {
        private readonly bool _literals;

        public List<NpgsqlParameter> Parameters { get; } = new List<NpgsqlParameter>();

        public NpgsqlSqlGenerator(bool literals)
        {
            _literals = literals;
        }

        public string Generate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return Select(query.Query);
                case DbInsertCommandTree insert:
                    var sets = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return $"INSERT INTO {From(insert.Target)} ({string.Join(", ", sets.Select(Column))})" +
                           $" VALUES ({string.Join(", ", sets.Select(s => Sql(s.Value)))}){Returning(insert.Returning)}";
                case DbUpdateCommandTree update:
                    return $"UPDATE {From(update.Target)} SET {string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(s => Column(s) + " = " + Sql(s.Value)))}" +
                           $" WHERE {Sql(update.Predicate)}{Returning(update.Returning)}";
                case DbDeleteCommandTree delete:
                    return $"DELETE FROM {From(delete.Target)} WHERE {Sql(delete.Predicate)}";
                default:
                    throw new NotSupportedException(tree.GetType().Name);
            }
        }

        private static string Column(DbSetClause set)
        {
            return Quote(((DbPropertyExpression)set.Property).Property.Name);
        }

        private string Returning(DbExpression returning)
        {
            return returning == null ? "" : " RETURNING " + string.Join(", ", Columns(returning, null));
        }

        private string Select(DbExpression expression)
        {
            switch (expression)
            {
                case DbScanExpression scan:
                    return "SELECT * FROM " + Table(scan);
                case DbFilterExpression filter:
                    return $"SELECT * FROM {From(filter.Input)} WHERE {Sql(filter.Predicate)}";
                case DbSortExpression sort:
                    return $"SELECT * FROM {From(sort.Input)} ORDER BY {string.Join(", ", sort.SortOrder.Select(k => Sql(k.Expression) + (k.Ascending ? " ASC" : " DESC")))}";
                case DbLimitExpression limit:
                    return $"{Select(limit.Argument)} LIMIT {Sql(limit.Limit)}";
                case DbProjectExpression project:
                    return $"SELECT {string.Join(", ", Columns(project.Projection, null))} FROM {From(project.Input)}";
                case DbJoinExpression join when join.ExpressionKind == DbExpressionKind.InnerJoin:
                    return $"SELECT {string.Join(", ", new[] { join.Left, join.Right }.SelectMany(b => Columns(b.Variable, b.VariableName)))}" +
                           $" FROM {From(join.Left)} INNER JOIN {From(join.Right)} ON {Sql(join.JoinCondition)}";
                case DbGroupByExpression groupBy when groupBy.Keys.Count == 0:
                    var names = ((RowType)((CollectionType)groupBy.ResultType.EdmType).TypeUsage.EdmType).Properties;
                    return $"SELECT {string.Join(", ", groupBy.Aggregates.Select((a, i) => Aggregate(a) + " AS " + Quote(names[i].Name)))}" +
                           $" FROM ({Select(groupBy.Input.Expression)}) AS {Quote(groupBy.Input.GroupVariableName)}";
                case DbNewInstanceExpression row when row.ResultType.EdmType is CollectionType && row.Arguments.Count == 1:
                    return "SELECT " + string.Join(", ", Columns(row.Arguments[0], null));
                default:
                    throw new NotSupportedException(expression.ExpressionKind.ToString());
            }
        }

        private string From(DbExpressionBinding binding)
        {
            var source = binding.Expression is DbScanExpression scan ? Table(scan) : $"({Select(binding.Expression)})";
            return source + " AS " + Quote(binding.VariableName);
        }

        private static string Table(DbScanExpression scan)
        {
            return Quote(scan.Target.Schema) + "." + Quote(scan.Target.Table ?? scan.Target.Name);
        }

        private string Aggregate(DbAggregate aggregate)
        {
            // Count is the only aggregate this stub translates; Sum, Max and the others throw,
            // while the real provider supports them.
            if (aggregate is DbFunctionAggregate function && function.Function.Name == "Count")
                return $"CAST(COUNT({Sql(function.Arguments[0])}) AS int4)";
            throw new NotSupportedException(aggregate.GetType().Name);
        }

        private IEnumerable<string> Columns(DbExpression expression, string name)
        {
            if (expression is DbNewInstanceExpression row && row.ResultType.EdmType is RowType rowType)
                return row.Arguments.SelectMany((a, i) => Columns(a, Join(name, rowType.Properties[i].Name)));
            if (expression.ResultType.EdmType is StructuralType type)
            {
                var (variable, path) = Path(expression);
                return Flatten(type).Select(c => $"{Quote(variable)}.{Quote(Join(path, c))} AS {Quote(Join(name, c))}");
            }
            return new[] { Sql(expression) + " AS " + Quote(name ?? "value") };
        }

        private static IEnumerable<string> Flatten(EdmType type)
        {
            return ((StructuralType)type).Members.OfType<EdmProperty>().SelectMany(p =>
                p.TypeUsage.EdmType is StructuralType ? Flatten(p.TypeUsage.EdmType).Select(c => Join(p.Name, c)) : new[] { p.Name });
        }

        private static (string, string) Path(DbExpression expression)
        {
            switch (expression)
            {
                case DbVariableReferenceExpression variable:
                    return (variable.VariableName, null);
                case DbPropertyExpression property:
                    var (name, path) = Path(property.Instance);
                    return (name, Join(path, property.Property.Name));
                default:
                    throw new NotSupportedException(expression.ExpressionKind.ToString());
            }
        }

        private static string Join(string prefix, string name)
        {
            return prefix == null ? name : prefix + "_" + name;
        }

        private string Sql(DbExpression expression)
        {
            switch (expression)
            {
                case DbConstantExpression constant:
                    return Value(constant.Value);
                case DbNullExpression _:
                    return "NULL";
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbPropertyExpression _:
                case DbVariableReferenceExpression _:
                    var (variable, path) = Path(expression);
                    return $"{Quote(variable)}.{Quote(path ?? "value")}";
                case DbComparisonExpression comparison:
                    // Only equality, greater-than and less-than are translated; any other
                    // comparison, such as not-equal or less-or-equal, throws, unlike the real
                    // generator.
                    var op = comparison.ExpressionKind == DbExpressionKind.Equals ? "="
                        : comparison.ExpressionKind == DbExpressionKind.GreaterThan ? ">"
                        : comparison.ExpressionKind == DbExpressionKind.LessThan ? "<"
                        : throw new NotSupportedException(comparison.ExpressionKind.ToString());
                    return $"({Sql(comparison.Left)} {op} {Sql(comparison.Right)})";
                case DbAndExpression and:
                    return $"({Sql(and.Left)} AND {Sql(and.Right)})";
                case DbOrExpression or:
                    return $"({Sql(or.Left)} OR {Sql(or.Right)})";
                case DbNotExpression not:
                    return $"(NOT {Sql(not.Argument)})";
                case DbIsNullExpression isNull:
                    return $"({Sql(isNull.Argument)} IS NULL)";
                case DbIsEmptyExpression isEmpty:
                    return $"(NOT EXISTS ({Select(isEmpty.Argument)}))";
                case DbCaseExpression @case:
                    return "(CASE" + string.Concat(@case.When.Select((w, i) => $" WHEN {Sql(w)} THEN {Sql(@case.Then[i])}")) + $" ELSE {Sql(@case.Else)} END)";
                default:
                    throw new NotSupportedException(expression.ExpressionKind.ToString());
            }
        }

        private string Value(object value)
        {
            if (_literals)
            {
                switch (value)
                {
                    case string text:
                        return "'" + text.Replace("'", "''") + "'";
                    case byte[] bytes:
                        return $"decode('{Convert.ToHexString(bytes)}', 'hex')";
                    default:
                        return Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
            var name = "c" + Parameters.Count;
            Parameters.Add(new NpgsqlParameter(name, value));
            return "@" + name;
        }

        internal static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }

    public class NpgsqlMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            return migrationOperations.Select(o => new MigrationStatement
            {
                Sql = Generate(o),
                SuppressTransaction = o is SqlOperation sql && sql.SuppressTransaction,
            }).ToList();
        }

        /// <summary>
        /// Handles only table and index creation, table drops, raw SQL and history rows; adding,
        /// altering, renaming or dropping columns and the other migration operations throw
        /// NotSupportedException, where the real Npgsql migration generator supports them.
        /// </summary>
        private static string Generate(MigrationOperation operation)
        {
            switch (operation)
            {
                case CreateTableOperation table:
                    var columns = table.Columns.Select(c => Quote(c.Name) + " " + StoreType(c) + (c.IsNullable == false ? " NOT NULL" : ""));
                    var key = table.PrimaryKey == null ? "" : $", PRIMARY KEY ({Columns(table.PrimaryKey.Columns)})";
                    return $"CREATE SCHEMA IF NOT EXISTS {Quote(Schema(table.Name))}; CREATE TABLE {Name(table.Name)} ({string.Join(", ", columns)}{key})";
                case CreateIndexOperation index:
                    return $"CREATE {(index.IsUnique ? "UNIQUE " : "")}INDEX {Quote(index.Name)} ON {Name(index.Table)} ({Columns(index.Columns)})";
                case DropTableOperation table:
                    return "DROP TABLE " + Name(table.Name);
                case SqlOperation sql:
                    return sql.Sql;
                case HistoryOperation history:
                    return string.Join("; ", history.CommandTrees.Select(t => new NpgsqlSqlGenerator(true).Generate(t)));
                default:
                    throw new NotSupportedException(operation.GetType().Name);
            }
        }

        private static string StoreType(ColumnModel column)
        {
            if (column.IsIdentity && column.Type == PrimitiveTypeKind.Int32)
                return "serial";
            if (column.IsIdentity && column.Type == PrimitiveTypeKind.Int64)
                return "bigserial";
            return NpgsqlProviderManifest.StoreTypes[column.Type];
        }

        private static string Schema(string name)
        {
            return name.Substring(0, name.IndexOf('.'));
        }

        private static string Name(string name)
        {
            return Quote(Schema(name)) + "." + Quote(name.Substring(name.IndexOf('.') + 1));
        }

        private static string Columns(IEnumerable<string> columns)
        {
            return string.Join(", ", columns.Select(NpgsqlSqlGenerator.Quote));
        }
    }
}
