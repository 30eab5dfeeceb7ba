using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace GUISDK.Helpers
{
    /// <summary>
    /// Base of the client screens' view models: a property kept by the base (NotifyPropertyGet/NotifyPropertySet, named
    /// by the property's expression) tells the bound views when its value changes.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The property's value; its type's default until it is set.</summary>
        protected T NotifyPropertyGet<T>(Expression<Func<T>> property)
        {
            object value;
            return _values.TryGetValue(GetName(property), out value) ? (T)value : default(T);
        }

        /// <summary>Keeps the value and raises PropertyChanged when it differs from the kept one.</summary>
        protected void NotifyPropertySet<T>(Expression<Func<T>> property, T value)
        {
            var name = GetName(property);
            object old;
            if (_values.TryGetValue(name, out old) && Equals(old, value))
                return;
            _values[name] = value;
            OnPropertyChanged(name);
        }

        private readonly Dictionary<string, string> _invalidProperties = new Dictionary<string, string>();

        /// <summary>No property is marked invalid.</summary>
        public bool AreAllPropertiesValid
        {
            get { return _invalidProperties.Count == 0; }
        }

        /// <summary>The property's validation error, null when it is valid (by name, as a view reads it).</summary>
        public string this[string propertyName]
        {
            get
            {
                string error;
                return _invalidProperties.TryGetValue(propertyName, out error) ? error : null;
            }
        }

        /// <summary>Raised when a property is marked valid or invalid and AreAllPropertiesValid may have changed (091's settings views).</summary>
        public event Action AreAllPropertiesValidChanged;

        protected void MarkPropertyValid<T>(Expression<Func<T>> property)
        {
            if (_invalidProperties.Remove(GetName(property)))
            {
                OnPropertyChanged(nameof(AreAllPropertiesValid));
                AreAllPropertiesValidChanged?.Invoke();
            }
        }

        /// <summary>Marks the property invalid with the message the view shows (empty when none is given).</summary>
        protected void MarkPropertyInvalid<T>(Expression<Func<T>> property, string message = null)
        {
            var name = GetName(property);
            bool wasValid = !_invalidProperties.ContainsKey(name);
            _invalidProperties[name] = message ?? string.Empty;
            if (wasValid)
            {
                OnPropertyChanged(nameof(AreAllPropertiesValid));
                AreAllPropertiesValidChanged?.Invoke();
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static string GetName<T>(Expression<Func<T>> property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }
    }
}
