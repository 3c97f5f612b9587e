/*
 * Builds LINQ queries at run time. True seeds a predicate, And extends it clause by clause, and
 * OrderBy sorts by a property named in a string. The provider receives only plain expression
 * trees.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace common
{
    /// <summary>
    /// 条件拼接与按属性名排序
    /// </summary>
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> True<T>()
        {
            return u => true;
        }

        /// <summary>
        /// 两个条件取与；第二个条件的参数换成第一个的，LINQ to Entities 才能翻译
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            // With first u => u.A == 1 and second x => x.B == 2, the Rebinder turns x.B == 2 into
            // u.B == 2. The result is u => u.A == 1 && u.B == 2, with a single parameter.
            var body = new Rebinder { From = second.Parameters[0], To = first.Parameters[0] }.Visit(second.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(first.Body, body), first.Parameters);
        }

        /// <summary>
        /// 按属性名排序，asc 为 true 升序，false 降序
        /// </summary>
        public static IQueryable<T> OrderBy<T>(this IQueryable<T> source, string propertyName, bool asc)
        {
            var u = Expression.Parameter(typeof(T), "u");
            // Throws ArgumentException when T has no property with this name, so an unchecked sort
            // name from a request fails here.
            var property = Expression.Property(u, propertyName);
            var call = Expression.Call(typeof(Queryable), asc ? "OrderBy" : "OrderByDescending", new[] { typeof(T), property.Type },
                source.Expression, Expression.Quote(Expression.Lambda(property, u)));
            return source.Provider.CreateQuery<T>(call);
        }

        private class Rebinder : ExpressionVisitor
        {
            public ParameterExpression From;
            public ParameterExpression To;

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == From ? To : node;
            }
        }
    }
}
