/*
 * Gives entities a Guid identity, and status, equality and hashing all key on Id, with an empty Id
 * meaning not yet saved.
 */
using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Entities
{
    public abstract class Entity : Component
    {
        private static Func<Entity, IEnumerable<object>> Fields = item => new object[] { item.Id };

        public virtual Guid Id { get; set; }
        public virtual byte[] Version { get; set; }

        public override DataStatus Status
        {
            get
            {
                if (Id == Guid.Empty)
                {
                    // An unsaved entity is Transient while IsEmpty holds, and New once it is
                    // false.
                    return IsEmpty ? DataStatus.Transient : DataStatus.New;
                }

                return base.Status;
            }
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var entity = obj as Entity;
            if (entity == null)
            {
                return false;
            }

            // Unsaved entities match only themselves; otherwise every empty-Id entity would equal
            // every other.
            if (Id == Guid.Empty && entity.Id == Guid.Empty)
            {
                return object.ReferenceEquals(this, entity);
            }

            return object.Equals(this.Id, entity.Id);
        }
    }
}
