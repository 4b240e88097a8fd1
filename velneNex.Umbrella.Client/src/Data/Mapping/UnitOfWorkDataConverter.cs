/*
 * Extends the data converter for a unit of work: it limits which members are loaded, raises the
 * cache's ItemAdded event for mapped components and collections, and cuts outgoing data down to
 * what changed. ToCoreDataComponent walks a component's nested component and reference properties
 * and pairs each one with the same property of the previous data. Because a nested element type is
 * known only at run time, it recurses through reflection. UpdateStatus sets the status of each
 * node and clears unchanged values, so unchanged parts are dropped or emptied.
 */
namespace velneNex.Umbrella.Client.Data.Mapping
{
    using Entities;
    using velneNex.Umbrella.Data.Mapping;
    using System;
    using System.Collections.Generic;
    using velneNex.Umbrella.Data.Contract;
    using global::Unity;
    using velneNex.Umbrella.Loading;
    using System.Reflection;

    public class UnitOfWorkDataConverter : DataConverter
    {
        [Dependency]
        public IUnitOfWorkCache Cache { get; set; }

        [Dependency]
        public UnitOfWorkStatus Status { get; set; }

        protected override LoadSchema FindSchema(LoadSchema schema, IValueMemberDescriptor descriptor)
        {
            // Only a member literally named Parent whose type is a closed EntityData<> matches.
            // Every other member falls through to the base lookup.
            if (descriptor.MemberInfo.Name == "Parent" && descriptor.Type.IsGenericType && descriptor.Type.GetGenericTypeDefinition() == typeof(EntityData<>))
            {
                // We don't want to load recursively
                return null;
            }

            // When the base finds no schema, the default schema is used, so other members are
            // loaded rather than skipped.
            return base.FindSchema(schema, descriptor) ?? LoadSchema.Default;
        }

        public override void ToComponent<TComponent, TData>(TComponent component, TData data)
        {
            base.ToComponent<TComponent, TData>(component, data);
            // The event fires after the base mapping, so handlers see the filled component.
            this.Cache.OnAdded(component);
        }

        protected override void MapCollection<TRelatedEntity, TRelatedData>(ICollection<TRelatedEntity> entityItems, IEnumerable<EntityData<TRelatedData>> dataItems)
        {
            base.MapCollection<TRelatedEntity, TRelatedData>(entityItems, dataItems);
            // Handlers receive the whole collection once, not each item.
            this.Cache.OnAdded(entityItems);
        }

        protected override void MapCollectionItem<TRelatedEntity, TRelatedData>(ICollection<TRelatedEntity> entityItems, TRelatedEntity entity, EntityData<TRelatedData> dataItem)
        {
            Edit(entity, () => entityItems.Add(entity));
        }

        protected virtual EntityData<TData> GetPreviousEntityData<TData>(Guid id)
        {
            var previousItem = this.Cache.FindData(id);
            return EntityData<TData>.From(previousItem);
        }

        /// <summary>
        /// Reads the member described by dataDescriptor from the data the cache recorded for the
        /// entity. It returns default when nothing was recorded or the recorded value is null.
        /// </summary>
        protected virtual TRelatedData GetPreviousData<TData, TRelatedData>(Entity entity, IValueMemberDescriptor dataDescriptor)
        {
            var previousEntityData = GetPreviousEntityData<TData>(entity.Id);
            if (previousEntityData != null && previousEntityData.Value != null)
            {
                return (TRelatedData)dataDescriptor.GetValue(previousEntityData.Value);
            }
            return default(TRelatedData);
        }

