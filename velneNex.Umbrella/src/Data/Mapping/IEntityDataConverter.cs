using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Loading;

namespace velneNex.Umbrella.Data.Mapping
{
    /// <summary>
    /// Converts an entity to data carrying its key and status, and back.
    /// </summary>
    public interface IEntityDataConverter
    {
        EntityData<TData> ToData<TEntity, TData>(TEntity entity, LoadSchema schema) where TEntity : Entity;

        TEntity ToEntity<TEntity, TData>(EntityData<TData> data) where TEntity : Entity;
    }
}
