using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Loading;

namespace velneNex.Umbrella.Data.Mapping
{
    /// <summary>
    /// Maps an object's values onto its data object and back, property by property of the same
    /// name: scalars are copied, components and references go through the component and entity
    /// converters, and arrays of references fill the object's collections.
    /// </summary>
    public abstract class DataConverter : Injectable, IDataConverter
    {
        private IComponentDataConverter componentConverter;
        private IEntityDataConverter entityConverter;

        protected IComponentDataConverter ComponentConverter
        {
            get { return Lazy.Get(ref componentConverter, () => ServiceLocator.GetInstance<IComponentDataConverter>()); }
        }

        protected IEntityDataConverter EntityConverter
        {
            get { return Lazy.Get(ref entityConverter, () => ServiceLocator.GetInstance<IEntityDataConverter>()); }
        }

        /// <summary>
        /// Components are always mapped with their owner. References the schema does not load are
        /// given by key only, and collections it does not load are left out.
        /// </summary>
        public virtual TData ToData<TComponent, TData>(TComponent component, LoadSchema schema)
        {
            var data = Activator.CreateInstance<TData>();

            foreach (var descriptor in PropertyProvider.GetScalarProperties(data))
            {
                var member = FindMember(component, descriptor.MemberInfo.Name);
                if (member != null)
                {
                    descriptor.SetValue(data, member.GetValue(component, null));
                }
            }

            foreach (var descriptor in PropertyProvider.GetComponentProperties(data).Concat(PropertyProvider.GetReferenceProperties(data)))
            {
                var member = FindMember(component, descriptor.MemberInfo.Name);
                var value = member == null ? null : member.GetValue(component, null);
                if (value == null)
                {
                    continue;
                }

                var dataType = GetDataType(descriptor.Type);
                descriptor.SetValue(data, typeof(Entity).IsAssignableFrom(member.PropertyType)
                    ? Invoke("EntityToData", member.PropertyType, dataType, value, FindSchema(schema, descriptor))
                    : Invoke("ComponentToData", member.PropertyType, dataType, value, schema));
            }

            foreach (var descriptor in PropertyProvider.GetCollectionProperties(data))
            {
                var member = FindMember(component, descriptor.MemberInfo.Name);
                var memberSchema = member == null ? null : FindSchema(schema, descriptor);
                var items = memberSchema == null ? null : member.GetValue(component, null);
                if (items == null)
                {
                    continue;
                }

                descriptor.SetValue(data, Invoke("CollectionToData", GetItemType(member.PropertyType), GetDataType(descriptor.Type.GetElementType()), items, memberSchema));
            }

            return data;
        }

        /// <summary>
        /// Data members left null are not applied, so the object keeps what it has there.
        /// </summary>
        public virtual void ToComponent<TComponent, TData>(TComponent component, TData data)
        {
            foreach (var descriptor in PropertyProvider.GetScalarProperties(data))
            {
                var member = FindMember(component, descriptor.MemberInfo.Name);
                if (member != null && member.CanWrite)
                {
                    member.SetValue(component, descriptor.GetValue(data), null);
                }
            }

            foreach (var descriptor in PropertyProvider.GetComponentProperties(data).Concat(PropertyProvider.GetReferenceProperties(data)))
            {
                var member = FindMember(component, descriptor.MemberInfo.Name);
                var value = descriptor.GetValue(data);
                if (member == null || !member.CanWrite || value == null)
                {
                    continue;
                }

                var dataType = GetDataType(descriptor.Type);
                member.SetValue(component, typeof(Entity).IsAssignableFrom(member.PropertyType)
                    ? Invoke("DataToEntity", member.PropertyType, dataType, value)
                    : Invoke("DataToComponent", member.PropertyType, dataType, value), null);
            }

            foreach (var descriptor in PropertyProvider.GetCollectionProperties(data))
            {
                var member = FindMember(component, descriptor.MemberInfo.Name);
                var items = descriptor.GetValue(data);
                var entityItems = member == null || items == null ? null : member.GetValue(component, null);
                if (entityItems == null)
                {
                    continue;
                }

                Invoke("MapCollection", GetItemType(member.PropertyType), GetDataType(descriptor.Type.GetElementType()), entityItems, items);
            }
        }

