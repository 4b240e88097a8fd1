/*
 * Converts between components and ComponentData<TData> wrappers. The value itself goes through an
 * IDataConverter, fetched from the service locator on first use. A null on either side maps to
 * null or to the default component. Subclasses can override how the status is chosen and how a
 * component is created.
 */
using System;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Loading;

namespace velneNex.Umbrella.Data.Mapping
{
    public abstract class ComponentDataConverter : Injectable, IComponentDataConverter
    {
        private IDataConverter valueConverter;

        protected IDataConverter ValueConverter
        {
            get { return Lazy.Get(ref valueConverter, () => ServiceLocator.GetInstance<IDataConverter>()); }
        }

        public virtual ComponentData<TData> ToData<TComponent, TData>(TComponent component, LoadSchema schema)
        {
            if (component == null)
            {
                return null;
            }

            return new ComponentData<TData>
                   {
                       Status = GetStatus(component),
                       Value = ValueConverter.ToData<TComponent, TData>(component, schema)
                   };
        }

        public virtual TComponent ToComponent<TComponent, TData>(ComponentData<TData> data)
        {
            return data == null ? default(TComponent) : CreateComponent<TComponent, TData>(data);
        }

        /// <summary>
        /// The base converter knows nothing of the component's changes, so the status is left to
        /// be worked out later.
        /// </summary>
        protected virtual DataStatus GetStatus<TComponent>(TComponent component)
        {
            return DataStatus.None;
        }

        protected virtual TComponent CreateComponent<TComponent, TData>(ComponentData<TData> data)
        {
            // TComponent needs a public parameterless constructor, or Activator throws; the empty
            // component is then filled from data.Value.
            var component = Activator.CreateInstance<TComponent>();
            ValueConverter.ToComponent(component, data.Value);
            return component;
        }
    }
}
