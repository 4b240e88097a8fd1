using velneNex.Umbrella.Entities;

namespace velneNex.Umbrella.Business.Rules
{
    public partial class BusinessRule< TEntity > : IBusinessRule where TEntity : Entity
    {
        /// <summary>
        /// Receives the typed entities, updated first and then existing.
        /// </summary>
        protected virtual void Execute( TEntity updated, TEntity existing )
        {
        }

        /// <summary>
        /// Rules run for every entity type, so one typed for another type lets the entity pass.
        /// </summary>
        void IBusinessRule.Execute( Entity updated, Entity existing )
        {
            var typedUpdated = updated as TEntity;
            if( typedUpdated != null )
            {
                Execute( typedUpdated, existing as TEntity );
            }
        }
    }
}