        /// <summary>
        /// The schema to load the member with, or null not to load it. A schema names no member of
        /// its own, so the base loads none.
        /// </summary>
        protected virtual LoadSchema FindSchema(LoadSchema schema, IValueMemberDescriptor descriptor)
        {
            return null;
        }

        /// <summary>
        /// Adds the entity of each data item that the collection does not hold yet.
        /// </summary>
        protected virtual void MapCollection<TRelatedEntity, TRelatedData>(ICollection<TRelatedEntity> entityItems, IEnumerable<EntityData<TRelatedData>> dataItems)
            where TRelatedEntity : Entity
        {
            foreach (var dataItem in dataItems)
            {
                var entity = EntityConverter.ToEntity<TRelatedEntity, TRelatedData>(dataItem);
                if (entity != null && !entityItems.Contains(entity))
                {
                    MapCollectionItem(entityItems, entity, dataItem);
                }
            }
        }

        protected virtual void MapCollectionItem<TRelatedEntity, TRelatedData>(ICollection<TRelatedEntity> entityItems, TRelatedEntity entity, EntityData<TRelatedData> dataItem)
            where TRelatedEntity : Entity
        {
            entityItems.Add(entity);
        }

        /// <summary>
        /// Runs the action as one edit of the entity when it supports editing.
        /// </summary>
        protected void Edit(object entity, Action action)
        {
            var editable = entity as IEditableObject;
            if (editable != null)
            {
                editable.BeginEdit();
            }

            action();

            if (editable != null)
            {
                editable.EndEdit();
            }
        }

        private EntityData<TData> EntityToData<TEntity, TData>(TEntity entity, LoadSchema schema)
            where TEntity : Entity
        {
            return EntityConverter.ToData<TEntity, TData>(entity, schema);
        }

        private ComponentData<TData> ComponentToData<TComponent, TData>(TComponent component, LoadSchema schema)
        {
            return ComponentConverter.ToData<TComponent, TData>(component, schema);
        }

        private EntityData<TData>[] CollectionToData<TEntity, TData>(IEnumerable entities, LoadSchema schema)
            where TEntity : Entity
        {
            return entities.Cast<TEntity>().Select(x => EntityConverter.ToData<TEntity, TData>(x, schema)).ToArray();
        }

        /// <summary>
        /// A reference sent as plain component data carries no key, so it gives a new entity.
        /// </summary>
        private TEntity DataToEntity<TEntity, TData>(ComponentData<TData> data)
            where TEntity : Entity
        {
            var entityData = data as EntityData<TData> ?? new EntityData<TData> { Status = data.Status, Value = data.Value };
            return EntityConverter.ToEntity<TEntity, TData>(entityData);
        }

        private TComponent DataToComponent<TComponent, TData>(ComponentData<TData> data)
        {
            return ComponentConverter.ToComponent<TComponent, TData>(data);
        }

        /// <summary>
        /// Calls one of the generic methods above, or MapCollection, for types known only at run
        /// time.
        /// </summary>
        private object Invoke(string methodName, Type first, Type second, params object[] arguments)
        {
            return typeof(DataConverter)
                .GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic)
                .MakeGenericMethod(first, second)
                .Invoke(this, arguments);
        }

        private static PropertyInfo FindMember(object component, string name)
        {
            return component.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(x => x.Name == name && x.CanRead && x.GetIndexParameters().Length == 0);
        }

        /// <summary>
        /// The TData of a ComponentData&lt;TData&gt; or EntityData&lt;TData&gt; type.
        /// </summary>
        private static Type GetDataType(Type dataType)
        {
            while (!dataType.IsGenericType || dataType.GetGenericTypeDefinition() != typeof(ComponentData<>))
            {
                dataType = dataType.BaseType;
            }

            return dataType.GetGenericArguments()[0];
        }

        private static Type GetItemType(Type collectionType)
        {
            return collectionType.GetInterfaces()
                .Concat(new[] { collectionType })
                .First(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .GetGenericArguments()[0];
        }
    }
}
