/*
 * Stores view model property values in a dictionary by name, so properties can call Get and Set in
 * their accessors without backing fields. Set stores a changed value, reruns that property's rules
 * and then raises PropertyChanged. AddValidationRules adds rules and checks the current value at
 * once. Errors are kept for a property only while at least one of its rules fails, and these
 * entries drive HasErrors, GetErrors and ErrorsChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Telvonex.UI.Mvvm.Validation;

namespace Telvonex.UI.Mvvm
{
    /// <summary>
    /// Base of the view models: property values are kept by property name, a change raises
    /// PropertyChanged, and a property with registered validation rules reports their errors
    /// through INotifyDataErrorInfo, so a binding to it shows them.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        private readonly Dictionary<string, List<IValidationRule>> validationRules = new Dictionary<string, List<IValidationRule>>();

        private readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors
        {
            // True while any property has a failing rule, since a property whose rules all pass
            // has its entry removed.
            get { return errors.Count > 0; }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            List<string> propertyErrors;
            // A null name, which INotifyDataErrorInfo uses for errors of the whole object, gives
            // no errors here, as does a property that has none.
            return propertyName != null && errors.TryGetValue(propertyName, out propertyErrors) ? propertyErrors : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Called when the view of this view model is loaded.
        /// </summary>
        public virtual void OnLoaded()
        {
        }

        /// <summary>
        /// Called when the view of this view model is unloaded.
        /// </summary>
        public virtual void OnUnloaded()
        {
        }

        protected T Get<T>([CallerMemberName] string propertyName = null)
        {
            object value;
            // A property never set gives default(T), such as 0 or null; a stored value of another
            // type makes the cast throw InvalidCastException.
            return values.TryGetValue(propertyName, out value) ? (T)value : default(T);
        }

        protected void Set<T>(T value, [CallerMemberName] string propertyName = null)
        {
            // The first Set of a property always stores and notifies, even for a value equal to
            // default; a later Set with an equal value does nothing, with no validation and no
            // event.
            if (values.ContainsKey(propertyName) && EqualityComparer<T>.Default.Equals(Get<T>(propertyName), value))
            {
                return;
            }

            values[propertyName] = value;
            // Validation runs before PropertyChanged, so handlers of that event already see the
            // new errors.
            Validate(propertyName, value);
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Tells the view that every property may have changed.
        /// </summary>
        protected void NotifyAllPropertiesChanged()
        {
            // For PropertyChanged, an empty property name stands for all properties.
            OnPropertyChanged(string.Empty);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void AddValidationRules(string propertyName, IEnumerable<IValidationRule> rules)
        {
            List<IValidationRule> propertyRules;
            if (!validationRules.TryGetValue(propertyName, out propertyRules))
            {
                propertyRules = new List<IValidationRule>();
                validationRules[propertyName] = propertyRules;
            }

            propertyRules.AddRange(rules);
            object value;
            // A property not set yet is validated as null.
            values.TryGetValue(propertyName, out value);
            Validate(propertyName, value);
        }

        private void Validate(string propertyName, object value)
        {
            List<IValidationRule> propertyRules;
            if (!validationRules.TryGetValue(propertyName, out propertyRules))
            {
                return;
            }

            // Every rule runs, and the messages keep the order in which the rules were registered.
            var propertyErrors = propertyRules.Where(rule => !rule.Validate(value)).Select(rule => rule.ErrorMessage).ToList();
            if (propertyErrors.Count > 0)
            {
                // ErrorsChanged is raised on every validation that finds errors, even when the
                // messages are the same as before.
                errors[propertyName] = propertyErrors;
            }
            else if (!errors.Remove(propertyName))
            {
                // No errors now and none before, so nothing changed and no event is raised.
                return;
            }

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
