using System;
using System.Linq.Expressions;
using System.Windows;

namespace velneNex.Umbrella.Views
{
    /// <summary>
    /// Provides a factory for generating DependencyProperties through lambda expressions,
    /// rather than through magic strings, making WPF dependency properties refactor-friendly.
    /// </summary>
    public static class DependencyPropertyFactory
    {
        /// <summary>
        /// Registers a dependency property with the specified property name, property type, owner type, and property metadata, and returns a
        /// dependency property identifier that can be used in various operations.
        /// </summary>
        /// <typeparam name="T">The property type to register for the dependency property.</typeparam>
        /// <param name="propertySelector">An expression that contains the static field for a dependency property, in the form <c>()=>DependencyFieldName</c>.</param>
        public static DependencyProperty Register<T>(Expression<Func<DependencyProperty>> propertySelector)
        {
            // Passes null metadata, so WPF applies its own defaults and the property starts at
            // default(T).
            return InternalPropertyFactory<T>(propertySelector, null, false);
        }

        /// <summary>
        /// Same as Register, but the property is registered as attached on the field's declaring
        /// type.
        /// </summary>
        public static DependencyProperty RegisterAttached<T>(Expression<Func<DependencyProperty>> propertySelector)
        {
            return InternalPropertyFactory<T>(propertySelector, null, true);
        }

        /// <summary>
        /// Registers a dependency property with the specified property name, property type, owner type, and property metadata, and returns a
        /// dependency property identifier that can be used in various operations.
        /// </summary>
        public static DependencyProperty Register<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue)
        {
            return InternalRegister<T>(propertySelector, defaultValue, false);
        }

