using System;
using System.Linq.Expressions;

namespace Telvonex.UI.Mvvm.Validation
{
    public static class ValidationExtensions
    {
        /// <summary>
        /// Registers rules for the property the expression names, e.g. () => OutputPath; the
        /// property is validated now and on every change, and the errors of the broken rules
        /// show on it.
        /// </summary>
        public static void RegisterValidators<T>(this ViewModelBase viewModel, Expression<Func<T>> property, params IValidationRule[] rules)
        {
            viewModel.AddValidationRules(((MemberExpression)property.Body).Member.Name, rules);
        }
    }
}
