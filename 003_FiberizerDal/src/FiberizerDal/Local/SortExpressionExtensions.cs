using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Fiberizer.Dal
{
    public static class SortExpressionExtensions
    {
        /// <summary>
        /// Sorts by a sort expression: comma-separated property names of T, each with an optional ASC or DESC ("Type DESC,Name").
        /// Names that are not properties of T are skipped; a query that is already sorted is sorted further (ThenBy).
        /// </summary>
        public static IQueryable<T> OrderUsingSortExpression<T>(this IQueryable<T> query, string sortExpression)
        {
            var sorted = query.Expression is MethodCallExpression call && call.Method.DeclaringType == typeof(Queryable)
                         && (call.Method.Name.StartsWith("OrderBy") || call.Method.Name.StartsWith("ThenBy"));
            foreach (var field in sortExpression.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = field.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var property = typeof(T).GetProperty(parts[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                    continue;

                var descending = parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
                var parameter = Expression.Parameter(typeof(T), "x");
                var keySelector = Expression.Lambda(Expression.Property(parameter, property), parameter);
                var method = (sorted ? "ThenBy" : "OrderBy") + (descending ? "Descending" : "");
                query = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method,
                    new[] { typeof(T), property.PropertyType }, query.Expression, Expression.Quote(keySelector)));
                sorted = true;
            }
            return query;
        }
    }
}