        public static DependencyProperty RegisterAttached<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue)
        {
            return InternalRegister<T>(propertySelector, defaultValue, true);
        }

        /// <summary>
        /// All overloads with a default value end here or in a callback variant; the default is
        /// boxed into PropertyMetadata.
        /// </summary>
        private static DependencyProperty InternalRegister<T>(Expression<Func<DependencyProperty>> propertySelector, T defaultValue, bool isAttachedProperty)
        {
            return InternalPropertyFactory<T>(propertySelector, new PropertyMetadata(defaultValue), isAttachedProperty);
        }

        /// <summary>
        /// Registers a dependency property with the specified property name, property type, owner type, and property metadata, and returns a
        /// dependency property identifier that can be used in various operations.
        /// </summary>
        public static DependencyProperty Register<T>(
            Expression<Func<DependencyProperty>> propertySelector,
            T defaultValue,
            Action<object> callback)
        {
            return InternalRegister<T>(propertySelector, defaultValue, callback, false);
        }

        public static DependencyProperty RegisterAttached<T>(
            Expression<Func<DependencyProperty>> propertySelector,
            T defaultValue,
            Action<object> callback)
        {
            return InternalRegister<T>(propertySelector, defaultValue, callback, true);
        }

        private static DependencyProperty InternalRegister<T>(
            Expression<Func<DependencyProperty>> propertySelector,
            T defaultValue,
            Action<object> callback,
            bool isAttachedProperty)
        {
            // A null callback falls back to plain default-value registration rather than wrapping
            // a null delegate.
            if (callback == null)
            {
                return InternalRegister<T>(propertySelector, defaultValue, isAttachedProperty);
            }

            // Only the owning object is passed on; old and new values are dropped.
            var metadata = new PropertyMetadata(defaultValue, (obj, e) => callback(obj));
            return InternalPropertyFactory<T>(propertySelector, metadata, isAttachedProperty);
        }

        /// <summary>
        /// Registers a dependency property with the specified property name, property type, owner type, and property metadata, and returns a
        /// dependency property identifier that can be used in various operations.
        /// </summary>
        public static DependencyProperty Register<T>(
            Expression<Func<DependencyProperty>> propertySelector,
            T defaultValue,
            Action<object, T> callback)
        {
            return InternalRegister<T>(propertySelector, defaultValue, callback, false);
        }

        public static DependencyProperty RegisterAttached<T>(
            Expression<Func<DependencyProperty>> propertySelector,
            T defaultValue,
            Action<object, T> callback)
        {
            return InternalRegister<T>(propertySelector, defaultValue, callback, true);
        }

        private static DependencyProperty InternalRegister<T>(
            Expression<Func<DependencyProperty>> propertySelector,
            T defaultValue,
            Action<object, T> callback,
            bool isAttachedProperty)
        {
            if (callback == null)
            {
                return InternalRegister<T>(propertySelector, defaultValue, isAttachedProperty);
            }

            // A null NewValue is replaced by default(T), so for a value type T the callback never
            // receives a null cast.
            var metadata = new PropertyMetadata(defaultValue, (obj, e) => callback(obj, (T)(e.NewValue ?? (object)default(T))));
            return InternalPropertyFactory<T>(propertySelector, metadata, isAttachedProperty);
        }

        /// <summary>
        /// Registers a dependency property with the specified property name, property type, owner type, and property metadata, and returns a
        /// dependency property identifier that can be used in various operations.
        /// </summary>
        public static DependencyProperty Register<T>(
            Expression<Func<DependencyProperty>> propertySelector,
            T defaultValue,
            Action<object, T, T> callback)
        {
            return InternalRegister<T>(propertySelector, defaultValue, callback, false);
        }

        public static DependencyProperty RegisterAttached<T>(
            Expression<Func<DependencyProperty>> propertySelector,
            T defaultValue,
            Action<object, T, T> callback)
        {
            return InternalRegister<T>(propertySelector, defaultValue, callback, true);
        }

        private static DependencyProperty InternalRegister<T>(
            Expression<Func<DependencyProperty>> propertySelector,
            T defaultValue,
            Action<object, T, T> callback,
            bool isAttachedProperty)
        {
            // Null callback degrades to default-value-only registration, as in the other
            // overloads.
            if (callback == null)
            {
                return InternalRegister<T>(propertySelector, defaultValue, isAttachedProperty);
            }

            // Old and new values are both mapped from null to default(T) before the cast, so the
            // callback gets (sender, old, new) in that order.
            return InternalPropertyFactory<T>(propertySelector, new PropertyMetadata(defaultValue, (obj, e) => callback(obj, (T)(e.OldValue ?? (object)default(T)), (T)(e.NewValue ?? (object)default(T)))), isAttachedProperty);
        }

        public static DependencyProperty Register<T>(
            Expression<Func<DependencyProperty>> propertySelector,
            T defaultValue,
            IObservable<DependencyPropertyChanged<T>> dependencyObserver)
        {
            return InternalRegister<T>(propertySelector, defaultValue, dependencyObserver, false);
        }

        public static DependencyProperty RegisterAttached<T>(
            Expression<Func<DependencyProperty>> propertySelector,
            T defaultValue,
            IObservable<DependencyPropertyChanged<T>> dependencyObserver)
        {
            return InternalRegister<T>(propertySelector, defaultValue, dependencyObserver, true);
        }

        /// <summary>
        /// The observable must also implement IObserver, as DependencyPropertyObserver does;
        /// changes are pushed into it as OnNext.
        /// </summary>
        private static DependencyProperty InternalRegister<T>(
            Expression<Func<DependencyProperty>> propertySelector,
            T defaultValue,
            IObservable<DependencyPropertyChanged<T>> dependencyObserver,
            bool isAttachedProperty)
        {
            if (dependencyObserver == null)
            {
                return InternalRegister<T>(propertySelector, defaultValue, isAttachedProperty);
            }

            var metadata = new PropertyMetadata(defaultValue, (sender, args) =>
            {
                // The cast runs on each change, not at registration, so an observable that is not
                // also an observer is only rejected when the property first changes.
                var dependencyObserverInternal = (IObserver<DependencyPropertyChanged<T>>)dependencyObserver;
                var change = new DependencyPropertyChanged<T>
                {
                    Sender = sender,
                    OldValue = (T)args.OldValue,
                    NewValue = (T)args.NewValue,
                };
                dependencyObserverInternal.OnNext(change);
            });

            return InternalPropertyFactory<T>(propertySelector, metadata, isAttachedProperty);
        }

        /// <summary>
        /// The selector must be exactly ()=&gt;SomeField; the field's declaring type becomes the
        /// owner and its name minus "Property" becomes the registered name.
        /// </summary>
        private static DependencyProperty InternalPropertyFactory<T>(Expression<Func<DependencyProperty>> propertySelector, PropertyMetadata metadata, bool isAttachedProperty)
        {
            // A lambda whose body is a call, constant or conversion has no MemberExpression and is
            // rejected here.
            var memberExpression = propertySelector.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException("You must pass a lambda selector of type ()=>MyDependencyProperty", "propertySelector");
            }

            // Get our member field
            var memberFieldInfo = memberExpression.Member as System.Reflection.FieldInfo;
            // Make sure we're working with a field, since dependency properties are fields
            if (memberFieldInfo == null)
            {
                throw new ArgumentException("The matched member must be a field", "propertySelector");
            }

            // Make sure the field is static
            if (!memberFieldInfo.IsStatic)
            {
                throw new ArgumentException("The matched member must be static", "propertySelector");
            }

            // Make sure the field's type is DependencyProperty
            if (memberFieldInfo.FieldType != typeof(DependencyProperty))
            {
                throw new ArgumentException("The selected property must be of type DependencyProperty, not " + memberFieldInfo.FieldType.FullName, "propertySelector");
            }

            // The owner is the declaring type of the field, so registering from a base-class field
            // makes the base class the owner.
            var ownerType = memberExpression.Member.DeclaringType;
            var propertyName = memberExpression.Member.Name;
            // Make sure we have a Fooproperty
            if (!propertyName.EndsWith("Property") || propertyName.Length < 9)
            {
                throw new ArgumentException("The property name MUST end with 'Property'.", "propertySelector");
            }

            // Trim the "Property" suffix from the property name
            propertyName = propertyName.Substring(0, propertyName.Length - 8);

            // Register our property
            return isAttachedProperty
                       ? DependencyProperty.RegisterAttached(propertyName, typeof(T), ownerType, metadata)
                       : DependencyProperty.Register(propertyName, typeof(T), ownerType, metadata);
        }
    }
}
