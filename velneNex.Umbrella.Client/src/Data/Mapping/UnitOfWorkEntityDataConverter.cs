/*
 * Creates entities from data so that each id maps to one instance. An instance in the shared
 * entity cache comes first, then one already built in this unit of work. Only otherwise is a new
 * entity created and recorded in the unit-of-work cache together with its data. A component's
 * status is read from the Component itself, with Unedited for other objects.
 */
namespace velneNex.Umbrella.Client.Data.Mapping
{
    using Entities;
    using Loading;
    using velneNex.Umbrella.Data.Mapping;
    using velneNex.Umbrella.Data.Contract;
    using global::Unity;

    public class UnitOfWorkEntityDataConverter : EntityDataConverter
    {
        [Dependency]
        public IEntityCache EntityCache { get; set; }

        [Dependency]
        public IUnitOfWorkCache Cache { get; set; }

        protected override DataStatus GetStatus<TComponent>(TComponent component)
        {
            var unitOfWorkComponent = component as Component;
            return unitOfWorkComponent != null ? unitOfWorkComponent.Status : DataStatus.Unedited;
        }


        protected override TEntity CreateComponent<TEntity, TData>(ComponentData<TData> data)
        {
            var key = data.GetKey();
            Entity entity;
            Entity unitOfWorkEntity = null;
            if (key != null)
            {
                unitOfWorkEntity = this.Cache.FindEntity(key.Id);
            }

            // TryGetValue runs first, so the shared cache wins. When it misses, entity is null and
            // the unit-of-work instance is returned. A keyed hit is returned even when data.Value
            // is null.
            if (key != null && (this.EntityCache.Items.TryGetValue(key.Id, out entity) || unitOfWorkEntity != null))
            {
                if (entity == null)
                {
                    return (TEntity)unitOfWorkEntity;
                }
                else
                {
                    return (TEntity)entity;
                }
            }

            if (data.Value == null)
            {
                return default(TEntity);
            }

            var component = base.CreateComponent<TEntity, TData>(data);

            if (component != null && key != null)
            {
                // Storing the data next to the entity gives UnitOfWorkStatus the previous value to
                // compare against when this entity is converted back.
                this.Cache.Add(key.Id, component, data);
            }

            return component;
        }
    }
}
