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
    }
}
