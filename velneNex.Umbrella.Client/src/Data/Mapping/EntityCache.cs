using System;
using System.Collections.Generic;
using velneNex.Umbrella.Entities;

namespace velneNex.Umbrella.Client.Data.Mapping
{
    public class EntityCache : IEntityCache
    {
        public EntityCache()
        {
            // Starts empty. The Module registration makes it one shared instance per container.
            Items = new Dictionary<Guid, Entity>();
        }

        public IDictionary<Guid, Entity> Items { get; private set; }
    }
}
