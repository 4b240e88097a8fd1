/*
 * Registers WPF dependency properties and attached properties from a lambda that selects the
 * static DependencyProperty field. The registered name comes from the field name with its
 * "Property" suffix removed, and the owner type comes from the field's declaring type. The public
 * Register and RegisterAttached overloads differ only in the attached flag and the kind of change
 * callback. The private InternalRegister overloads wrap that callback in PropertyMetadata. Every
 * path ends in InternalPropertyFactory, which checks the selector and performs the registration.
 */
namespace velneNex.Umbrella.Presentation
{
    using System;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Windows;
    
    /// <summary>
    /// These Register() factory methods allow you to avoid typos or other common bugs when using the DependencyProperty.Register method directly. 
    /// For example
    /// DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(object), typeof(NicerTreeView));
    /// repeats the property name as a string, where a typo is easy to miss; using the factory avoids this type of common mistake
    /// and still does the same work under the covers - making the call above:
    /// DependencyProperty SelectedValueProperty = DependencyPropertyFactory.Register<object>(()=>SelectedValueProperty);
    /// In this example, the anonymous function just Selects the static field - in this case SelectedValueProperty.
    /// 
    /// In addition, since the field type is DependencyProperty, it adds type safety while providing an optional default value
    /// parameter and PropertyChanged callback via the PropertyMetadata type.
    /// </summary>
    public static class DependencyPropertyFactory
    {
        /// <summary>
        /// Passes null metadata, so this overload supplies neither a default value nor a change
        /// callback.
        /// </summary>
        public static DependencyProperty Register<T>(Expression<Func<DependencyProperty>> propertySelector)
        {
            return InternalPropertyFactory<T>(propertySelector, null, false);
        }
        /// <summary>
        /// Same as Register except for the attached flag, which routes the call to
        /// DependencyProperty.RegisterAttached.
        /// </summary>
        public static DependencyProperty RegisterAttached<T>(Expression<Func<DependencyProperty>> propertySelector)
        {
            return InternalPropertyFactory<T>(propertySelector, null, true);
        }

