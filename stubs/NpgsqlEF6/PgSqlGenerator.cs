// Stand-in for an EF6 provider for PostgreSQL: writes PostgreSQL SQL for the command trees that
// Elvevan's LINQ produces (scan, filter, project, sort, skip, limit; insert and delete), and no others.
using System;
using System.Data;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using Npgsql;

namespace NpgsqlEF6
{
    class PgSqlGenerator
    {
        readonly NpgsqlCommand command;

        public PgSqlGenerator(NpgsqlCommand command) { this.command = command; }

        public static NpgsqlParameter Parameter(string name, TypeUsage type, object value) =>
            new NpgsqlParameter(name, value ?? DBNull.Value) { DbType = (DbType)Enum.Parse(typeof(DbType), ((PrimitiveType)type.EdmType).PrimitiveTypeKind.ToString()) };

        /// <summary>
        /// Only query, insert and delete trees are written; update and function trees throw
        /// NotSupportedException, while the real provider handles them.
        /// </summary>
        public string Generate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return Sql(query.Query);
                case DbInsertCommandTree insert:
                    return "INSERT INTO " + From(insert.Target)
                        + " (" + string.Join(", ", insert.SetClauses.Cast<DbSetClause>().Select(s => Quote(((DbPropertyExpression)s.Property).Property.Name))) + ")"
                        + " VALUES (" + string.Join(", ", insert.SetClauses.Cast<DbSetClause>().Select(s => Sql(s.Value))) + ")"
                        + (insert.Returning == null ? "" : " RETURNING " + Columns(insert.Returning));
                case DbDeleteCommandTree delete:
                    return "DELETE FROM " + From(delete.Target) + " WHERE " + Sql(delete.Predicate);
                default:
                    throw new NotSupportedException(tree.CommandTreeKind.ToString());
            }
        }

        static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        static string Table(DbScanExpression scan) => Quote(scan.Target.Table ?? scan.Target.Name);

        string From(DbExpressionBinding binding) =>
            (binding.Expression is DbScanExpression scan ? Table(scan) : "(" + Sql(binding.Expression) + ")")
            + " AS " + Quote(binding.VariableName);

        string Columns(DbExpression projection)
        {
            if (!(projection is DbNewInstanceExpression row))
                return Sql(projection) + ".*";
            var names = ((RowType)row.ResultType.EdmType).Properties;
            return string.Join(", ", row.Arguments.Select((a, i) => Sql(a) + " AS " + Quote(names[i].Name)));
        }

        string OrderBy(System.Collections.Generic.IList<DbSortClause> keys) =>
            " ORDER BY " + string.Join(", ", keys.Select(k => Sql(k.Expression) + (k.Ascending ? " ASC" : " DESC")));

        string Binary(DbBinaryExpression e, string op) => "(" + Sql(e.Left) + " " + op + " " + Sql(e.Right) + ")";

        /// <summary>
        /// Kinds not listed here throw, such as joins, Like, arithmetic and most canonical
        /// functions, which the real Npgsql provider translates. Only IndexOf is mapped, to strpos.
        /// </summary>
        string Sql(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression scan:
                    return "SELECT * FROM " + Table(scan);
                case DbFilterExpression filter:
                    return "SELECT * FROM " + From(filter.Input) + " WHERE " + Sql(filter.Predicate);
                case DbProjectExpression project:
                    return "SELECT " + Columns(project.Projection) + " FROM " + From(project.Input);
                case DbSortExpression sort:
                    return "SELECT * FROM " + From(sort.Input) + OrderBy(sort.SortOrder);
                case DbSkipExpression skip:
                    return "SELECT * FROM " + From(skip.Input) + OrderBy(skip.SortOrder) + " OFFSET " + Sql(skip.Count);
                case DbLimitExpression limit:
                    return "SELECT * FROM (" + Sql(limit.Argument) + ") AS \"limit\" LIMIT " + Sql(limit.Limit);
                case DbVariableReferenceExpression variable:
                    return Quote(variable.VariableName);
                case DbPropertyExpression property:
                    return Sql(property.Instance) + "." + Quote(property.Property.Name);
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbConstantExpression constant:
                    var name = "c" + command.Parameters.Count;
                    command.Parameters.Add(Parameter(name, constant.ResultType, constant.Value));
                    return "@" + name;
                case DbNullExpression _:
                    return "NULL";
                case DbAndExpression and:
                    return Binary(and, "AND");
                case DbOrExpression or:
                    return Binary(or, "OR");
                case DbNotExpression not:
                    return "(NOT " + Sql(not.Argument) + ")";
                case DbIsNullExpression isNull:
                    return "(" + Sql(isNull.Argument) + " IS NULL)";
                case DbComparisonExpression comparison:
                    switch (comparison.ExpressionKind)
                    {
                        case DbExpressionKind.Equals: return Binary(comparison, "=");
                        case DbExpressionKind.NotEquals: return Binary(comparison, "<>");
                        case DbExpressionKind.LessThan: return Binary(comparison, "<");
                        case DbExpressionKind.LessThanOrEquals: return Binary(comparison, "<=");
                        case DbExpressionKind.GreaterThan: return Binary(comparison, ">");
                        default: return Binary(comparison, ">=");
                    }
                case DbCaseExpression caseWhen:
                    return "(CASE" + string.Concat(caseWhen.When.Select((w, i) => " WHEN " + Sql(w) + " THEN " + Sql(caseWhen.Then[i])))
                        + " ELSE " + Sql(caseWhen.Else) + " END)";
                case DbCastExpression cast:
                    return "CAST(" + Sql(cast.Argument) + " AS " + PgManifest.StoreTypeName(cast.ResultType) + ")";
                case DbFunctionExpression function when function.Function.Name == "IndexOf":
                    return "strpos(" + Sql(function.Arguments[1]) + ", " + Sql(function.Arguments[0]) + ")";
                default:
                    throw new NotSupportedException(e.ExpressionKind.ToString());
            }
        }
    }
}
