using System;

namespace Bradatro.Entities
{
    /// <summary>
    /// Base of the stored entities: Id and Version come from the framework entity. The store does
    /// not generate Guid keys, so each new entity gets its own here.
    /// </summary>
    public abstract class Entity : velneNex.Umbrella.Entities.Entity
    {
        protected Entity()
        {
            Id = Guid.NewGuid();
        }
    }
}