        public static DependencyProperty Register<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue)
        {
            return InternalRegister<T>(propertySelector, defaultValue, false);
        }
        public static DependencyProperty RegisterAttached<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue)
        {
            return InternalRegister<T>(propertySelector, defaultValue, true);
        }
        /// <summary>
        /// Fallback shared by every callback overload: it builds metadata that holds only the
        /// default value and no change handler.
        /// </summary>
        private static DependencyProperty InternalRegister<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue, bool isAttachedProperty)
        {
            return InternalPropertyFactory<T>(propertySelector, new PropertyMetadata(defaultValue), isAttachedProperty);
        }

        public static DependencyProperty Register<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue, Action<object> callback)
        {
            return InternalRegister(propertySelector, defaultValue, callback, false);
        }
        public static DependencyProperty RegisterAttached<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue, Action<object> callback)
        {
            return InternalRegister(propertySelector, defaultValue, callback, true);
        }
        private static DependencyProperty InternalRegister<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue, Action<object> callback, bool isAttachedProperty)
        {
            // A null callback is not an error here; the call falls back to the default-value-only
            // registration, so no handler that would invoke a null delegate is installed.
            if (null == callback)
                return InternalRegister<T>(propertySelector, defaultValue, isAttachedProperty);

            // The WPF handler's event args are discarded; the callback receives only the object
            // whose value changed.
            var metadata = new PropertyMetadata(defaultValue, (obj, e) => { callback(obj); });
            return InternalPropertyFactory<T>(propertySelector, metadata, isAttachedProperty);
        }

        public static DependencyProperty Register<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue, Action<object, T> callback)
        {
            return InternalRegister(propertySelector, defaultValue, callback, false);
        }
        public static DependencyProperty RegisterAttached<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue, Action<object, T> callback)
        {
            return InternalRegister(propertySelector, defaultValue, callback, true);
        }
        private static DependencyProperty InternalRegister<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue, Action<object, T> callback, bool isAttachedProperty)
        {
            if (null == callback)
                return InternalRegister<T>(propertySelector, defaultValue, isAttachedProperty);

            // The new value arrives boxed as object and is cast back to T. The ?? turns a null
            // into default(T) first, so for T = int a null becomes 0 instead of failing to unbox.
            var metadata = new PropertyMetadata(defaultValue, (obj, e) => { callback(obj, (T)(e.NewValue ?? default(T))); });
            return InternalPropertyFactory<T>(propertySelector, metadata, isAttachedProperty);
        }

        public static DependencyProperty Register<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue, Action<object, T, T> callback)
        {
            return InternalRegister(propertySelector, defaultValue, callback, false);
        }
        public static DependencyProperty RegisterAttached<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue, Action<object, T, T> callback)
        {
            return InternalRegister(propertySelector, defaultValue, callback, true);
        }
        private static DependencyProperty InternalRegister<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue, Action<object, T, T> callback, bool isAttachedProperty)
        {
            if (null == callback)
                return InternalRegister<T>(propertySelector, defaultValue, isAttachedProperty);

            var metadata = new PropertyMetadata(defaultValue, (obj, e) => { 
                // The old and new values are both unboxed the same way, so for T = int a null old
                // value reaches the callback as 0.
                var o = (T)(e.OldValue ?? default(T));
                var n = (T)(e.NewValue ?? default(T));
                callback(obj, o, n); 
            });
            return InternalPropertyFactory<T>(propertySelector, metadata, isAttachedProperty);
        }

        public static DependencyProperty Register<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue, DependencyPropertyObserver<T> dependencyObserver)
        {
            return InternalRegister(propertySelector, defaultValue, dependencyObserver, false);
        }
        public static DependencyProperty RegisterAttached<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue, DependencyPropertyObserver<T> dependencyObserver)
        {
            return InternalRegister(propertySelector, defaultValue, dependencyObserver, true);
        }
        private static DependencyProperty InternalRegister<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue, DependencyPropertyObserver<T> dependencyObserver, bool isAttachedProperty)
        {
            if (null == dependencyObserver)
                return InternalRegister<T>(propertySelector, defaultValue, isAttachedProperty);

            // Each change is pushed into the observer as a DependencyPropertyChanged record. The
            // cast is needed because DependencyPropertyObserver implements OnNext explicitly. One
            // observer receives changes from every instance that uses this property, and Sender
            // tells those instances apart.
            var metadata = new PropertyMetadata(defaultValue, (obj, e) => ((IObserver<DependencyPropertyChanged<T>>)dependencyObserver).OnNext(new DependencyPropertyChanged<T>
                {
                    Sender = obj, 
                    OldValue = (T)e.OldValue, 
                    NewValue = (T)e.NewValue
                }));
            return InternalPropertyFactory<T>(propertySelector, metadata, isAttachedProperty);
        }

        private static DependencyProperty InternalPropertyFactory<T>(Expression<Func<DependencyProperty>> propertySelector, PropertyMetadata metadata, bool isAttachedProperty)
        {
            // The lambda is never invoked; only its expression tree is read. That is why
            // ()=>SelectedValueProperty works inside the field's own initializer, before the field
            // has a value.
            var memberExpression = propertySelector.Body as MemberExpression;
            if (memberExpression == null)
                throw new ArgumentException("You must pass a lambda selector of type ()=>MyDependencyProperty", "propertySelector");

            // A lambda that selects a static property instead of a field yields a PropertyInfo, so
            // it is rejected here.
            var fi = memberExpression.Member as FieldInfo;
            if (fi == null)
                throw new ArgumentException("The matched member must be a field", "propertySelector");

            if (!fi.IsStatic)
                throw new ArgumentException("The matched member must be static", "propertySelector");

            // The type must match exactly, so a field declared as object is rejected even if it
            // would hold a DependencyProperty.
            if (fi.FieldType != typeof(DependencyProperty))
                throw new ArgumentException("The selected property must be of type DependencyProperty, not " + fi.FieldType.FullName, "propertySelector");

            // The declaring type becomes the owner type, so the field has to live in the class
            // that owns the property.
            var declaringType = memberExpression.Member.DeclaringType;
            var name = memberExpression.Member.Name;
            // The length check requires at least one character before the suffix, so a field named
            // just "Property" is rejected.
            if (!name.EndsWith("Property") || name.Length < 9)    // 'Property' is 8 letters
                throw new Exception("The property name MUST end with 'Property'.");
            // Removes the 8-letter suffix: "SelectedValueProperty" (21 characters) becomes
            // "SelectedValue" (13 characters).
            name = name.Substring(0, name.Length - 8);

            // The registered value type is T, not the field's type, so the generic argument chosen
            // by the caller decides what values the property accepts.
            if (!isAttachedProperty)
                return DependencyProperty.Register(name, typeof(T), declaringType, metadata);
            return DependencyProperty.RegisterAttached(name, typeof(T), declaringType, metadata);
        }
    }
}
