using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace GUISDK.Helpers
{
    /// <summary>
    /// The client's view models' base: a property keeps its value here by its name (NotifyPropertyGet/NotifyPropertySet),
    /// and setting a new value tells the bound views (PropertyChanged).
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The property's value; its type's default while none was set.</summary>
        protected T NotifyPropertyGet<T>(Expression<Func<T>> property)
        {
            object value;
            return _values.TryGetValue(GetName(property), out value) ? (T)value : default(T);
        }

        protected void NotifyPropertySet<T>(Expression<Func<T>> property, T value)
        {
            var name = GetName(property);
            object oldValue;
            if (_values.TryGetValue(name, out oldValue) && Equals(oldValue, value))
                return;
            _values[name] = value;
            OnPropertyChanged(name);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static string GetName<T>(Expression<Func<T>> property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }
    }
}
