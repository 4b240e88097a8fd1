using System;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Loading;

namespace velneNex.Umbrella.Data.Mapping
{
    public abstract class EntityDataConverter : Injectable, IEntityDataConverter
    {
        private IDataConverter valueConverter;

        protected IDataConverter ValueConverter
        {
            get { return Lazy.Get(ref valueConverter, () => ServiceLocator.GetInstance<IDataConverter>()); }
        }

        /// <summary>
        /// Without a schema only the key and status are given, as a reference to the entity.
        /// </summary>
        public virtual EntityData<TData> ToData<TEntity, TData>(TEntity entity, LoadSchema schema)
            where TEntity : Entity
        {
            if (entity == null)
            {
                return null;
            }

            return new EntityData<TData>
                   {
                       Key = CreateKey(entity),
                       Status = GetStatus(entity),
                       Value = schema == null ? default(TData) : ValueConverter.ToData<TEntity, TData>(entity, schema)
                   };
        }

        public virtual TEntity ToEntity<TEntity, TData>(EntityData<TData> data)
            where TEntity : Entity
        {
            return data == null ? null : CreateComponent<TEntity, TData>(data);
        }

        /// <summary>
        /// The base converter knows nothing of the entity's changes, so the status is left to be
        /// worked out later.
        /// </summary>
        protected virtual DataStatus GetStatus<TComponent>(TComponent component)
        {
            return DataStatus.None;
        }

        /// <summary>
        /// Data with a key and values gives the full entity with the values applied; a key alone
        /// gives a reference to the entity; values alone give a new entity.
        /// </summary>
        protected virtual TEntity CreateComponent<TEntity, TData>(ComponentData<TData> data)
            where TEntity : Entity
        {
            var key = data.GetKey();

            if (key == null && data.Value == null)
            {
                return null;
            }

            var entity = key != null && data.Value != null
                ? CreateEntity<TEntity>(key)
                : CreateEntity<TEntity>(key, typeof(TEntity));

            if (entity != null && data.Value != null)
            {
                ValueConverter.ToComponent(entity, data.Value);
            }

            return entity;
        }

        protected virtual TEntity CreateEntity<TEntity>(EntityKeyData key)
            where TEntity : Entity
        {
            return CreateEntity<TEntity>(key, typeof(TEntity));
        }

        /// <summary>
        /// A type named in the key wins over the given one. Without a key the entity is new.
        /// </summary>
        protected virtual TEntity CreateEntity<TEntity>(EntityKeyData key, Type concreteType)
            where TEntity : Entity
        {
            if (key != null && key.Type != null)
            {
                concreteType = Type.GetType(key.Type);
            }

            var entity = (TEntity)Activator.CreateInstance(concreteType);

            if (key != null)
            {
                entity.Id = key.Id;
                entity.Version = key.Version;
            }

            return entity;
        }

        /// <summary>
        /// Null for an entity not saved yet. The type is named only when it is not TEntity itself.
        /// </summary>
        private static EntityKeyData CreateKey<TEntity>(TEntity entity)
            where TEntity : Entity
        {
            if (entity.Id == Guid.Empty)
            {
                return null;
            }

            var type = entity.GetType();

            return new EntityKeyData
                   {
                       Id = entity.Id,
                       Version = entity.Version,
                       Type = type == typeof(TEntity) ? null : type.AssemblyQualifiedName
                   };
        }
    }
}
