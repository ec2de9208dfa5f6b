/*
 * Lets subclasses raise a change notification from a lambda such as () => Name instead of a
 * hand-typed string: RaisePropertyChanged reads the member name out of the expression tree and
 * passes it to BindableObject's OnPropertyChanged.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels.Base
{
    public abstract class ExtendedBindableObject : BindableObject
    {
        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="property">Property.</param>
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = GetMemberInfo(property).Name;
            OnPropertyChanged(name);
        }

        /// <summary>
        /// Gets the member info.
        /// </summary>
        /// <returns>The member info.</returns>
        /// <param name="expression">Expression.</param>
        private MemberInfo GetMemberInfo(Expression expression)
        {
            MemberExpression memberExpression;

            var lambdaExpression = (LambdaExpression)expression;
            // When the lambda body is wrapped in a conversion, for example when T differs from the
            // property's type, the member access is its operand; a body that is not a member
            // access makes the cast throw.
            if (lambdaExpression.Body is UnaryExpression)
            {
                var unaryExpression = (UnaryExpression)lambdaExpression.Body;
                memberExpression = (MemberExpression)unaryExpression.Operand;
            }
            else
            {
                memberExpression = (MemberExpression)lambdaExpression.Body;
            }

            return memberExpression.Member;
        }
    }
}
