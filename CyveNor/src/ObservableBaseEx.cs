/*
 * Turns a lambda such as x => x.Name into the member name "Name" and raises a property-changed
 * notification for that name on the observable object. This lets callers name a property with a
 * lambda instead of a string literal. One overload serves NotifyBase types and the other serves
 * TypedViewModelBase types.
 */
using System;
using System.Linq.Expressions;
using CyveNor.BaseClasses;
using CyveNor.Interfaces;

namespace CyveNor
{
    public static class ObservableBaseEx
    {
        /// <summary>
        /// Accepts a plain member access or one wrapped in a conversion, such as a value-type
        /// property boxed to object. Any other expression throws NotImplementedException. Only the
        /// last member is returned, so x =&gt; x.A.B gives "B".
        /// </summary>
        static public string GetPropertyName<T, TProperty>(this T owner, Expression<Func<T, TProperty>> expression)
        {
            var body = expression.Body as MemberExpression;
            if (body == null)
            {
                var ubody = expression.Body as UnaryExpression;
                if (ubody == null)
                {
                    throw new NotImplementedException();
                }
                body = ubody.Operand as MemberExpression;
                if (body == null)
                {
                    throw new NotImplementedException();
                }
            }
            return body.Member.Name;
        }

        static public void RaisePropertyChanged<T, TProperty>(this T observableBase,
            Expression<Func<T, TProperty>> expression)
            where T : NotifyBase
        {
            var name = observableBase.GetPropertyName(expression);

            observableBase.RaisePropertyChanged(name);
        }

        /// <summary>
        /// TRepository cannot be inferred from the arguments, so callers must give all three type
        /// arguments explicitly.
        /// </summary>
        static public void RaisePropertyChanged<TRepository, T, TProperty>(this T observableBase,
            Expression<Func<T, TProperty>> expression)
            where T : TypedViewModelBase<TRepository>
            where TRepository : class, IBaseRepository
        {
            var name = observableBase.GetPropertyName(expression);

            observableBase.RaisePropertyChanged(name);
        }
    }
}
