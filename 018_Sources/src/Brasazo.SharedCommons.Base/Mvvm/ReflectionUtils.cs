/*
 * Three overloads extract the name of the member accessed in a lambda body, unwrapping one
 * conversion node first, so property names can be passed without string literals.
 */
using System;
using System.Linq.Expressions;

namespace Brasazo.SharedCommons.Mvvm
{
    public static class ReflectionUtils
    {
        /// <summary>
        ///     Метод для достижения строгой типизации MVVM сеттеров.
        /// </summary>
        public static string GetPropertyName<TPropertySource, TPropertyType>(
            this Expression<Func<TPropertySource, TPropertyType>> expression)
        {
            LambdaExpression lambda = expression;
            // Boxing a value type to object adds a Convert node, so x => x.Count becomes
            // Convert(x.Count) and the operand gives "Count". For x => x.A.B only the last member,
            // "B", is returned.
            var memberExpr = lambda.Body as UnaryExpression != null
                ? ((UnaryExpression) lambda.Body).Operand as MemberExpression
                : lambda.Body as MemberExpression;
            // A body that is not a member access, such as a method call, leaves memberExpr null,
            // and this line then throws NullReferenceException.
            return memberExpr.Member.Name;
        }

        public static string GetPropertyName<TPropertySource>(
            this Expression<Func<TPropertySource, object>> expression)
        {
            LambdaExpression lambda = expression;
            var memberExpr = lambda.Body as UnaryExpression != null
                ? ((UnaryExpression) lambda.Body).Operand as MemberExpression
                : lambda.Body as MemberExpression;
            return memberExpr.Member.Name;
        }

        public static string GetPropertyName(this Expression<Func<object>> expression)
        {
            LambdaExpression lambda = expression;
            var memberExpr = lambda.Body as UnaryExpression != null
                ? ((UnaryExpression) lambda.Body).Operand as MemberExpression
                : lambda.Body as MemberExpression;
            return memberExpr.Member.Name;
        }
    }
}
