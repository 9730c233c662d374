/*
 * Combines lambda predicates with AndAlso or OrElse into one lambda. That lambda keeps the first
 * predicate's parameter, and the parameters of the others are rewritten to it, so the result has a
 * single parameter.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Fiberizer.Dal
{
    /// <summary>
    /// Joins predicates into one expression over a single parameter, which LINQ to Entities can translate.
    /// </summary>
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> And<T>(params Expression<Func<T, bool>>[] predicates)
        {
            return Join(predicates, Expression.AndAlso);
        }

        public static Expression<Func<T, bool>> Or<T>(params Expression<Func<T, bool>>[] predicates)
        {
            return Join(predicates, Expression.OrElse);
        }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            return Join(new[] { left, right }, Expression.OrElse);
        }

        private static Expression<Func<T, bool>> Join<T>(Expression<Func<T, bool>>[] predicates, Func<Expression, Expression, BinaryExpression> join)
        {
            // An empty array fails here with an index error; a single predicate comes back with
            // its own body and parameter.
            var parameter = predicates[0].Parameters[0];
            // Folds left: for p1, p2, p3 it builds ((p1 op p2') op p3'), where each primed body
            // has had its parameter swapped for p1's.
            var body = predicates.Skip(1).Aggregate(predicates[0].Body,
                (result, predicate) => join(result, new ParameterReplacer(predicate.Parameters[0], parameter).Visit(predicate.Body)));
            return Expression.Lambda<Func<T, bool>>(body, parameter);
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly ParameterExpression _to;

            public ParameterReplacer(ParameterExpression from, ParameterExpression to)
            {
                _from = from;
                _to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                // Only the given parameter is replaced; any other parameter, such as one of a
                // nested lambda, is left as it is.
                return node == _from ? _to : node;
            }
        }
    }
}
