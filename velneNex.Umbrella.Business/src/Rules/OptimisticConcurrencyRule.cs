/*
 * Rejects a change when the incoming entity's Version differs from the stored entity's Version.
 */
using System.Linq;
using velneNex.Umbrella.Business.Exceptions;
using velneNex.Umbrella.Entities;

namespace velneNex.Umbrella.Business.Rules
{
    public class OptimisticConcurrencyRule : IBusinessRule
    {
        #region IBusinessRule Members

        public void Execute( Entity updated, Entity existing )
        {
            // With no existing entity there is nothing to compare. Otherwise the versions must
            // match element by element, or an EntityBusinessException with code
            // OPTIMISTIC.CONCURRENCY is thrown.
            if (existing != null && !updated.Version.SequenceEqual(existing.Version))
            {
                throw new EntityBusinessException
                {
                    Entity = updated,
                    Module = "velneNex.Umbrella.Business",
                    Operation = "CREATE",
                    Code = "OPTIMISTIC.CONCURRENCY"
                };
            }
        }

        #endregion
    }
}
