/*
 * Base for objects that write a localized string into one property of a target element. Init
 * stores the target, property name, prefix and resource name, then asks the subclass through
 * InnerInit whether it supports that property. SetValue forwards strings to InnerSetValue.
 */
using System;
using System.Windows;
using System.Xaml;
using System.Windows.Controls;

using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Views.Localization
{
    internal abstract class LocalizationValueDesciptor
    {
        internal virtual bool Init(DependencyObject target, string propertyName, string prefix, string resourceName)
        {
            Target = target;
            PropertyName = propertyName;
            Prefix = prefix;
            ResourceName = resourceName;

            // The properties are assigned before InnerInit runs because subclasses read them
            // there, for example to check PropertyName.
            return InnerInit();
        }

        internal abstract bool InnerInit();
        internal abstract void InnerSetValue(string value);

        public string Prefix { get; private set; }
        public string ResourceName { get; private set; }
        public string PropertyName { get; private set; }
        public DependencyObject Target { get; private set; }

        public virtual void SetValue(string value)
        {
            InnerSetValue(value);
        }

        [Obsolete("Only use in DEBUG mode")]
        public abstract string GetValue();

        public override string ToString()
        {
            // Produces diagnostic text of the form prefix/property:resource.
            return "{0}/{1}:{2}".InvariantCultureFormat(Prefix, PropertyName, ResourceName);
        }
    }
}
