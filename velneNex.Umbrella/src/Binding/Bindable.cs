using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using velneNex.Umbrella.Dependencies;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Validation;

namespace velneNex.Umbrella.Binding
{
    /// <summary>
    /// Base for objects bound to views: properties raise PropertyChanged when set, computed values
    /// are cached until invalidated, and registered dependent properties are refreshed with the
    /// properties they depend on.
    /// </summary>
    public abstract class Bindable : Validatable, INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private bool hasValues;
        private IDependencyFactory dependencyFactory;
        private PropertyDependencies dependencies;

        public event PropertyChangedEventHandler PropertyChanged;

        public IDependencyFactory DependencyFactory
        {
            get { return Lazy.Get(ref dependencyFactory, () => ServiceLocator.GetInstance<IDependencyFactory>()); }
        }

        public PropertyDependencies Dependencies
        {
            get { return Lazy.Get(ref dependencies, () => new PropertyDependencies()); }
        }

        /// <summary>
        /// True until a property has been changed through SetValue.
        /// </summary>
        protected bool IsEmpty
        {
            get { return !hasValues; }
        }

        /// <summary>
        /// Stores the value and notifies, unless it equals the current one. Returns whether it
        /// changed.
        /// </summary>
        protected bool SetValue<T>(Expression<Func<T>> selector, ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            hasValues = true;
            OnValueChanged();
            OnPropertyChanged(selector);
            return true;
        }

        /// <summary>
        /// The value the factory made on the first read since the property was last invalidated.
        /// </summary>
        protected virtual T GetValue<T>(Expression<Func<T>> selector, Func<T> factory)
        {
            return (T)values.FindOrCreate(selector.GetMemberName(), () => factory());
        }

        public virtual void Invalidate<T>(Expression<Func<T>> selector)
        {
            Invalidate(selector.GetMemberName());
        }

        /// <summary>
        /// Drops every cached value and tells that all properties changed.
        /// </summary>
        public virtual void Invalidate()
        {
            values.Clear();
            OnPropertyChanged();
        }

        protected virtual void OnValueChanged()
        {
        }

        /// <summary>
        /// Tells that all properties changed.
        /// </summary>
        protected void OnPropertyChanged()
        {
            OnPropertyChanged(string.Empty);
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> selector)
        {
            OnPropertyChanged(selector.GetMemberName());
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }

            if (dependencies != null)
            {
                dependencies.Find(propertyName).ForEach(Invalidate);
            }
        }

        private void Invalidate(string propertyName)
        {
            values.Remove(propertyName);
            OnPropertyChanged(propertyName);
        }
    }
}
