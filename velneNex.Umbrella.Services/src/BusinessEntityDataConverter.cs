/*
 * Turns entity keys into entities through the business service for the entity type, resolved from
 * the service locator. The key-only overload reads the entity fully loaded by id. The typed
 * overload reads a stub of a concrete type and sends a null key to the base converter.
 */
using System;
using System.Linq;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Business;
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Data.Mapping;

namespace velneNex.Umbrella.Services
{
    public class BusinessEntityDataConverter : EntityDataConverter
    {
        protected override TEntity CreateEntity<TEntity>(EntityKeyData key)
        {
            var service = this.ServiceLocator.GetInstance<IBusiness<TEntity>>();
            return service.Read(key.Id, LoadStrategy.EnsureFull);
        }

        protected override TEntity CreateEntity<TEntity>(EntityKeyData key, Type concreteType)
        {
            if (key == null) return base.CreateEntity<TEntity>(key, concreteType);
            // A type name carried by the key overrides the given concrete type, after any
            // ".Silverlight" text is removed from it; Single throws unless exactly one entity
            // comes back.
            if (key.Type != null) concreteType = Type.GetType(key.Type.Replace(".Silverlight", ""));

            var options = new LoadOptions { Criteria = key.Id, Strategy = LoadStrategy.EnsureStub, ConcreteType = concreteType };
            var service = this.ServiceLocator.GetInstance<IBusiness<TEntity>>();
            return service.Read(options).Single();
        }
    }
}
