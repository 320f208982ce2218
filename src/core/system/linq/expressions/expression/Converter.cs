/*
 * Write walks a lambda body from the top down. Any subtree that never reads the lambda's parameter
 * is compiled, run and written as a literal by WriteValue. Parameter reads, member access,
 * instance calls, negation, conversions and the operators listed in Operator are written as text.
 * An unsupported node or value throws inside Write, and SerializeAsync turns that into a null
 * result.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace com.galnotia.sw.core.system.linq.expressions.expression
{
    /// <summary>
    /// Turns a predicate lambda into Dynamic LINQ text, "x => body", from which the back end
    /// rebuilds the same predicate over T with a parameter of the lambda's name.
    /// </summary>
    public class Converter
    {
        #region Parameter finder
        /// <summary>
        /// Reports whether a subtree reads any parameter; Found turns true at the first parameter
        /// and then stays true.
        /// </summary>
        private class ParameterFinder : ExpressionVisitor
        {
            public Boolean Found;

            protected override Expression VisitParameter(ParameterExpression Node)
            {
                Found = true;
                return Node;
            }
        }
        #endregion

        /// <summary>
        /// The text of the lambda, or null when it holds a node that has no text.
        /// </summary>
        public static async Task<String> SerializeAsync<T>(Expression<Func<T, bool>> Expression)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // Only the first parameter's name is written, and the back end names its own
                    // parameter after the text before =>.
                    return $"{Expression.Parameters[0].Name} => {Write(Expression.Body)}";
                }
                catch (Exception) { return null; }
            });
        }

        private static String Write(Expression Node)
        {
            var Finder = new ParameterFinder();
            Finder.Visit(Node);

            // Anything that does not read the parameter (captured locals, fields, Guid.Empty)
            // travels as its value.
            if (!Finder.Found)
                return WriteValue(System.Linq.Expressions.Expression.Lambda(Node).Compile().DynamicInvoke());

            // Example: for Entity => Entity.Name.StartsWith(Prefix) with Prefix = "m", the call's
            // object and its argument are written separately, giving Entity.Name.StartsWith("m").
            switch (Node)
            {
                case ParameterExpression Parameter:
                    return Parameter.Name;
                case MemberExpression Member:
                    return $"{Write(Member.Expression)}.{Member.Member.Name}";
                // Only instance calls are written; a static call that reads the parameter falls to
                // default and throws.
                case MethodCallExpression Call when Call.Object != null:
                    return $"{Write(Call.Object)}.{Call.Method.Name}({String.Join(", ", Call.Arguments.Select(Write))})";
                case UnaryExpression Unary when Unary.NodeType == ExpressionType.Not:
                    return $"(!({Write(Unary.Operand)}))";
                // Conversions such as boxing or nullable lifting leave no text, so only the
                // operand is written.
                case UnaryExpression Unary when Unary.NodeType == ExpressionType.Convert:
                    return Write(Unary.Operand);
                // Each binary node is wrapped in parentheses, so nesting keeps its grouping
                // without any precedence rules.
                case BinaryExpression Binary:
                    return $"({Write(Binary.Left)} {Operator(Binary.NodeType)} {Write(Binary.Right)})";
                default:
                    throw new NotSupportedException(Node.NodeType.ToString());
            }
        }

        private static String Operator(ExpressionType Type)
        {
            switch (Type)
            {
                case ExpressionType.Equal: return "==";
                case ExpressionType.NotEqual: return "!=";
                case ExpressionType.LessThan: return "<";
                case ExpressionType.LessThanOrEqual: return "<=";
                case ExpressionType.GreaterThan: return ">";
                case ExpressionType.GreaterThanOrEqual: return ">=";
                case ExpressionType.AndAlso: return "&&";
                case ExpressionType.OrElse: return "||";
                case ExpressionType.Add: return "+";
                case ExpressionType.Subtract: return "-";
                case ExpressionType.Multiply: return "*";
                case ExpressionType.Divide: return "/";
                case ExpressionType.Modulo: return "%";
                default: throw new NotSupportedException(Type.ToString());
            }
        }

        private static String WriteValue(Object Value)
        {
            switch (Value)
            {
                case null:
                    return "null";
                case Boolean Flag:
                    return Flag ? "true" : "false";
                case String Text:
                    // Backslashes are doubled before quotes are escaped, because the other order
                    // would double the backslash added in front of each quote; mail "box" becomes
                    // "mail \"box\"".
                    return $"\"{Text.Replace("\\", "\\\\").Replace("\"", "\\\"")}\"";
                // Guid is IFormattable too, so this case must come before the one below to keep
                // the value quoted.
                case Guid Id:
                    return $"\"{Id:D}\"";
                case IFormattable Number:
                    // Invariant culture keeps 1.5 as 1.5 whatever the thread's culture is.
                    return Number.ToString(null, CultureInfo.InvariantCulture);
                default:
                    throw new NotSupportedException(Value.GetType().Name);
            }
        }
    }
}
