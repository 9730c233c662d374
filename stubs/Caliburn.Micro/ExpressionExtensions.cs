// Stands in for Caliburn.Micro's ExpressionExtensions: the member a property lambda (() => Name) points to.
using System.Linq.Expressions;
using System.Reflection;

namespace Caliburn.Micro
{
    public static class ExpressionExtensions
    {
        public static MemberInfo GetMemberInfo(this Expression expression)
        {
            var body = ((LambdaExpression)expression).Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            return ((MemberExpression)body).Member;
        }
    }
}