        protected virtual ComponentData<TRelatedData> ToCoreDataComponent<TRelatedData>(ComponentData<TRelatedData> componentData, ComponentData<TRelatedData> previousComponentData)
        {
            if (componentData.Value != null)
            {
                foreach (var property in PropertyProvider.GetComponentProperties(componentData.Value))
                {
                    var propertyData = (ComponentData)property.GetValue(componentData.Value);
                    ComponentData previousPropertyData = null;

                    if (previousComponentData != null && previousComponentData.Value != null)
                    {
                        previousPropertyData = (ComponentData)property.GetValue(previousComponentData.Value);
                    }

                    // The method is found by name among the non-public instance methods, so an
                    // overload with the same name would make this lookup ambiguous.
                    var method = typeof(UnitOfWorkDataConverter).GetMethod("ToCoreDataComponent", BindingFlags.Instance | BindingFlags.NonPublic);

                    // propertyData must be non-null here because GetType is called on it. Its
                    // single generic argument closes the method for the nested type.
                    method = method.MakeGenericMethod(propertyData.GetType().GetGenericArguments()[0]);

                    var value = (ComponentData)method.Invoke(this, new object[] { propertyData, previousPropertyData });

                    // A nested part that came back null because it was Unedited is written back as
                    // null, which removes it from the outgoing data.
                    property.SetValue(componentData.Value, value);
                }

                foreach (var property in PropertyProvider.GetReferenceProperties(componentData.Value))
                {
                    var propertyData = (ComponentData)property.GetValue(componentData.Value);
                    ComponentData previousPropertyData = null;

                    if (previousComponentData != null && previousComponentData.Value != null)
                    {
                        previousPropertyData = (ComponentData)property.GetValue(previousComponentData.Value);
                    }

                    // References go through ToCoreDataReference, which compares keys instead of
                    // walking their contents.
                    var method = typeof(UnitOfWorkDataConverter).GetMethod("ToCoreDataReference", BindingFlags.Instance | BindingFlags.NonPublic);

                    method = method.MakeGenericMethod(propertyData.GetType().GetGenericArguments()[0]);

                    var value = (ComponentData)method.Invoke(this, new object[] { propertyData, previousPropertyData });

                    property.SetValue(componentData.Value, value);
                }
            }

            // Children are reduced first, so a child that became null counts as Unedited when
            // GetNullableStatus compares it with its previous value.
            this.UpdateStatus(componentData, previousComponentData);

            // An unchanged component is dropped, and the caller stores null in its place.
            if (componentData.Status == DataStatus.Unedited)
            {
                return null;
            }

            return componentData;
        }

        protected virtual EntityData<TRelatedData> ToCoreDataReference<TRelatedData>(EntityData<TRelatedData> referenceData, EntityData<TRelatedData> previousReferenceData)
        {
            // Only references with no status yet are checked here; a reference with a preset
            // status goes straight to UpdateStatus.
            if (referenceData.Status == DataStatus.None)
            {
                referenceData.Status = this.Status.GetStatus(referenceData);
                if (referenceData.Status == DataStatus.Unedited)
                {
                    // An unchanged reference is dropped only if it still points to the previous
                    // key. For example, a previous key A and a new key B keeps the reference, so
                    // the new link is sent.
                    if (Object.Equals(referenceData.Key, previousReferenceData != null ? previousReferenceData.Key : null))
                    {
                        return null;
                    }
                }
            }
            // UpdateStatus recomputes Status against the previous reference and overwrites the
            // value set above.
            this.UpdateStatus(referenceData, previousReferenceData);
            return referenceData;
        }

        private void UpdateStatus<TData>(ComponentData<TData> data, ComponentData<TData> previousData)
        {
            // This comparison replaces any status set earlier on the data.
            data.Status = this.Status.GetStatus(data, previousData);

            // A None result is settled by value: null becomes Unedited and anything else becomes
            // Edited.
            if (data.Status == DataStatus.None)
            {
                if (data.Value == null)
                {
                    data.Status = DataStatus.Unedited;
                }
                else
                {
                    data.Status = DataStatus.Edited;
                }
            }

            if (data.Status == DataStatus.Unedited)
            {
                // Unedited data keeps its wrapper but loses its value, so it carries no payload.
                data.Value = default(TData);
            }
        }

        protected virtual EntityKeyData CreateEntityKey<TEntity>(TEntity component)
        {
            var entity = component as Entity;
            // Non-entities and entities whose Id is Guid.Empty get no key.
            if (entity == null || entity.Id == Guid.Empty)
            {
                return null;
            }

            var type = component.GetType();

            // The type name is written only when the runtime type differs from TEntity, such as a
            // subclass passed as its base type; an exact match leaves Type null.
            return new EntityKeyData
            {
                Id = entity.Id,
                Version = entity.Version,
                Type = type == typeof(TEntity) ? null : type.AssemblyQualifiedName,
            };
        }
    }
}
