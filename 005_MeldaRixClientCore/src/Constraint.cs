/*
 * Null guards that return the value they check, so a caller can validate and assign in one
 * expression. On null they throw ConstraintViolationException naming the value. The name comes
 * either from a given string or, for a lambda, from its member-access chain built by
 * ExpressionToString after the lambda is compiled and run.
 */
using System;
using System.Linq.Expressions;

namespace MeldaRix.Client.Core
{
    public class NotNullAttribute : Attribute
    {
    }

    public class Constraint
    {
        /// <summary>
        /// Because this is internal, code outside this assembly can catch it only as a plain
        /// Exception.
        /// </summary>
        internal class ConstraintViolationException : Exception
        {
            public ConstraintViolationException(string message) : base(message)
            {                
            }
        }

        [NotNull]
        public static T NotNull<T>(T value, string valueName) where T : class
        {
            if (value == null)
            {
                throw new ConstraintViolationException(string.Format("NotNull constraint failed: {0} was null", valueName));
            }
            return value;
        }

        [NotNull]
        public static T NotNull<T>(Expression<Func<T>> expression) where T : class
        {
            T value = expression.Compile().Invoke();


            if (value == null)
            {
                throw new ConstraintViolationException(string.Format("NotNull constraint failed: {0} was null", ExpressionToString(expression)));
            }
            return value;
        }

        /// <summary>
        /// Recurses through member access. For () =&gt; foo.Bar with foo captured, Bar's owner is
        /// foo, and foo's owner is a closure constant that yields "". So foo gives "foo" and the
        /// result is "foo.Bar". Any other body, such as a method call, yields an empty name.
        /// </summary>
        private static string ExpressionToString(Expression expression)
        {
            string expStr = "";
            string member = "";

            MemberExpression member_exp = (expression as MemberExpression);

            if (member_exp != null)
            {
                expStr = ExpressionToString(member_exp.Expression);
                member = member_exp.Member.Name;
            }

            LambdaExpression lambda_exp = (expression as LambdaExpression);

            if (lambda_exp != null)
            {
                MemberExpression exp = lambda_exp.Body as MemberExpression;

                if (exp != null)
                {
                    expStr = ExpressionToString(exp.Expression);
                    member = exp.Member.Name;
                }
            }

            if (String.IsNullOrEmpty(member))
            {
                return "";
            }

            if (String.IsNullOrEmpty(expStr))
            {
                return member;
            }

            return String.Format("{0}.{1}", expStr, member);
        }
    }
}
