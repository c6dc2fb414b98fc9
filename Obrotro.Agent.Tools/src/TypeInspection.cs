/*
 * Returns a member's name from a lambda such as () => Foo.Bar, or the text of a constant. Other
 * bodies give an error string.
 */
using System;
using System.Linq.Expressions;

namespace Obrotro.Agent.Tools
{
    public static class TypeInspection
    {
        public static string NameOf<T>(Expression<Func<T>> expr)
        {
            MemberExpression memberExpression = null;

            // A value-type member used where object is expected is wrapped in a Convert node. For
            // () => count, the name comes from the node's operand.
            if (expr.Body is UnaryExpression )
            {
                memberExpression = (expr.Body as UnaryExpression).Operand as MemberExpression;
            }

            if (expr.Body is MemberExpression)
            {
                memberExpression = expr.Body as MemberExpression;
            }

            if (memberExpression != null)
            {
                return memberExpression.Member.Name;
            }

            var constant = expr.Body as ConstantExpression;
            if (null != constant)
            {
                return constant.Value.ToString();
            }

            // Reached, for example, by a method call such as () => Foo(), which is neither a
            // member access nor a constant.
            return "<Err:unknown expression type.>";
        }
    }
}
